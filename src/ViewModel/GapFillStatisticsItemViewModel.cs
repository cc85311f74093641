/*
 * Builds the report tree for one item. The item-based constructor names a node after its
 * root-level item and recurses down the RootViewModel children. Each site yields leaf nodes made
 * by the other constructor, one per date in its gap statistics. Nodes with children show no date
 * and report the sum of their leaves' message counts.
 */
using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DalleRex.GapFillUI.ViewModel
{
    public class GapFillStatisticsItemViewModel : GapFillBaseViewModel
    {
        #region Fields
        string m_Name;
        DateTime m_SentDate;
        int m_MessagesSent;
        /// <summary>
        /// This stays null for leaf nodes, because the second constructor never creates a
        /// collection.
        /// </summary>
        ObservableCollection<GapFillStatisticsItemViewModel> m_Children;
        #endregion

        #region Constructor

        public GapFillStatisticsItemViewModel(DatabaseItemViewModel dbViewItem, GapFillCore a_gapFillCore)
            : base()
        {
            // any backlog, force it to be from the site.
            if (!(dbViewItem is RootViewModel))
            {
                dbViewItem = dbViewItem.ParentItemViewModel;
            }
            m_Name = dbViewItem.AssignedPWObject.Name;
            m_Children = new ObservableCollection<GapFillStatisticsItemViewModel>();
            // The cast throws at run time if the item is still not a RootViewModel.
            AddChildren((RootViewModel)dbViewItem, a_gapFillCore);
        }

        public GapFillStatisticsItemViewModel(string a_Name, DateTime a_sentDate, int a_messagesCount)
            : base()
        {
            m_Name = a_Name;
            m_SentDate = a_sentDate;
            m_MessagesSent = a_messagesCount;
        }

        #endregion

        #region Properties

        public int MessagesSent
        {
            get 
            {
                if (TestHasChildren())
                {
                    // The sum is taken recursively. A site whose statistics hold 5 and 3 messages
                    // shows 8, and a parent of that site and an empty site shows 8 + 0 = 8.
                    return Children.Sum(p => p.MessagesSent);
                }
                return m_MessagesSent; 
            }
            set { m_MessagesSent = value; }
        }
        public string SentDate
        {
            get 
            {
                if (TestHasChildren())
                {
                    return String.Empty;
                }
                return m_SentDate.ToShortDateString(); 
            }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public ObservableCollection<GapFillStatisticsItemViewModel> Children
        {
            get { return m_Children; }
            set { m_Children = value; }
        }

        #endregion

        #region Methods
        private bool TestHasChildren()
        {
            return Children != null && Children.Count > 0;
        }

        private void AddChildren(RootViewModel rootViewItem, GapFillCore a_gapFillCore)
        {
            if (rootViewItem.AssignedPWObject.IsSite())
            {
                // The core supplies the site's own configuration, whose date-to-count pairs each
                // become a leaf with no name.
                GapFillConfig gapConfig = a_gapFillCore.AssignConfigData(rootViewItem.AssignedPWObject);
                foreach (KeyValuePair<DateTime, int> gapStats in gapConfig.GapStatistics)
                {
                    m_Children.Add(new GapFillStatisticsItemViewModel("", gapStats.Key, gapStats.Value));
                }
                // Backlog case,
                if (m_Children.Count == 0)
                {
                    // A site with no statistics still gets one leaf, dated today with 0 messages,
                    // so it still shows a dated row.
                    m_Children.Add(new GapFillStatisticsItemViewModel("", DateTime.Today, 0));
                }
            }
            else
            {
                // A root that is not a site recurses, and each of its children becomes a named
                // subtree.
                foreach (RootViewModel itemChild in rootViewItem.Children)
                {
                    m_Children.Add(new GapFillStatisticsItemViewModel(itemChild, a_gapFillCore));
                }
            }
        }
        #endregion
    }
}
