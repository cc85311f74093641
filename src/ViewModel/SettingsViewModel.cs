using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace DalleRex.GapFillUI.ViewModel
{
    /// <summary>
    /// Holds the schedule being edited in UI-only fields; nothing reaches the selected item until
    /// ApplyChanges runs, and UpdateUIValues then reloads the fields from the item.
    /// </summary>
    public class SettingsViewModel : GapFillBaseViewModel
    {
        #region Fields
        private DatabaseItemViewModel m_CurrentSettings;
        private AutoGapSettings m_DefaultSettings;
        private static List<TimeSpan> m_FrequencyOptions;
        private static List<TimeSpan> m_ScopeOptions;

        // ----- UI Fields
        private TimeSpan m_UIFrequency;
        private DateTime m_UIStartingTime;
        private TimeSpan m_UIScope;
        private bool m_UIParentSettings;
        private bool m_ManualTemplate;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsViewModel()
        {
            m_DefaultSettings = new AutoGapSettings();
        }

        public bool ManualTemplate
        {
            get { return m_ManualTemplate; }
            set { m_ManualTemplate = value; OnPropertyChanged("ManualTemplate"); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the default settings of this Template
        /// </summary>
        public AutoGapSettings DefaultSettings
        {
            get { return m_DefaultSettings; }
            set { m_DefaultSettings = value; }
        }

        /// <summary>
        /// Specifies if the template default setting is selected
        /// </summary>
        public bool isDefaultSettings
        {
            // True only when an item is selected and it has no parent, i.e. the top of the tree
            // holds the template defaults.
            get { return m_CurrentSettings != null && m_CurrentSettings.ParentItemViewModel == null; }
        }

        /// <summary>
        /// Gets or sets the Frequency handled in the UI
        /// </summary>
        public TimeSpan Frequency
        {
            get { return m_UIFrequency; }
            set { m_UIFrequency = value; OnPropertyChanged("Frequency"); }
        }

        /// <summary>
        /// Gets or sets the Starting Time handle in the UI
        /// </summary>
        public DateTime StartingTime
        {
            get { return m_UIStartingTime; }
            set { m_UIStartingTime = value; OnPropertyChanged("StartingTime"); }
        }

        /// <summary>
        /// Gets or sets the Scope handled in the UI
        /// </summary>
        public TimeSpan Scope
        {
            get { return m_UIScope; }
            // The start date is worked out from the scope, so it changes with it.
            set { m_UIScope = value; OnPropertyChanged("Scope"); OnPropertyChanged("StartDate"); }
        }

        /// <summary>
        /// Gets or sets the Start date
        /// </summary>
        public DateTime StartDate
        {
            // Scope is stored as a span back from today, so the start date moves with the clock:
            // with a 7-day scope, on the 10th this returns the 3rd.
            get { return DateTime.Today.Add(-m_UIScope).Date; }
            set 
            {
                // Only the date parts are used, so the scope is always whole days; a date after
                // today gives a negative scope.
                m_UIScope = (DateTime.Today.Date - value.Date);
                OnPropertyChanged("StartDate");
                OnPropertyChanged("Scope");
            }
        }

        /// <summary>
        /// Upper bound for the start date picker, since a start date after today would make the
        /// scope negative.
        /// </summary>
        public DateTime MaxDate
        {
            get { return DateTime.Today.Date; }
        }

        /// <summary>
        /// Specifies if this Template maintains its own settigns or its using the middleware
        /// </summary>
        public bool IsParentSettings
        {
            get { return m_UIParentSettings; }
            set { m_UIParentSettings = value; OnPropertyChanged("IsParentSettings"); }
        }

        /// <summary>
        /// Specifies if an item is currently selected
        /// </summary>
        public bool ItemIsSelected
        {
            get { return m_CurrentSettings != null; }
        }

        /// <summary>
        /// Gets a default list for Frequency
        /// </summary>
        public static List<TimeSpan> FrequencyOptions
        {
            get
            {
                // Built once and shared by every instance; the list is never rebuilt, so callers
                // changing it change it for all.
                if (m_FrequencyOptions == null)
                {
                    m_FrequencyOptions = new List<TimeSpan>();
                    m_FrequencyOptions.Add(TimeSpan.FromHours(12));
                    TimeSpan tsStep = TimeSpan.FromDays(1);
                    // Gives 12 hours followed by 1 to 7 days, eight options in all.
                    for (TimeSpan tsCurrent = tsStep; tsCurrent < TimeSpan.FromDays(8); tsCurrent = tsCurrent.Add(tsStep))
                    {
                        m_FrequencyOptions.Add(tsCurrent);
                    }
                }
                return m_FrequencyOptions;
            }
        }

        /// <summary>
        /// Gets a default list for Scope
        /// </summary>
        public static List<TimeSpan> ScopeOptions
        {
            get
            {
                if (m_ScopeOptions == null)
                {
                    m_ScopeOptions = new List<TimeSpan>();
                    TimeSpan tsStep = TimeSpan.FromDays(1);
                    // Gives 3 to 32 days in one-day steps, thirty options; the upper bound is
                    // exclusive.
                    for (TimeSpan tsCurrent = TimeSpan.FromDays(3); tsCurrent < TimeSpan.FromDays(33); tsCurrent = tsCurrent.Add(tsStep))
                    {
                        m_ScopeOptions.Add(tsCurrent);
                    }
                }
                return m_ScopeOptions;
            }
        }

        /// <summary>
        /// Returns the command to apply the changes to the setting
        /// </summary>
        public ICommand ApplyChanges { get { return new RelayCommand(param => ApplySettingsChanges()); } }
        /// <summary>
        /// Returns the command to restore defaults settings
        /// </summary>
        public ICommand RestoreDefaults { get { return new RelayCommand(param => RestoreDefaultsSettings()); } }
        /// <summary>
        /// Returns the command to set the settings with the parent settings
        /// </summary>
        public ICommand RestoreParentSettings { get { return new RelayCommand(param => SetParentSettings()); } }

        #endregion

        #region Methods
        /// <summary>
        /// Set this item's settings to inherit the middleware settings;
        /// </summary>
        private void SetParentSettings()
        {
            // Does nothing unless the inherit box is ticked; otherwise the item's base settings
            // are used and the UI is refreshed from them.
            if (m_UIParentSettings)
            {
                m_CurrentSettings.UseBaseSettings();
                UpdateUIValues();
            }
        }

        /// <summary>
        /// Apply changes to the current settings
        /// </summary>
        private void ApplySettingsChanges()
        {
            bool bOverrideChildren = true;
            // Only items with children ask; a leaf always passes true for overriding children.
            if (m_CurrentSettings.AssignedPWObject.Children.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show(DalleRex.GapFillUI.Resources.srDoYouWantOverride,
                    DalleRex.GapFillUI.Resources.srAutoGapFill, MessageBoxButton.YesNo);
                bOverrideChildren = (result == MessageBoxResult.Yes);
            }
            // The UI values are written to the item first, then read back, so the fields show what
            // the item actually kept.
            m_CurrentSettings.UpdateGapSettings(Frequency, StartingTime, Scope, true, bOverrideChildren, true);
            UpdateUIValues();
            // Applying may change whether the selection counts as the template default.
            OnPropertyChanged("isDefaultSettings");
        }

        /// <summary>
        /// Set this template settings to the default
        /// </summary>
        private void RestoreDefaultsSettings()
        {
            // Copies the template defaults into the UI fields and applies them through the same
            // path as ApplyChanges, including the override question for items with children.
            Frequency = m_DefaultSettings.Frequency;
            StartingTime = m_DefaultSettings.StartingTime;
            Scope = m_DefaultSettings.Scope;
            ApplySettingsChanges();
            UpdateUIValues();
        }

        /// <summary>
        /// Update all UI values with the ones of the current item
        /// </summary>
        private void UpdateUIValues()
        {
            Frequency = m_CurrentSettings.GapSettings.Frequency;
            StartingTime = m_CurrentSettings.GapSettings.StartingTime;
            Scope = m_CurrentSettings.GapSettings.Scope;
            IsParentSettings = m_CurrentSettings.GapSettings.ParentSettings;
        }

        /// <summary>
        /// The ref parameter is only read here; the field keeps the same object the caller passed.
        /// </summary>
        public void AssignSettings(ref DatabaseItemViewModel a_selectedItem)
        {
            m_CurrentSettings = a_selectedItem;
            UpdateUIValues();
            // Both flags depend on the new selection and have no setters of their own to raise
            // these notifications.
            OnPropertyChanged("isDefaultSettings");
            OnPropertyChanged("ItemIsSelected");
        }
        #endregion
    }
}
