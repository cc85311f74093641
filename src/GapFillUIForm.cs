using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DalleRex.CommonData;
using DalleRex.GapFill;
using DalleRex.GapFillUI.View;
using DalleRex.GapFillUI.ViewModel;
using DalleRex.PlugIn;

namespace DalleRex.GapFillUI
{
    /// <summary>
    /// The plug-in's window: shows the WPF view of the main window view model and carries out
    /// its close and gap fill requests.
    /// </summary>
    public class GapFillUIForm : Form, IPlugInForm
    {
        #region Private Members

        AutoGapPlugIn m_Plugin;
        GapFillCore m_GapFillCore;

        #endregion

        #region Constructors

        public GapFillUIForm(AutoGapPlugIn plugin, GapFillCore gapFillCore, PWObject selectedPWObject)
        {
            m_Plugin = plugin;
            m_GapFillCore = gapFillCore;
            Text = Resources.srAutoGapFill;
            Width = 900;
            Height = 600;

            GapFillMainWindowViewModel viewModel = new GapFillMainWindowViewModel(gapFillCore, selectedPWObject, plugin);
            viewModel.CloseForm += new BooleanEventHandler(viewModel_CloseForm);
            viewModel.SendForGapFilling += new AutoGapSettingsListEventHandler(viewModel_SendForGapFilling);

            ElementHost elementHost = new ElementHost();
            elementHost.Dock = DockStyle.Fill;
            elementHost.Child = new GapFillMainWindow { DataContext = viewModel };
            Controls.Add(elementHost);
        }

        #endregion

        #region Events

        /// <summary>
        /// Saves the settings (which reschedules the fills) when asked, then closes the form.
        /// </summary>
        private void viewModel_CloseForm(object sender, BooleanEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new BooleanEventHandler(viewModel_CloseForm), sender, e);
                return;
            }
            if (e.Value)
            {
                m_Plugin.SaveSettings();
            }
            Close();
        }

        /// <summary>
        /// Fills the gaps of the manual selection now, through the same path as a scheduled fill.
        /// </summary>
        private void viewModel_SendForGapFilling(object sender, AutoGapSettingsListEventArgs e)
        {
            foreach (AutoGapSettings settings in e.SettingsList)
            {
                m_GapFillCore.FillGapsRequest(new GapFillCallback(settings, new ManualResetEvent(false)));
            }
        }

        #endregion
    }
}
