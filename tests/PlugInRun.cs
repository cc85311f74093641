using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using DalleRex.GapFillUI;
using Host;
using Xunit;

namespace GapFill.Tests
{
    /// <summary>
    /// The plug-in as the host example starts it: the sample database in a folder of its own,
    /// the host and data manager stand-ins, Init, then the database build (which loads the config).
    /// </summary>
    public sealed class PlugInRun : IDisposable
    {
        private readonly bool m_OwnsFolder;

        public PlugInRun(string allowed = "Aqua", bool connected = true, string config = null, string folder = null)
        {
            m_OwnsFolder = folder == null;
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "gapfill-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, "sample.xml");
            if (m_OwnsFolder)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml"), file);
            if (config != null)
                File.WriteAllText(file + ".config", "<Configuration><AutoGapFill enabled=\"True\">" + config + "</AutoGapFill></Configuration>");
            Database = new DataBase(file);
            DataManager = new DataManager(connected, allowed.Split(','));
            PlugIn = new AutoGapPlugIn();
            PlugIn.Host = new PlugInHost(Database, DataManager);
            PlugIn.Init();
            Core = (GapFillCore)typeof(AutoGapPlugIn).GetField("m_gapFillCore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PlugIn);
            Database.Build();
        }

        public string Folder { get; private set; }
        public DataBase Database { get; private set; }
        public DataManager DataManager { get; private set; }
        public AutoGapPlugIn PlugIn { get; private set; }
        public GapFillCore Core { get; private set; }

        public string ConfigText
        {
            get { return File.ReadAllText(Database.DataBaseLocation + ".config"); }
        }

        public PWObject Find(string name, ObjectType type)
        {
            return Database.FindObject(name, type, null, false);
        }

        /// <summary>An AutoGapObject entry of the config file with its own settings.</summary>
        public static string Entry(string name, string type, bool enabled, DateTime scanTime, int frequencyDays = 1, int scopeDays = 7)
        {
            return string.Format("<AutoGapObject description=\"{0}\" type=\"{1}\" enabled=\"{2}\"><AutoGapSettings scanfrequency=\"{3}.00:00:00\" scantime=\"{4}\" scanscope=\"{5}.00:00:00\" /></AutoGapObject>",
                name, type, enabled, frequencyDays, scanTime.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo), scopeDays);
        }

        public static string Day(int daysAgo)
        {
            return DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Fills one entry as the window and the scheduler do, and waits for it.</summary>
        public void Fill(AutoGapSettings settings)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Core.FillGapsRequest(new GapFillCallback(settings, done));
            Assert.True(done.WaitOne(0));
        }

        public void Dispose()
        {
            // Lets a scheduler pass that has just written the config finish before Term.
            Thread.Sleep(100);
            PlugIn.Term();
            if (m_OwnsFolder)
                Directory.Delete(Folder, true);
        }
    }
}
