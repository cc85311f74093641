using System.Windows.Controls;

namespace DalleRex.GapFillUI.View
{
    /// <summary>
    /// The gap fill window's view; it binds to a GapFillMainWindowViewModel.
    /// </summary>
    public partial class GapFillMainWindow : UserControl
    {
        public GapFillMainWindow()
        {
            this.InitializeComponent();
        }
    }
}
