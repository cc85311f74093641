/*
 * Code-behind for a WPF user control whose constructor just builds its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalleRex.GapFillUI.View
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView : UserControl
    {
        #region Constructor

        public ReportView()
        {
            // Must run first, so that the elements declared in the markup exist before anything
            // uses them.
            this.InitializeComponent();
        }

        #endregion
    }
}
