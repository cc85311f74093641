/*
 * Holds the gap-fill statistics shown for the selected item, and AssignReport rebuilds them from
 * scratch on each call.
 */
using Valmebex.MVVM;
using DalleRex.CommonData;
using DalleRex.GapFill;
using System.Collections.ObjectModel;


namespace DalleRex.GapFillUI.ViewModel
{
    /// <summary>
    /// Report ViewModel
    /// </summary>
    public class ReportViewModel : GapFillBaseViewModel
    {
        #region Fields

        ObservableCollection<GapFillStatisticsItemViewModel> m_ReportStatistics;

        #endregion

        #region Properties

        public ObservableCollection<GapFillStatisticsItemViewModel> ReportStatistics 
        {
            get { return m_ReportStatistics; }
            set
            {
                m_ReportStatistics = value;
                OnPropertyChanged("ReportStatistics");
            }
        }


        #endregion

        public ReportViewModel()
            : base()
        {
            m_ReportStatistics = new ObservableCollection<GapFillStatisticsItemViewModel>();
        }

        public void AssignReport(DatabaseItemViewModel a_selectedItem, GapFillCore a_gapFillCore)
        {
            // The same collection is cleared and refilled instead of replaced, so bound views
            // update through collection change events. Afterwards it holds exactly one root node,
            // which stands for the selected item's site hierarchy.
            m_ReportStatistics.Clear();
            ReportStatistics.Add(new GapFillStatisticsItemViewModel(a_selectedItem, a_gapFillCore));
        }
    }
}
