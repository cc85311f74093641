// Stand-in for the host program's side of the plug-in interface (IHostBI): its database, its
// main form, the forms that plug-ins create, and the commands it hands to the data manager.
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Host
{
    public class PlugInHost : IHostBI
    {
        private readonly AppInfo m_AppInfo;
        private readonly DataManager m_DataManager;

        public PlugInHost(DataBase database, DataManager dataManager)
        {
            m_AppInfo = new AppInfo { Database = database };
            m_DataManager = dataManager;
        }

        public Form MainForm { get; set; }

        public AppInfo GetAppInfo()
        {
            return m_AppInfo;
        }

        /// <summary>Shows the plug-in's form; a failure of the plug-in is reported and the host goes on.</summary>
        public void CreatePlugInForm(IPlugBI plugIn, int iPlugInFormID, object objData, PlugInFormFlags flags)
        {
            try
            {
                Form form = plugIn.CreateForm(iPlugInFormID, objData) as Form;
                if (form != null)
                {
                    form.Show(MainForm);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show(MainForm, ex.Message, plugIn.Name);
            }
        }

        public void ExecuteReturn(PlugCmd cmd, out ArrayList replies)
        {
            replies = m_DataManager.Execute(cmd);
        }
    }
}
