using System.Windows;

namespace DalleRex.GapFillUI
{
    /// <summary>
    /// Resource dictionary for the gap fill window.
    /// </summary>
    public partial class GapFillMainWindowResources : ResourceDictionary
    {
        /// <summary>
        /// All resources are defined in the XAML. The constructor needs no code.
        /// </summary>
        public GapFillMainWindowResources()
        {
        }
    }
}
