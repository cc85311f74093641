/*
 * Drives the gap-fill window. The constructor creates the settings and report view models, then
 * builds two trees on a thread-pool thread and sets IsReady, which tells the view to read both
 * trees again. UpdateSupportViewModel is handed to the automatic tree as a callback and feeds one
 * item to both the settings and the report view models. GapFillVisible switches the middle view
 * between the automatic tree and a manual tree that holds a single copied root. FillGaps sends the
 * manual tree's selection out through SendForGapFilling. SaveChanges and DiscardChanges both end
 * in CloseForm, and saving first rebuilds the core's SettingsList from the automatic tree.
 */
using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace DalleRex.GapFillUI.ViewModel
{
    public class GapFillMainWindowViewModel : GapFillBaseViewModel
    {
        #region Fields
        SettingsViewModel m_MainSettingsViewModel;
        ReportViewModel m_GapReportViewModel;
        AutoGapTreeViewModel m_AutoGapFillTree;
        GapFillTreeViewModel m_GapFillTree;
        GapFillCore m_GapFillMainCore;
        AutoGapPlugIn m_Plugin;
        /// <summary>
        /// Stays false until PopulateTree has built both trees, so CloseWindow reads it to skip the
        /// trees while they are still null.
        /// </summary>
        bool m_IsReady;
        bool m_GapFillVisible;
        /// <summary>
        /// Backing field for GapFillTreeHasItems, which is worked out again each time
        /// GapFillVisible switches the view.
        /// </summary>
        bool m_GapTreeHasItems;
        #endregion

        #region Events
        public event BooleanEventHandler CloseForm;
        public event AutoGapSettingsListEventHandler SendForGapFilling;
        #endregion

        #region Constructors

        public GapFillMainWindowViewModel(GapFillCore objGapFill, PWObject selectedPWObject, AutoGapPlugIn plugin)
        {
            m_Plugin = plugin;
            m_MainSettingsViewModel = new SettingsViewModel();
            m_GapReportViewModel = new ReportViewModel();
            m_GapFillMainCore = objGapFill;
            // Both trees are built off the UI thread, so until this work item finishes
            // m_AutoGapFillTree and m_GapFillTree are null and IsReady is false.
            ThreadPool.QueueUserWorkItem(
                args =>
                {
                    PopulateTree(objGapFill, selectedPWObject);
                    // This runs after PopulateTree on the same worker thread, so the setter finds
                    // the automatic tree and selects its first root instead of only storing the
                    // flag.
                    GapFillVisible = false;
                });
        }

        #endregion

        #region Properties
        public SettingsViewModel MainSettings
        {
            get { return m_MainSettingsViewModel; }
            set { m_MainSettingsViewModel = value; }
        }
        public ReportViewModel GapReportViewModel
        {
            get { return m_GapReportViewModel; }
            set { m_GapReportViewModel = value; }
        }
        public AutoGapTreeViewModel AutoGapFillTree
        {
            get { return m_AutoGapFillTree; }
            set { m_AutoGapFillTree = value; }
        }
        public GapFillTreeViewModel GapFillTree
        {
            get { return m_GapFillTree; }
            set { m_GapFillTree = value; }
        }
        public bool IsReady
        {
            get
            {
                return m_IsReady;
            }
            set
            {
                m_IsReady = value;
                // PopulateTree writes the tree fields directly, and their setters raise nothing,
                // so the change is raised here for both trees to make bindings read them again.
                OnPropertyChanged("IsReady");
                OnPropertyChanged("AutoGapFillTree");
                OnPropertyChanged("GapFillTree");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating if the middle view is Manual or 
        /// Timer based Gap Fill
        /// </summary>
        public bool GapFillVisible
        {
            get { return m_GapFillVisible; }
            set
            {
                m_GapFillVisible = value;
                // ManualTemplate is updated even before the trees exist, while the tree work below
                // is skipped as long as m_AutoGapFillTree is null.
                m_MainSettingsViewModel.ManualTemplate = value;
                if (m_AutoGapFillTree != null)
                {
                    if (value)
                    {
                        if (m_GapFillTree != null)
                        {
                            // The manual tree is rebuilt on each switch. It is emptied and then
                            // given one new RootViewModel over the automatic tree's first root and
                            // that root's parent, so it holds at most one root.
                            m_GapFillTree.DatabaseRoot.Clear();
                            if (m_AutoGapFillTree.DatabaseRoot.Count > 0)
                            {
                                m_GapFillTree.DatabaseRoot.Add(new RootViewModel(m_AutoGapFillTree.DatabaseRoot[0], m_AutoGapFillTree.DatabaseRoot[0].ParentItemViewModel));
                                m_GapFillTree.DatabaseRoot[0].IsSelected = true;
                            }
                            GapFillTreeHasItems = m_GapFillTree.RootHasItems;
                        }
                    }
                    else
                    {
                        // On the way back to the automatic view, its first root is selected again
                        // if there is one, and the has-items flag then follows the automatic tree.
                        if (m_AutoGapFillTree.DatabaseRoot.Count > 0)
                        {
                            m_AutoGapFillTree.DatabaseRoot[0].IsSelected = true;
                        }
                        GapFillTreeHasItems = m_AutoGapFillTree.RootHasItems;
                    }
                }
            }
        }

        public bool GapFillTreeHasItems
        {
            get { return m_GapTreeHasItems; }
            set { m_GapTreeHasItems = value; OnPropertyChanged("GapFillTreeHasItems"); }
        }

        /// <summary>
        /// Fill all the current gaps (sends the dates to Gap fill)
        /// </summary>
        public ICommand FillGaps
        {
            get
            {
                // Each read of FillGaps makes a new command with its own captured flag. The flag
                // is false while SendToGapFill runs on the worker thread, so CanExecute returns
                // false until the send completes.
                bool disableUntilFinished = true;
                return new RelayCommand(delegate(object param)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object e) 
                    { 
                        disableUntilFinished = false;
                        SendToGapFill();
                        disableUntilFinished = true;
                    }));
                },
                delegate(object canEx)
                {
                    // The command is also disabled while the plug-in reports no data manager
                    // connection.
                    return disableUntilFinished && m_Plugin.isDataManagerConnected();
                });
            }
        }
        /// <summary>
        /// Send command to close and save settings
        /// </summary>
        public ICommand SaveChanges
        {
            get { return new RelayCommand(param => CloseWindow(true)); }
        }
        /// <summary>
        /// Send command to Close without saving settings
        /// </summary>
        public ICommand DiscardChanges
        {
            get { return new RelayCommand(param => CloseWindow(false)); }
        }
        #endregion

        #region Methods

        private void PopulateTree(GapFillCore objGapFill, PWObject selectedPWObject)
        {
            m_AutoGapFillTree = new AutoGapTreeViewModel(objGapFill, UpdateSupportViewModel);
            if (selectedPWObject != null)
            {
                // The object passed into the window, if there is one, is checked in the automatic
                // tree.
                m_AutoGapFillTree.CheckItem(selectedPWObject);
            }
            if (m_AutoGapFillTree.DatabaseRoot.Count > 0)
            {
                // The first root's settings become the defaults that the settings view restores
                // to. With no roots, the settings view model keeps the new AutoGapSettings made in
                // its own constructor.
                m_MainSettingsViewModel.DefaultSettings = m_AutoGapFillTree.DatabaseRoot[0].GapSettings;
            }
            // The manual tree is built from the automatic tree's roots. IsReady is set only after
            // this, so bindings refresh once both trees exist.
            m_GapFillTree = new GapFillTreeViewModel(objGapFill, m_AutoGapFillTree.DatabaseRoot);
            IsReady = true;
        }

        private void UpdateSupportViewModel(DatabaseItemViewModel a_selectedItem)
        {
            // The settings and the report are both refreshed from the same item, and the report
            // builds its statistics through the core.
            MainSettings.AssignSettings(ref a_selectedItem);
            GapReportViewModel.AssignReport(a_selectedItem, m_GapFillMainCore);
        }

        /// <summary>
        /// Close the window ands save settings if demanded by user
        /// </summary>
        /// <param name="bSaveSettings">bool : Specify if the user wants to save</param>
        private void CloseWindow(bool bSaveSettings)
        {
            // Before the trees exist the user has changed nothing, so the core's settings are saved
            // as they are.
            if (bSaveSettings && m_IsReady)
            {
                MessageBoxResult resultYesNo = MessageBoxResult.Yes;
                // The restart question is asked only when the core already held settings and some
                // item is selected. In every other case the answer stays Yes.
                if (m_GapFillMainCore.SettingsList.Count > 0 && m_AutoGapFillTree.SelectedItems.Count > 0)
                {
                    resultYesNo = MessageBox.Show(DalleRex.GapFillUI.Resources.srDoYouWantRestart,
                    DalleRex.GapFillUI.Resources.srAutoGapFill, MessageBoxButton.YesNo);
                }

                // For example, the core held 2 settings, 3 items are selected and the user answers
                // No: the list ends with those 3 items' settings and their last auto-gap dates
                // left as they were. With Yes, each item first gets SetLastAutoGapDate(false).
                m_GapFillMainCore.SettingsList.Clear();
                foreach (DatabaseItemViewModel itemChecked in m_AutoGapFillTree.SelectedItems)
                {
                    if (resultYesNo == MessageBoxResult.Yes)
                    {
                        itemChecked.GapSettings.SetLastAutoGapDate(false);
                    }
                    itemChecked.GapSettings.Selected = itemChecked.IsChecked;
                    m_GapFillMainCore.SettingsList.Add(itemChecked.GapSettings);
                }
            }
            // CloseForm is raised whether or not settings were saved, and it carries the user's
            // save choice.
            if (CloseForm != null)
            {
                CloseForm(this, new BooleanEventArgs(bSaveSettings));
            }
        }

        /// <summary>
        /// Send the selected items from this tree to the GapFill
        /// </summary>
        private void SendToGapFill()
        {
            // This runs on a thread-pool thread started by FillGaps, and it reads the manual tree,
            // not the automatic one.
            List<AutoGapSettings> selectedItemsGapFill = new List<AutoGapSettings>();
            // Each item's check state is copied into its settings before the list is raised to
            // the listeners.
            foreach (DatabaseItemViewModel itemSelected in m_GapFillTree.SelectedItems)
            {
                itemSelected.GapSettings.Selected = itemSelected.IsChecked;
                selectedItemsGapFill.Add(itemSelected.GapSettings);
            }            
            if(SendForGapFilling != null)
            {
                // Listeners receive the list even when it is empty.
                SendForGapFilling(this, new AutoGapSettingsListEventArgs(selectedItemsGapFill));
            }
        }
        #endregion
    }
}
