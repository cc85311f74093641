// Stand-in for DalleRex.PlugIn, the host program's plug-in interface: the contracts between the
// host and a plug-in, its commands and its menu items. The host itself is not rebuilt; the
// example host in Host/ implements IHostBI.
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
    public interface IPlugBI
    {
        bool Enabled { get; set; }
        string PlugID { get; }
        string Name { get; }
        string Version { get; }
        IHostBI Host { get; set; }
        void Init();
        void Term();
        bool Support(string Action);
        bool Exec(PlugCmd Cmd);
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
        IPlugInForm CreateForm(int iPlugInFormID, Object objData);
        PWTabPage[] PropertyPages { get; }
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        PWMenuItem[] MenuItems { get; }
        PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject);
    }

    public interface IHostBI
    {
        AppInfo GetAppInfo();
        Form MainForm { get; }
        void CreatePlugInForm(IPlugBI plugIn, int iPlugInFormID, object objData, PlugInFormFlags flags);
        void ExecuteReturn(PlugCmd cmd, out ArrayList replies);
    }

    /// <summary>What the host tells a plug-in about the application.</summary>
    public class AppInfo
    {
        public object Database { get; set; }
    }

    /// <summary>A command between the host, its services and the plug-ins.</summary>
    public class PlugCmd
    {
        public PlugCmd(IPlugBI sender, string target, string cmd, object argIn)
        {
            Sender = sender;
            Target = target;
            Cmd = cmd;
            ArgIn = argIn;
        }

        public IPlugBI Sender { get; private set; }
        public string Target { get; private set; }
        public string Cmd { get; private set; }
        public object ArgIn { get; private set; }
        public object ArgOut { get; set; }
    }

    /// <summary>A form that a plug-in creates for the host to show.</summary>
    public interface IPlugInForm
    {
    }

    public enum PlugInFormFlags
    {
        NONE,
    }

    /// <summary>A main menu item, shown under the top menu named by ParentMenuText.</summary>
    public class PWMenuItem : ToolStripMenuItem
    {
        public PWMenuItem(string text, string parentMenuText, IPlugBI plugIn)
            : base(text)
        {
            ParentMenuText = parentMenuText;
        }

        public string ParentMenuText { get; private set; }
    }

    /// <summary>An item of an object's context menu.</summary>
    public class PWContextMenuItem : ToolStripMenuItem
    {
        public PWContextMenuItem(string text, ObjectType objectType, IPlugBI plugIn)
            : base(text)
        {
        }
    }

    public class PWTabPage
    {
    }

    public class PWStatusBarPanel
    {
    }

    public class PWToolBar
    {
    }

    public class PlugInPropertiesEventArgs : EventArgs
    {
    }
}
