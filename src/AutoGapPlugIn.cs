#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using Valmebex.Utilities;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using DalleRex.GapFill;
using Timer = System.Threading.Timer;

#endregion

namespace DalleRex.GapFillUI
{
    /// <summary>
    /// PlugIn that schedules automatic gap fill requests.
    /// </summary>
    public class AutoGapPlugIn : IPlugBI
    {
        #region Private Members

        private const string XML_AUTO_GAP_FILL = "AutoGapFill";
        private const string XML_ATTRIBUTE_PARENT_TYPE = "parenttype";
        private const string XML_ATTRIBUTE_PARENT = "parent";
        private const string XML_ATTRIBUTE_TYPE = "type";
        private const string XML_ATTRIBUTE_DESCRIPTION = "description";
        private const string XML_ATTRIBUTE_ENABLED = "enabled";
        private const string XML_ATTRIBUTE_SCAN_FREQUENCY = "scanfrequency";
        private const string XML_ATTRIBUTE_SCAN_TIME = "scantime";
        private const string XML_ATTRIBUTE_SCAN_SCOPE = "scanscope";
        private const string XML_ATTRIBUTE_LAST_SCANNED = "lastscanned";
        private const string XML_ELEMENT_AUTOGAP_OBJECT = "AutoGapObject";
        private const string XML_ELEMENT_AUTOGAP_SETTINGS = "AutoGapSettings";
        IHostBI m_Host;
        DataBase m_objDatabase;
        GapFillCore m_gapFillCore;
        bool m_blnEnabled;
        string m_strPlugID = "Auto Gap Fill";
        bool m_ConnectionFailed;

        Timer m_AutoGapScheduleTimer;
        Timer m_AttemptsToConnect;
        TimerCallback m_tcStartAutoGap;
        List<AutoGapSettings> m_WaitingList;
        IPlugInForm objPlugInForm;

        bool m_Exit;
        bool m_Terminated;

        /// <summary>
        /// Type safe delegate to create a PlugIn Form.
        /// </summary>
        delegate IPlugInForm CreateFormDelegate(int iPlugInFormID, Object objData);

        /// <summary>
        /// Enum that defines the forms available in this PlugIn.
        /// </summary>
        private enum FormID
        {
            /// <summary>
            /// Form that displays Auto Gap Fill.
            /// </summary>
            AutoGapFill,
        }
        #endregion

        #region IPlugBI Members

        /// <summary>
        /// Is true if the plugin is enabled.
        /// </summary>
        public bool Enabled
        { get { return m_blnEnabled; } set { m_blnEnabled = value; } }

        /// <summary>
        /// String representing the ID.
        /// </summary>
        public string PlugID
        { get { return m_strPlugID; } }

        /// <summary>
        /// String representing the Name.
        /// </summary>
        public string Name
        { get { return m_strPlugID; } }

        /// <summary>
        /// String representing the version number.
        /// </summary>
        public string Version
        { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// IHost information.
        /// </summary>
        public IHostBI Host
        { get { return m_Host; } set { m_Host = value; } }

        /// <summary>
        /// Used to initialize any data and register for needed events.
        /// </summary>
        public void Init()
        {
            // The host's database is cast to DataBase, so a different implementation leaves this
            // null and the next line throws.
            m_objDatabase = m_Host.GetAppInfo().Database as DataBase;
            m_objDatabase.OnBuildDatabaseFinishEventHandler += new BuildDatabaseFinishEventHandler(m_objDatabase_OnBuildDatabaseFinishEventHandler);
            m_objDatabase.OnRenamePWObjectEventHandler += new RenamePWObjectEventHandler(m_objDatabase_OnRenamePWObjectEventHandler);
            m_objDatabase.OnRemovePWObjectEventHandler += new RemovePWObjectEventHandler(m_objDatabase_OnRemovePWObjectEventHandler);
            
            // The core must exist before GetAllowedLoggersList, which pushes the allowed logger
            // families into it.
            m_gapFillCore = new GapFillCore(m_objDatabase);
            GetAllowedLoggersList();
           
            m_gapFillCore.SendGapRequest += new CommonData.GapsEventHandler(m_gapFillCore_SendGapRequest);
          
            // The callback is built once here and reused when CheckAutoGapFillThread first creates
            // the schedule timer.
            m_tcStartAutoGap = new TimerCallback(StartAutoGapFill);
        }

        /// <summary>
        /// Used to do cleanup on shutdown.
        /// </summary>
        public void Term()
        {
           // Setting the exit flags first makes any later CheckAutoGapFillThread return early and
           // stops queued fills that have not started yet.
           m_Exit = true;
           m_Terminated = true;
            
            if (m_AutoGapScheduleTimer != null)
            {
                // The timer is stopped before it is disposed so it cannot fire again while
                // teardown runs.
                m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                m_AutoGapScheduleTimer.Dispose();
            }
            if (m_AttemptsToConnect != null)
            {
                m_AttemptsToConnect.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                m_AttemptsToConnect.Dispose();
            }

            // Unsubscribing with a new delegate of the same target and method removes the original
            // handler, because delegates compare by target and method.
            m_gapFillCore.SendGapRequest -= new CommonData.GapsEventHandler(m_gapFillCore_SendGapRequest);
            m_objDatabase.OnBuildDatabaseFinishEventHandler -= new BuildDatabaseFinishEventHandler(m_objDatabase_OnBuildDatabaseFinishEventHandler);
            m_objDatabase.OnRenamePWObjectEventHandler -= new RenamePWObjectEventHandler(m_objDatabase_OnRenamePWObjectEventHandler);
            m_objDatabase.OnRemovePWObjectEventHandler -= new RemovePWObjectEventHandler(m_objDatabase_OnRemovePWObjectEventHandler);
            m_gapFillCore = null;
            m_objDatabase = null;
        }

        /// <summary>
        /// Used to determine if the following are support.
        /// </summary>
        public bool Support(string Action)
        {
            return false;
        }

        public bool Exec(PlugCmd Cmd)
        {
            switch (Cmd.Cmd)
            {
                case "sentpwobject":
                    // Create from in new thread.
                    m_Host.CreatePlugInForm(this, 0, (PWObject)Cmd.ArgIn, PlugInFormFlags.NONE);
                    break;

                default:
                    return false;
            }

            return true;
        }

        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        public IPlugInForm CreateForm(int iPlugInFormID, Object objData)
        {
            // Test for simular behavior as with EventArgs ctor.
            // The main thread is the GUI thread.
            if (m_Host.MainForm.InvokeRequired)
            {
                // Forms are created on the main form's thread; calls from other threads are
                // marshalled through Invoke, which re-enters this method.
                return (IPlugInForm)m_Host.MainForm.Invoke(new CreateFormDelegate(CreateForm),
                                                      new Object[] {iPlugInFormID, objData});
            }
            // The field is reset so an unknown form ID returns null and never the previous form.
            objPlugInForm = null;

            // Choose form ID and create.
            switch ((FormID)iPlugInFormID)
            {
                case FormID.AutoGapFill:
                    objPlugInForm = new GapFillUIForm(this, m_gapFillCore, (PWObject)objData);
                    break;
            }
            return objPlugInForm;
        }

        public PWTabPage[] PropertyPages
        { get { return null; } }

        public PWStatusBarPanel[] StatusBarPanels
        { get { return null; } }

        public PWToolBar[] ToolBars
        { get { return null; } }

        public PWMenuItem[] MenuItems
        {
            get
            {
                // Creates menu and adds a needed event.
                PWMenuItem item = new PWMenuItem(Resources.srAutoGapMenu, Resources.srGapMenu, this);
                item.Click += new EventHandler(mnuAutoGapClick);

                // Add to array.
                PWMenuItem[] items = { item };

                return items;
            }
        }

        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
        {
            // Action traps and corrosion coupons never get the menu item.
            if (objPWObject.DataObjectType == ObjectType.ActionTrap || objPWObject.DataObjectType == ObjectType.CorrosionCoupon)
                return null;
            // A site only gets the menu item if it has a phone number and its logger family is in
            // the allowed list.
            if (objPWObject.IsSite() && (string.IsNullOrEmpty(objPWObject.PhoneNumber) || !m_gapFillCore.AllowedLoggerFamilies.Contains(objPWObject.LoggerFamily)))
                return null;

            // Create array and add needed event.
            PWContextMenuItem item = new PWContextMenuItem(Resources.srAutoGapMenu, objPWObject.DataObjectType, this);
            PWContextMenuItem[] items = { item };
            return items;
        }

        #endregion

        #region Services

        /// <summary>
        /// Loads the xml file containing all the necesary setting for AutoGap.
        /// </summary>
        public void LoadSettings()
        {
            System.Console.WriteLine("AutoGap LoadSettings");
            // Settings sit in the configuration file next to the open database, so they follow
            // whichever database is loaded.
            ConfigFile config = new ConfigFile(m_objDatabase.DataBaseLocation);
            m_gapFillCore.SettingsList.Clear();
            // Enabled is cleared before reading, so a missing attribute in the file leaves the
            // plug-in disabled.
            m_blnEnabled = false;
            m_ConnectionFailed = false;

            // Get a list of all the AutoGap elements.
            XmlNodeList xmlDataitems = config.GetXMLChildNodes(XML_AUTO_GAP_FILL);
            if (xmlDataitems != null)
            {
                foreach (XmlElement elementNode in xmlDataitems)
                {
                    // Create variables.
                    ObjectType type = ObjectType.Logger;
                    PWObject objAutoGapObject = null;
                    PWObject objAutoGapParent = null;
                    TimeSpan frequency = TimeSpan.Zero;
                    TimeSpan scope = TimeSpan.Zero;
                    DateTime starttime = DateTime.MinValue;
                    bool? bEnabled = false;
                    bool parentSettings = false;
                    
                    // Read attributes.
                    XmlAttribute xAtt = elementNode.Attributes[XML_ATTRIBUTE_PARENT_TYPE];
                    if (xAtt != null)
                    {
                        // The parent type is parsed before the parent is looked up, because
                        // FindObject needs it. A missing attribute falls back to Logger. An
                        // unknown name makes Enum.Parse throw.
                        type = (ObjectType)Enum.Parse(typeof(ObjectType), xAtt.Value);
                    }
                    xAtt = elementNode.Attributes[XML_ATTRIBUTE_PARENT];
                    if (xAtt != null)
                    {
                        objAutoGapParent = (PWObject)m_objDatabase.FindObject(xAtt.Value, type, null, false);
                    }
                    xAtt = elementNode.Attributes[XML_ATTRIBUTE_TYPE];
                    if (xAtt != null)
                    {
                        // The same variable is reused for the object's own type, so the parent has
                        // to be resolved before this line overwrites it.
                        type = (ObjectType)Enum.Parse(typeof(ObjectType), xAtt.Value);
                    }
                    xAtt = elementNode.Attributes[XML_ATTRIBUTE_DESCRIPTION];
                    if (xAtt != null)
                    {
                        objAutoGapObject = (PWObject)m_objDatabase.FindObject(xAtt.Value, type, objAutoGapParent, false);
                    }
                    xAtt = elementNode.Attributes[XML_ATTRIBUTE_ENABLED];
                    if (xAtt != null)
                    {
                        bool val;
                        // A value that does not parse gives false, not null.
                        if (xAtt.Value == null) bEnabled = null; else { Boolean.TryParse(xAtt.Value, out val); bEnabled = val; }
                    }
                    XmlElement settingElement = (XmlElement)elementNode.FirstChild;
                    // An entry with no child settings element is marked as using its parent's
                    // settings. Its frequency, start time and scope then stay at zero and
                    // MinValue.
                    parentSettings = (settingElement == null);
                    
                    if (settingElement != null)
                    {
                        xAtt = settingElement.Attributes[XML_ATTRIBUTE_SCAN_FREQUENCY];
                        if (xAtt != null)
                        {
                            TimeSpan.TryParse(xAtt.Value, out frequency);
                        }
                        xAtt = settingElement.Attributes[XML_ATTRIBUTE_SCAN_TIME];
                        if (xAtt != null)
                        {
                            DateTime.TryParse(xAtt.Value, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeLocal, out starttime);
                        }
                        xAtt = settingElement.Attributes[XML_ATTRIBUTE_SCAN_SCOPE];
                        if (xAtt != null)
                        {
                            TimeSpan.TryParse(xAtt.Value, out scope);
                        }
                    }
                    // The object is null if the name was not found. Such an entry is left out, as
                    // the entry of a removed object is, so SaveSettings drops it from the file.
                    if (objAutoGapObject != null)
                    {
                        AutoGapSettings newSetting = new AutoGapSettings(frequency, starttime, scope, objAutoGapObject, parentSettings);
                        newSetting.Selected = bEnabled;
                        m_gapFillCore.SettingsList.Add(newSetting);
                    }
                }
            }
            Enabled = config.GetBoolean(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_ENABLED, Enabled);

            CheckAutoGapFillThread();
        }

        /// <summary>
        /// Saves all the necasary settings for AutoGap in an xml file.
        /// </summary>
        public void SaveSettings()
        {
            ConfigFile config = new ConfigFile(m_objDatabase.DataBaseLocation);
            m_ConnectionFailed = false;

            // The plug-in counts as enabled whenever any setting exists, whether or not it is
            // selected.
            Enabled = m_gapFillCore.SettingsList.Count > 0;
            config.SetBoolean(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_ENABLED, Enabled);
            config.SetDateTime(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_LAST_SCANNED, DateTime.Now);

            XmlElement elementNode = config.GetXMLElement(XML_AUTO_GAP_FILL);

            // Clear entire element structure
            while (elementNode.FirstChild != null)
            {
                elementNode.RemoveChild(elementNode.FirstChild);
            }

            if (m_gapFillCore.SettingsList.Count > 0)
            {
                foreach (AutoGapSettings item in m_gapFillCore.SettingsList)
                {
                    // Find Object and update it.
                    XmlNode newElement = elementNode.AppendChild(config.CreateElement(XML_ELEMENT_AUTOGAP_OBJECT));
                    // Create Attributes.
                    XmlAttribute xAtt = newElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_DESCRIPTION));
                    xAtt.Value = item.PwSettingsObject.Name;
                    xAtt = newElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_TYPE));
                    xAtt.Value = item.PwSettingsObject.DataObjectType.ToString();
                    xAtt = newElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_ENABLED));
                    xAtt.Value = item.Selected.ToString();
                    // Logging functions are looked up under their parent, so the parent's name and
                    // type are saved with them for LoadSettings.
                    if (item.PwSettingsObject.IsLoggingFunction())
                    {
                        xAtt = newElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_PARENT));
                        xAtt.Value = ((BasePWObject)item.PwSettingsObject.Parent).Name;
                        xAtt = newElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_PARENT_TYPE));
                        xAtt.Value = ((BasePWObject)item.PwSettingsObject.Parent).DataObjectType.ToString();
                    }
                    // Entries that use their parent's settings get no child element. On load this
                    // absence is what restores ParentSettings.
                    if (!item.ParentSettings)
                    {
                        // Create child nodes.
                        XmlNode newSettingElement = newElement.AppendChild(config.CreateElement(XML_ELEMENT_AUTOGAP_SETTINGS));
                        xAtt = newSettingElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_SCAN_FREQUENCY));
                        xAtt.Value = item.Frequency.ToString();
                        xAtt = newSettingElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_SCAN_TIME));
                        // The invariant format matches the invariant parse in LoadSettings.
                        xAtt.Value = item.StartingTime.ToString(DateTimeFormatInfo.InvariantInfo);
                        xAtt = newSettingElement.Attributes.Append(config.CreateAttribute(XML_ATTRIBUTE_SCAN_SCOPE));
                        xAtt.Value = item.Scope.ToString();
                    }
                }
            }
            config.SetXMLElement(elementNode);

            CheckAutoGapFillThread();
        }

        public bool isDataManagerConnected()
        {
            bool isConnected = false;
            ArrayList arrCommands = new ArrayList();
            PlugCmd cmd = new PlugCmd(this, "", "isconnected", null);
            m_Host.ExecuteReturn(cmd, out arrCommands);
            foreach (PlugCmd resultCmd in arrCommands)
            {
                if (resultCmd.ArgOut != null)
                {
                    // The first non-null reply decides the result. No reply counts as not
                    // connected.
                    isConnected = (bool)resultCmd.ArgOut;
                    break;

                }
            }
            return isConnected;
        }

        private void GetAllowedLoggersList()
        {
            if (m_Host != null)
            {
                PlugCmd cmd = new PlugCmd(this, "", "gapfillallowed", null);
                ArrayList arrCommands = new ArrayList();
                m_Host.ExecuteReturn(cmd, out arrCommands);
                // Only non-null replies are passed on, converted to strings.
                m_gapFillCore.UpdateLoggerList(arrCommands.Cast<PlugCmd>().Where(p => p.ArgOut != null).Select(p => p.ArgOut.ToString()));
            }
        }

        /// <summary>
        /// Determines what to do with all the requests for AutoGap Filling.
        /// </summary>
        private void CheckAutoGapFillThread()
        {
            if (m_Terminated)
                return;
            // Each run rebuilds the waiting list from scratch, as a new list, so a fill that is
            // running on the timer's thread keeps the list it started with.
            m_WaitingList = new List<AutoGapSettings>();

            if (m_blnEnabled)
            {
                // While enabled, the exit flag is cleared. This undoes the clear set on a disabled
                // pass, but the early return above still keeps Term final.
                m_Exit = false;

                if (m_AutoGapScheduleTimer != null)
                {
                    // Stop Timer.
                    m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }
                else
                {
                    // Create Timer.
                    m_AutoGapScheduleTimer = new Timer(m_tcStartAutoGap, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                }

                // Get and group list of settings.
                var timeOuts = from p in m_gapFillCore.SettingsList
                           where (p.Selected == true && m_gapFillCore.GetParentSettings(p))
                           select p;

                // Settings are grouped by delay. Only the group with the shortest delay is
                // scheduled, and the others are picked up on the next pass after SaveSettings.
                var groups = timeOuts.ToLookup(p => CalculateTimeout(p));

                if (groups.Count > 0)
                {
                    var group = groups.OrderBy(p => p.Key).First();

                    m_WaitingList.AddRange(group);
                    if (m_ConnectionFailed)
                    {
                        // After a failed connection the group's next attempt waits 30 minutes. A
                        // period of -1 ms makes the timer fire once.
                        m_AutoGapScheduleTimer.Change(new TimeSpan(0, 30, 0), new TimeSpan(-1));
                        return;
                    }
                    // The timer fires once after the group's delay. StartAutoGapFill then
                    // reschedules through SaveSettings or CheckAutoGapFillThread.
                    m_AutoGapScheduleTimer.Change(group.Key, new TimeSpan(-1));
                }
            }
            else
            {
                m_Exit = true;
            }
        }

        /// <summary>
        /// Calculates the time until the first AutoGap thread should be started.
        /// </summary>
        /// <param name="objSettings">The AutoGap object whose Start Time will be used to calculate the offset.</param>
        /// <returns>Time in TimeSpan.</returns>
        private TimeSpan CalculateTimeout(AutoGapSettings objSettings)
        {
            // One frequency is added only when the start time is already past. For example, a
            // start 1 h ago with a 24 h frequency gives 23 h.
            byte bComp = Convert.ToByte(objSettings.StartingTime < DateTime.Now);
            long startTime = objSettings.StartingTime.Ticks + (objSettings.Frequency.Ticks * bComp) - DateTime.Now.Ticks;
            // If the time is still past after one period, the fill runs at once.
            if (startTime <= 0)
                return TimeSpan.Zero;
            else
                return new TimeSpan(startTime);
        }

        /// <summary>
        /// Creates a GapFillRequest for each AutoGap element that is needed.
        /// </summary>
        /// <param name="stateInfo">Nothing used.</param>
        void StartAutoGapFill(object stateInfo)
        {
            if (isDataManagerConnected())
            {
                m_ConnectionFailed = false;
                // The timer is stopped while the fills run so it cannot fire again during them.
                m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                
                List<AutoGapSettings> waitingList = m_WaitingList;
                ManualResetEvent[] doneEvents = new ManualResetEvent[waitingList.Count];
                for (int i = 0; i < waitingList.Count; i++)
                {
                    if (!m_Exit)
                    {
                        // Each queued request gets its own event, which FillGapsRequest is
                        // expected to set when done. The loop below blocks until all are set.
                        doneEvents[i] = new ManualResetEvent(false);
                        GapFillCallback gapCallback = new GapFillCallback(waitingList[i], doneEvents[i]);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(m_gapFillCore.FillGapsRequest), gapCallback);
                    }
                    else
                    {
                        // Skipped slots get events that are already signalled, so the wait does not
                        // block on them.
                        doneEvents[i] = new ManualResetEvent(true);
                    }
                }
                // Each event is waited for in turn, as WaitAll takes at most 64 handles and a group
                // may hold more, and is closed once set.
                foreach (ManualResetEvent doneEvent in doneEvents)
                {
                    doneEvent.WaitOne();
                    doneEvent.Close();
                }
                // Saving updates the last-scanned time and reschedules the next run.
                SaveSettings();
            }
            else
            {
                if (m_AttemptsToConnect == null && !m_ConnectionFailed)
                {
                    // The first failure starts a 5-minute one-shot timer. When it fires it sets
                    // m_ConnectionFailed, and retries then back off to 30 minutes until
                    // LoadSettings or SaveSettings clears the flag.
                    m_AttemptsToConnect = new Timer(UnableToConnect, null, TimeSpan.FromMinutes(5), new TimeSpan(-1));
                }
                // Until that flag is set, rescheduling recalculates the delay, which may be zero
                // for past start times.
                CheckAutoGapFillThread();
            }
        }

        /// <summary>
        /// Flags the thread to stop attempting connecting with dataManager until AutoGap is flagged to start again.
        /// </summary>
        /// <param name="obj">Nothing used.</param>
        void UnableToConnect(Object obj)
        {
            if (m_AttemptsToConnect != null)
            {
                m_AttemptsToConnect.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                m_AttemptsToConnect.Dispose();
            }
            m_AttemptsToConnect = null;
            m_ConnectionFailed = true;
        }
        #endregion

        #region Events

        /// <summary>
        /// Handles the AutoGap Menu object when user clicks it.
        /// </summary>
        /// <param name="sender">Menu object that generated the event.</param>
        /// <param name="ea">Nothing used.</param>
        private void mnuAutoGapClick(object sender, EventArgs ea)
        {
            try
            {
                if (sender != null)
                {
                    m_Host.CreatePlugInForm(this, 0, null, PlugInFormFlags.NONE);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Resources.srInitErrorAutoGap, ex);
            }
        }

        /// <summary>
        /// Update settings when a new database is opened and completely built.
        /// </summary>
        /// <param name="sender">Nothing used.</param>
        /// <param name="e">Nothing used.</param>
        private void m_objDatabase_OnBuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e)
        {
            LoadSettings();
        }

        /// <summary>
        /// When any object is removed we need to remove it from our settings as well.
        /// </summary>
        /// <param name="sender">Nothing used.</param>
        /// <param name="e">Event Arguments containing the PWObject removed.</param>
        private void m_objDatabase_OnRemovePWObjectEventHandler(object sender, PWObjectEventArgs e)
        {
            foreach (AutoGapSettings item in m_gapFillCore.SettingsList)
            {
                if (item.PwSettingsObject == e.PWObject)
                {
                    // Removing inside foreach is only valid because the loop breaks right after
                    // it. Only the first matching entry is removed.
                    m_gapFillCore.SettingsList.Remove(item);
                    SaveSettings();
                    break;
                }
            }
        }

        /// <summary>
        /// When any object that has a setting is renamed the settings must be reassigned to the new object and name.
        /// </summary>
        /// <param name="sender">Nothing used.</param>
        /// <param name="e">Event Arguments containing the PWObject renamed.</param>
        private void m_objDatabase_OnRenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e)
        {
            foreach (AutoGapSettings item in m_gapFillCore.SettingsList)
            {
                if (item.PwSettingsObject == e.PWObject)
                {
                    // The setting keeps the object reference, so saving writes out the new name.
                    SaveSettings();
                    break;
                }
            }
        }

        /// <summary>
        /// Sends a request to the dataManager for gap fills.
        /// </summary>
        /// <param name="obj">Nothing used.</param>
        /// <param name="args">GapEventArgs with all the gaps to fill.</param>
        /// <returns>False if a failure sending the request.</returns>
        private bool m_gapFillCore_SendGapRequest(object obj, GapsEventArgs args)
        {
            ArrayList arrCommands = new ArrayList();
            arrCommands.Add(args);
            PlugCmd cmd = new PlugCmd(this, "", "fillgaps", arrCommands);
            m_Host.ExecuteReturn(cmd, out arrCommands);

            GapsEventArgs result = null;
            if (arrCommands != null && arrCommands.Count > 0)
            {
                foreach (PlugCmd resultCmd in arrCommands)
                {
                    if (resultCmd.ArgOut != null)
                    {
                        // Only the first GapsEventArgs of the first non-null reply is used.
                        foreach (GapsEventArgs newArgs in resultCmd.ArgOut as ArrayList)
                        {
                            result = newArgs;
                            break;
                        }
                        break;
                    }
                }
                // A failed send or a partial send both return false.
                return result != null && result.allMessagesSent;
            }
            else
                return false;
        }
        #endregion
    }
}
