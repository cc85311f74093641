// The host example's start: it does what the host program does for a plug-in, in its order.
using System;
using System.Windows.Forms;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFillUI;

namespace Host
{
    public static class Program
    {
        /// <summary>Host.exe DATABASE.xml [--allowed FAMILY[,FAMILY...]] [--offline]</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string file = null;
            string allowed = "";
            bool offline = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--offline")
                    offline = true;
                else if (args[i] == "--allowed" && i + 1 < args.Length)
                    allowed = args[++i];
                else
                    file = args[i];
            }
            if (file == null)
            {
                Console.Error.WriteLine("usage: Host.exe DATABASE.xml [--allowed FAMILY[,FAMILY...]] [--offline]");
                return 2;
            }

            DataBase database = new DataBase(file);
            DataManager dataManager = new DataManager(!offline, allowed.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            PlugInHost host = new PlugInHost(database, dataManager);
            AutoGapPlugIn plugIn = new AutoGapPlugIn();
            plugIn.Host = host;
            plugIn.Init();
            database.Build();

            host.MainForm = new MainForm(database, plugIn);
            Application.Run(host.MainForm);
            plugIn.Term();
            return 0;
        }
    }
}
