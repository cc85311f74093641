using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalleRex.GapFillUI.ViewModel
{
    /// <summary>
    /// Base class for the gap fill view models
    /// </summary>
    public class GapFillBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GapFillBaseViewModel()
        {
        }
    }

    /// <summary>
    /// Tree node for one database object and its gap fill settings. Check state is bool? so that
    /// null can mean a parent whose children disagree; the subclasses decide how children and
    /// parent react.
    /// </summary>
    public class DatabaseItemViewModel : GapFillBaseViewModel
    {
        # region protected variables
        /// <summary>
        /// Each node owns its own settings instance, so editing one node never changes another
        /// through shared state, apart from PwSettingsObject, which is shared.
        /// </summary>
        protected AutoGapSettings m_GapSettings;
        protected DatabaseItemViewModel m_ParentItemViewModel;
        protected bool? m_isChecked = false;
        #endregion

        private bool m_isThreeState = false;
        /// <summary>
        /// Called only when IsSelected turns true. It is never null-checked there, so every node
        /// that can be selected needs it set.
        /// </summary>
        protected Action<DatabaseItemViewModel> m_UpdateSupportVMDelegate;
        private bool m_IsSelected = false;

        /// <summary>
        /// Gets or sets a value indicating whether this is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public bool? IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                SetIsChecked(value, true, true);
            }
        }

        /// <summary>
        /// Sets if the item is checked in a tree.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        /// <param name="updateParent">if set to <c>true</c> [update parent].</param>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // This early return ends the up and down propagation. A parent that already holds the
            // value its children report stops the walk, so VerifyCheckState does not recurse
            // forever.
            if (value == m_isChecked)
            {
                return;
            }

            // A definite true or false clears the mixed look. Setting null leaves IsThreeState
            // alone; VerifyCheckState sets it itself before passing null.
            if (value.HasValue)
            {
                if (IsThreeState)
                {
                    IsThreeState = false;
                }
            }

            m_isChecked = value;
            // Children are updated before the parent is re-verified, so the parent sees the final
            // state of the whole subtree when it compares its children.
            UpdateChildren(updateChildren);

            if (updateParent && m_ParentItemViewModel != null)
            {
                m_ParentItemViewModel.VerifyCheckState();
            }

            // The change is raised last, after children and parent are already consistent.
            OnPropertyChanged("IsChecked");
        }

        /// <summary>
        /// Overridable method for verifying the check state of an item
        /// </summary>
        public virtual void VerifyCheckState()
        {

        }

        /// <summary>
        /// Overridable method for updating all the checked state of an items children.
        /// </summary>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        public virtual void UpdateChildren(bool updateChildren)
        {

        }

        /// <summary>
        /// Gets the assigned PW object.
        /// </summary>
        /// <value>
        /// The assigned PW object.
        /// </value>
        public PWObject AssignedPWObject
        {
            get { return m_GapSettings.PwSettingsObject; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked and has children.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is three state; otherwise, <c>false</c>.
        /// </value>
        public bool IsThreeState
        {
            get { return m_isThreeState; }
            set
            {
                m_isThreeState = value;
                OnPropertyChanged("IsThreeState");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                if (m_IsSelected)
                {
                    // Only a true value calls the delegate, so deselecting a node does not clear
                    // whatever the delegate updated.
                    m_UpdateSupportVMDelegate(this);
                }

                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public DatabaseItemViewModel ParentItemViewModel
        {
            get { return m_ParentItemViewModel; }
            set { m_ParentItemViewModel = value; }
        }

        /// <summary>
        /// Gets the site info.
        /// </summary>
        /// <value>
        /// The site info.
        /// </value>
        public string SiteName
        {
            get
            {
                return m_GapSettings.PwSettingsObject.Name;
            }
        }

        /// <summary>
        /// Gets or sets the gap source.
        /// </summary>
        /// <value>
        /// The gap source.
        /// </value>
        public AutoGapSettings GapSettings
        {
            get
            {
                return m_GapSettings;
            }
            set
            {
                m_GapSettings = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseItemViewModel"/> class.
        /// </summary>
        /// <param name="dbItem">The db item that must be cloned.</param>
        /// <param name="a_ParentItemViewModel">The a_ parent item view model.</param>
        public DatabaseItemViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel)
        {
            // Settings are cloned rather than shared, so changes in the copied tree do not reach
            // the source tree. The PW object is then set back to the same instance as the source.
            m_GapSettings = dbItem.GapSettings.Clone(dbItem.GapSettings.ParentSettings);
            m_GapSettings.PwSettingsObject = dbItem.m_GapSettings.PwSettingsObject;
            m_ParentItemViewModel = a_ParentItemViewModel;
            // Copies always start unchecked, whatever the source check state was.
            m_isChecked = false;
            m_UpdateSupportVMDelegate = dbItem.m_UpdateSupportVMDelegate;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseItemViewModel" /> class.
        /// </summary>
        /// <param name="a_PWObject">The A_ PW object.</param>
        /// <param name="a_UpdateSupportVMDelegate">The A_ update support Vm delegate.</param>
        /// <param name="a_ParentItemViewModel">The A_ parent item view model.</param>
        /// <param name="bSelected">if set to <c>true</c> [b selected].</param>
        /// <param name="a_AssignSettingsDelegate">The A_ assign settings delegate.</param>
        /// <param name="a_SettingsList">The A_ settings list.</param>
        public DatabaseItemViewModel(PWObject a_PWObject, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate,
                                DatabaseItemViewModel a_ParentItemViewModel, bool bSelected, Action<DatabaseItemViewModel> a_AssignSettingsDelegate,
                                List<AutoGapSettings> a_SettingsList)
        {
            m_GapSettings = new AutoGapSettings();
            m_isChecked = false;
            m_GapSettings.PwSettingsObject = a_PWObject;
            m_isThreeState = false;
            m_ParentItemViewModel = a_ParentItemViewModel;

            // default value for a parent item settings is true
            m_GapSettings.ParentSettings = !(m_ParentItemViewModel == null);

            m_UpdateSupportVMDelegate = a_UpdateSupportVMDelegate;

            // When saved settings exist for this object, the node is handed back through the
            // delegate so that the settings can be applied after the whole tree is built.
            if (GapSettings.FindAndCopy(a_SettingsList))
            {
                a_AssignSettingsDelegate(this);
            }
        }

        /// <summary>
        /// Checks if the pw object type is a parent.
        /// </summary>
        /// <param name="selectedPWObjectType">Type of the selected pw object.</param>
        /// <returns>true o false, depending on the results</returns>
        public bool IsParent(ObjectType selectedPWObjectType)
        {
            // Only network, region, division and office count as containers. Sites and any other
            // type are never treated as parents here.
            return selectedPWObjectType == ObjectType.eNetwork ||
                selectedPWObjectType == ObjectType.eRegion ||
                selectedPWObjectType == ObjectType.eDivision ||
                selectedPWObjectType == ObjectType.eOffice;
        }

        /// <summary>
        /// Updates the gap settings.
        /// </summary>
        public void UpdateGapSettings()
        {
            // Re-applies the node's own values to itself and to children that inherit, without
            // forcing children or re-checking the parent link.
            UpdateGapSettings(m_GapSettings.Frequency, m_GapSettings.StartingTime, m_GapSettings.Scope, true, false, false);
        }

        /// <summary>
        /// Updates own's and children gap fill settings.
        /// </summary>
        /// <param name="newFrequency">The new frequency.</param>
        /// <param name="newScope">The new scope.</param>
        /// <param name="updateCurrent">if set to <c>true</c> sees if the item should be updated. Otherwise, it reverts to the parent.</param>
        /// <param name="forceUpdate">if set to <c>true</c> resets the item and forces it to use the parent's settings.</param>
        /// <param name="checkParent">if set to <c>true</c> check the parent.</param>
        public void UpdateGapSettings(TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool updateCurrent, bool forceUpdate, bool checkParent)
        {
            // just update the time, if the a item is a parent, update the time with the base hour
            if (updateCurrent)
            {
                m_GapSettings.Frequency = newFrequency;
                m_GapSettings.Scope = newScope;
                m_GapSettings.StartingTime = newStartingTime;
            }
            else
            {
                // When the change is inherited but not applied in full, only the time of day is
                // passed down, and only for settings whose frequency is not counted in hours.
                if (!m_GapSettings.IsHoursFrequency)
                {
                    m_GapSettings.AssignTimeOnly(newStartingTime);
                }
            }

            // Children always receive this node's resulting values, not the arguments. So a node
            // that kept its own settings still passes those down to the children that inherit from
            // it.
            UpdateChildrenSettings(m_GapSettings.Frequency, m_GapSettings.StartingTime, m_GapSettings.Scope, forceUpdate, checkParent);

            if (checkParent)
            {
                if (m_ParentItemViewModel != null)
                {
                    // After an edit, ParentSettings is worked out again by comparing with the
                    // parent. A node that ends up equal to its parent goes back to inheriting.
                    m_GapSettings.ParentSettings = GapSettings.EqualsBaseSettings(ParentItemViewModel.GapSettings);
                }
                else
                {
                    m_GapSettings.ParentSettings = false;
                }
            }
        }

        /// <summary>
        /// Updates all of the children of the object with the new settings.
        /// </summary>
        /// <param name="newFrequency">The new frequency.</param>
        /// <param name="newScope">The new scope.</param>
        /// <param name="forceUpdate">if set to <c>true</c> forces the children's settings to be updated.</param>
        /// <param name="checkParent">if set to <c>true</c> checks the parents.</param>
        public virtual void UpdateChildrenSettings(TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool forceUpdate, bool checkParent)
        {
        }

        /// <summary>
        /// Uses the base settings.
        /// </summary>
        public void UseBaseSettings()
        {
            // This dereferences the parent without a null check, so it must only be called on a
            // node that has a parent.
            if (m_GapSettings.EqualsBaseSettings(m_ParentItemViewModel.GapSettings))
            {
                return;
            }

            UpdateGapSettings(m_ParentItemViewModel.GapSettings.Frequency, m_ParentItemViewModel.GapSettings.StartingTime, m_ParentItemViewModel.GapSettings.Scope, true, false,true);
        }
    }

    /// <summary>
    /// Container node: network, region, division, office or site. It holds child nodes and works out its
    /// own check state from theirs.
    /// </summary>
    public class RootViewModel : DatabaseItemViewModel
    {
        #region private variables
        private ObservableCollection<DatabaseItemViewModel> m_Children;
        private List<string> m_AllowedLoggerFamilies;
        #endregion

        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public ObservableCollection<DatabaseItemViewModel> Children
        {
            get
            {
                return m_Children;
            }
            set
            {
                m_Children = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RootViewModel"/> class.
        /// </summary>
        /// <param name="dbItem">The db item.</param>
        /// <param name="a_ParentItemViewModel">The a_ parent item view model.</param>
        public RootViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel)
            : base(dbItem, a_ParentItemViewModel)
        {
            m_Children = new ObservableCollection<DatabaseItemViewModel>();
            if (dbItem is RootViewModel)
            {
                foreach (DatabaseItemViewModel itemVM in (dbItem as RootViewModel).Children)
                {
                    // Only checked or partly checked children are copied. An unchecked branch is
                    // left out of the copy entirely, so the new tree holds only the selection.
                    if (itemVM.IsChecked == true || itemVM.IsChecked == null)
                    {
                        if (itemVM is LeafViewModel)
                        {
                            m_Children.Add(new LeafViewModel(itemVM, this));
                        }
                        else
                        {
                            m_Children.Add(new RootViewModel(itemVM, this));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RootViewModel"/> class.
        /// </summary>
        /// <param name="a_Root">root PWObject.</param>
        /// <param name="a_UpdateSupportVMDelegate">The a_ update support Vm delegate.</param>
        /// <param name="a_AssignSettingsDelegate">The a_ assign settings delegate.</param>
        /// <param name="a_GapFillCore">The a_ gap fill core.</param>
        public RootViewModel(PWObject a_Root, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
            : this(a_Root, a_UpdateSupportVMDelegate, null, a_AssignSettingsDelegate, a_GapFillCore)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RootViewModel"/> class.
        /// </summary>
        /// <param name="a_Root">The a_ root.</param>
        /// <param name="a_UpdateSupportVMDelegate">The a_ update support Vm delegate.</param>
        /// <param name="a_ParentItem">The a_ parent item.</param>
        /// <param name="a_AssignSettingsDelegate">The a_ assign settings delegate.</param>
        /// <param name="a_GapFillCore">The A_ Gap fill core.</param>
        public RootViewModel(PWObject a_Root, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, DatabaseItemViewModel a_ParentItem, Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
            : base(a_Root, a_UpdateSupportVMDelegate, a_ParentItem, false, a_AssignSettingsDelegate, a_GapFillCore.SettingsList)
        {
            m_AllowedLoggerFamilies = a_GapFillCore.AllowedLoggerFamilies;
            AddChildren(a_AssignSettingsDelegate, a_GapFillCore);
        }

        /// <summary>
        /// Adds the children.
        /// </summary>
        /// <param name="a_AssignSettingsDelegate">The assign settings delegate.</param>
        /// <param name="a_GapFillCore">The gap fill core.</param>
        private void AddChildren(Action<DatabaseItemViewModel> a_AssignSettingsDelegate, GapFillCore a_GapFillCore)
        {
            m_Children = new ObservableCollection<DatabaseItemViewModel>();
            // Only loggable children, and containers and sites with data under them, are added.
            // Empty containers are left out of the tree.
            if (AssignedPWObject.Children.Count > 0)
            {
                foreach (PWObject pwChildren in AssignedPWObject.Children)
                {
                    if (a_GapFillCore.ValidLoggingFunction(pwChildren))
                    {
                        // A child that passes the logging function test becomes a leaf, even if
                        // its type is also a container type.
                        m_Children.Add(new LeafViewModel(pwChildren, m_UpdateSupportVMDelegate, this, a_AssignSettingsDelegate, a_GapFillCore.SettingsList));
                    }
                    else if ((IsParent(pwChildren.DataObjectType) || pwChildren.IsSite()) && HasData(pwChildren,a_GapFillCore))
                    {
                        m_Children.Add(new RootViewModel(pwChildren, m_UpdateSupportVMDelegate, this, a_AssignSettingsDelegate, a_GapFillCore));
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified selected PW object has data.
        /// </summary>
        /// <param name="selectedPWObject">The selected PW object.</param>
        /// <param name="a_GapFillCore">The gap fill core settings.</param>
        /// <returns>
        /// <c>true</c> if the specified selected PW object has data; otherwise, <c>false</c>.
        /// </returns>
        private bool HasData(PWObject selectedPWObject, GapFillCore a_GapFillCore)
        {
            if (selectedPWObject.IsSite())
            {
                // A site with no phone number, or with a logger family that is not allowed, counts
                // as having no data, whatever its children hold.
                if (String.IsNullOrEmpty(selectedPWObject.PhoneNumber) || !m_AllowedLoggerFamilies.Contains(selectedPWObject.LoggerFamily))
                {
                    return false;
                }   
            }

            // Depth-first search that stops at the first valid descendant. A node without children
            // yields false.
            if (selectedPWObject.Children.Count > 0)
            {
                foreach (PWObject pwChildren in selectedPWObject.Children)
                {
                    if (a_GapFillCore.ValidLoggingFunction(pwChildren))
                    {
                        return true;
                    }
                    else if (HasData(pwChildren, a_GapFillCore))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates all the children's check state.
        /// </summary>
        /// <param name="updateChildren">if set to <c>true</c> [update children].</param>
        public override void UpdateChildren(bool updateChildren)
        {
            if (updateChildren)
            {
                // A null, partial state is never pushed down, so the children keep their
                // individual values.
                if (this.m_isChecked != null)
                {
                    foreach (DatabaseItemViewModel vmChildren in Children)
                    {
                        // The parent is not updated from here, so pushing the state down does not
                        // start verification back up through the same node.
                        vmChildren.SetIsChecked(m_isChecked, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Verifies the state of the check for all the item's children.
        /// </summary>
        public override void VerifyCheckState()
        {
            // Assumes at least one child. Starting from the first child, any difference from it
            // makes the state null, meaning mixed.
            bool? state = Children[0].IsChecked;
            for (int i = 1; i < Children.Count; i++)
            {
                if (!state.Equals(Children[i].IsChecked))
                {
                    state = null;
                    break;
                }
            }

            if (state == null)
            {
                IsThreeState = true;
            }
            else
            {
                IsThreeState = false;
            }

            // Passes the state on upward but not downward. Going downward would overwrite the
            // children that this state was just derived from.
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Updates the children settings.
        /// </summary>
        /// <param name="newFrequency">The new frequency.</param>
        /// <param name="newScope">The new scope.</param>
        /// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
        /// <param name="checkParent">if set to <c>true</c> [check parent].</param>
        public override void UpdateChildrenSettings(TimeSpan newFrequency, DateTime newStartingTime, TimeSpan newScope, bool forceUpdate, bool checkParent)
        {
            foreach (DatabaseItemViewModel itemVM in Children)
            {
                // A child is changed in full only when it inherits or when the change is forced.
                // Otherwise it gets only the time-only path.
                bool updateCurrent = forceUpdate || itemVM.GapSettings.ParentSettings;
                itemVM.UpdateGapSettings(newFrequency, newStartingTime, newScope, updateCurrent, forceUpdate, checkParent);
            }
        }
    }

    /// <summary>
    /// Logging function node: a leaf, with no children.
    /// </summary>
    public class LeafViewModel : DatabaseItemViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LeafViewModel"/> class as a copy.
        /// </summary>
        /// <param name="dbItem">The db item that must be cloned.</param>
        /// <param name="a_ParentItemViewModel">The a_ parent item view model.</param>
        public LeafViewModel(DatabaseItemViewModel dbItem, DatabaseItemViewModel a_ParentItemViewModel)
            : base(dbItem, a_ParentItemViewModel)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LeafViewModel"/> class.
        /// </summary>
        /// <param name="a_PWObject">The logging function.</param>
        /// <param name="a_UpdateSupportVMDelegate">The a_ update support Vm delegate.</param>
        /// <param name="a_ParentItemViewModel">The a_ parent item view model.</param>
        /// <param name="a_AssignSettingsDelegate">The a_ assign settings delegate.</param>
        /// <param name="a_SettingsList">The a_ settings list.</param>
        public LeafViewModel(PWObject a_PWObject, Action<DatabaseItemViewModel> a_UpdateSupportVMDelegate, DatabaseItemViewModel a_ParentItemViewModel,
                             Action<DatabaseItemViewModel> a_AssignSettingsDelegate, List<AutoGapSettings> a_SettingsList)
            : base(a_PWObject, a_UpdateSupportVMDelegate, a_ParentItemViewModel, false, a_AssignSettingsDelegate, a_SettingsList)
        {
        }
    }

    /// <summary>
    /// Owns the top-level list of the tree and collects the nodes that are chosen or whose settings
    /// changed.
    /// </summary>
    public class BaseTreeViewModel : GapFillBaseViewModel
    {

        #region private variables
        private DataBase m_SelectedDatabase;
        private ObservableCollection<DatabaseItemViewModel> m_DatabaseRoot;
        private List<DatabaseItemViewModel> m_ItemsToUpdate;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTreeViewModel"/> class.
        /// </summary>
        public BaseTreeViewModel()
        {
            m_ItemsToUpdate = new List<DatabaseItemViewModel>();
            DatabaseRoot = new ObservableCollection<DatabaseItemViewModel>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTreeViewModel"/> class.
        /// </summary>
        /// <param name="a_GapFillCore">The a_ gap fill core.</param>
        /// <param name="UpdateSupportVM">The update support vm.</param>
        public BaseTreeViewModel(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)
            : this()
        {
            PopulateTree(a_GapFillCore, UpdateSupportVM);
        }

        /// <summary>
        /// Populates the tree.
        /// </summary>
        /// <param name="a_GapFillCore">The a_ gap fill core.</param>
        /// <param name="UpdateSupportVM">The update support vm.</param>
        public void PopulateTree(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)
        {
            SelectedDatabase = a_GapFillCore.LocalDatabase;
            // While the tree is built, nodes with saved settings are queued by the delegate. They
            // are applied only afterwards, once every parent and child exists.
            DatabaseRoot.Add(new RootViewModel(SelectedDatabase.RootPWObject, UpdateSupportVM, AssignExistingSettings, a_GapFillCore));

            if (m_ItemsToUpdate.Count > 0)
            {
                AssignSettings(a_GapFillCore.SettingsList);
            }
        }

        /// <summary>
        /// Gets or sets the selected database.
        /// </summary>
        /// <value>
        /// The selected database.
        /// </value>
        public DataBase SelectedDatabase
        {
            get
            {
                return m_SelectedDatabase;
            }
            set
            {
                m_SelectedDatabase = value;
            }
        }

        /// <summary>
        /// Gets or sets the database root.
        /// </summary>
        /// <value>
        /// The database root.
        /// </value>
        public ObservableCollection<DatabaseItemViewModel> DatabaseRoot
        {
            get
            {
                return m_DatabaseRoot;
            }
            set
            {
                m_DatabaseRoot = value;
                OnPropertyChanged("DatabaseRoot");
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>
        /// The selected items.
        /// </value>
        public ObservableCollection<DatabaseItemViewModel> SelectedItems
        {
            get
            {
                return GetSelectedItems();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [root has items].
        /// </summary>
        /// <value>
        /// <c>true</c> if [root has items]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool RootHasItems
        {
            get
            {
                return DatabaseRoot.Count > 0;
            }
        }

        /// <summary>
        /// Updates the items if user decides to restore settings.
        /// </summary>
        /// <param name="a_SettingsSaved">The a_ items with settings.</param>
        private void AssignExistingSettings(DatabaseItemViewModel a_SettingsSaved)
        {
            m_ItemsToUpdate.Add(a_SettingsSaved);
        }

        /// <summary>
        /// Assigns the settings.
        /// </summary>
        /// <param name="aSettingsList">A settings list.</param>
        private void AssignSettings(List<AutoGapSettings> aSettingsList)
        {
            foreach (DatabaseItemViewModel item in m_ItemsToUpdate)
            {
                item.UpdateGapSettings();
                // Settings are applied before the check state. Setting IsChecked then spreads the
                // state to the children and re-verifies the parents.
                item.IsChecked = item.GapSettings.Selected;
            }
        }

        /// <summary>
        /// Gets the selected children.
        /// </summary>
        /// <param name="dbItem">The db item.</param>
        /// <param name="SelectedSites">The selected sites.</param>
        public virtual void GetSelectedChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
        {
            // A fully checked node is taken whole and its subtree is not walked. Only partly
            // checked nodes are walked into.
            if (dbItem.IsChecked == true)
            {
                SelectedSites.Add(dbItem);
            }
            else
            {
                if (dbItem.IsChecked == true || dbItem.IsChecked == null)
                {
                    if (dbItem is RootViewModel)
                    {
                        foreach (DatabaseItemViewModel item in (dbItem as RootViewModel).Children)
                        {
                            GetSelectedChildren(item, ref SelectedSites);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected children.
        /// </summary>
        /// <param name="dbItem">The db item.</param>
        /// <param name="SelectedSites">The selected sites.</param>
        private void GetChangedSettingsChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
        {
            if (dbItem.IsChecked == true || dbItem.IsChecked == null)
            {
                // Nodes that are checked or partly checked and have their own settings are
                // collected. Contains keeps a node that was already collected as selected from
                // being added twice.
                if (!dbItem.GapSettings.ParentSettings && !SelectedSites.Contains(dbItem))
                {
                    SelectedSites.Add(dbItem);
                }

                if (dbItem is RootViewModel)
                {
                    foreach (DatabaseItemViewModel item in (dbItem as RootViewModel).Children)
                    {
                        GetChangedSettingsChildren(item, ref SelectedSites);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <returns>the selected items</returns>
        public virtual ObservableCollection<DatabaseItemViewModel> GetSelectedItems()
        {
            ObservableCollection<DatabaseItemViewModel> SelectedItems = new ObservableCollection<DatabaseItemViewModel>();

            // Both walks fill the same collection, so the result may mix selected nodes with nodes
            // whose settings changed.
            foreach (DatabaseItemViewModel dbItem in DatabaseRoot)
            {
                GetSelectedChildren(dbItem, ref SelectedItems);
                GetChangedSettingsChildren(dbItem, ref SelectedItems);
            }

            return SelectedItems;
        }
    }

    /// <summary>
    /// Tree built from an earlier selection. Its single root is a copy that holds only the checked
    /// branches.
    /// </summary>
    public class GapFillTreeViewModel : BaseTreeViewModel
    {
        public GapFillTreeViewModel(GapFillCore a_GapFillCore, ObservableCollection<DatabaseItemViewModel> a_selectedItems)
        {
            SelectedDatabase = a_GapFillCore.LocalDatabase;
            DatabaseRoot = new ObservableCollection<DatabaseItemViewModel>();

            if (a_selectedItems.Count > 0)
            {
                // Only the first selected item becomes the root, and it keeps the original parent
                // as its ParentItemViewModel.
                DatabaseRoot.Add(new RootViewModel(a_selectedItems[0], a_selectedItems[0].ParentItemViewModel));
            }
        }

        /// <summary>
        /// Gets a value indicating whether [root has items].
        /// </summary>
        /// <value>
        /// <c>true</c> if [root has items]; otherwise, <c>false</c>.
        /// </value>
        public override bool RootHasItems
        {
            get
            {
                // The single root counts only when at least one branch was copied into it.
                return DatabaseRoot.Count > 0 && (DatabaseRoot[0] as RootViewModel).Children.Count > 0;
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <returns>the selected items in the tree</returns>
        public override ObservableCollection<DatabaseItemViewModel> GetSelectedItems()
        {
            ObservableCollection<DatabaseItemViewModel> SelectedItems = new ObservableCollection<DatabaseItemViewModel>();

            // databaseroot will have one item at most, start searching for all the leafs
            if (DatabaseRoot.Count > 0)
            {
                foreach (DatabaseItemViewModel dbItem in (DatabaseRoot[0] as RootViewModel).Children)
                {
                    GetSelectedChildren(dbItem, ref SelectedItems);
                }
            }

            return SelectedItems;
        }

        /// <summary>
        /// Gets the selected children.
        /// </summary>
        /// <param name="dbItem">The db item.</param>
        /// <param name="SelectedSites">The selected sites.</param>
        public override void GetSelectedChildren(DatabaseItemViewModel dbItem, ref ObservableCollection<DatabaseItemViewModel> SelectedSites)
        {
            // Only checked leaves are returned. Checked containers are walked into instead, so the
            // result is a flat list of logging functions.
            if (dbItem.IsChecked == true && dbItem is LeafViewModel)
            {
                SelectedSites.Add(dbItem);
            }
            else
            {
                if (dbItem.IsChecked == true || dbItem.IsChecked == null)
                {
                    if (dbItem is RootViewModel)
                    {
                        foreach (DatabaseItemViewModel item in (dbItem as RootViewModel).Children)
                        {
                            GetSelectedChildren(item, ref SelectedSites);
                        }
                    }
                }
            }
        }
    }

    public class AutoGapTreeViewModel : BaseTreeViewModel
    {
        public AutoGapTreeViewModel()
        {
            
        }

        public AutoGapTreeViewModel(GapFillCore a_GapFillCore, Action<DatabaseItemViewModel> UpdateSupportVM)
            : base(a_GapFillCore, UpdateSupportVM)
        {
            
        }

        /// <summary>
        /// Checks every node whose PW object is the same reference as the argument. The walk goes
        /// through the whole tree and does not stop at the first match.
        /// </summary>
        public void CheckItem(PWObject selectedPWObject)
        {
            Action<DatabaseItemViewModel> recurse = null;
            recurse = n =>
            {
                if (n.AssignedPWObject == selectedPWObject)
                {
                    // Only unchecked or partly checked nodes are set, which avoids a property
                    // change that has no effect.
                    if (n.IsChecked == null || n.IsChecked == false)
                    {
                        n.IsChecked = true;
                    }
                }

                if (n is RootViewModel)
                {
                    (n as RootViewModel).Children.ToList().ForEach(recurse);
                }
            };

            // Assumes the tree has already been populated, so DatabaseRoot has at least one root.
            recurse(DatabaseRoot[0]);
        }
    }
}
