// Stand-in for the data manager, the host's server that dials the loggers: it answers the
// plug-in's commands, and prints the gap fill messages that it would send instead of dialling.
using System;
using System.Collections;
using System.Collections.Generic;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace Host
{
    public class DataManager
    {
        private readonly List<string> m_AllowedFamilies;

        public DataManager(bool connected, IEnumerable<string> allowedFamilies)
        {
            Connected = connected;
            m_AllowedFamilies = new List<string>(allowedFamilies);
            SentMessages = new List<string>();
        }

        public bool Connected { get; set; }

        /// <summary>One line per message sent: site, phone number, gap day.</summary>
        public List<string> SentMessages { get; private set; }

        public ArrayList Execute(PlugCmd cmd)
        {
            ArrayList replies = new ArrayList();
            switch (cmd.Cmd)
            {
                case "isconnected":
                    cmd.ArgOut = Connected;
                    replies.Add(cmd);
                    break;
                case "gapfillallowed":
                    foreach (string family in m_AllowedFamilies)
                    {
                        replies.Add(new PlugCmd(null, cmd.Target, cmd.Cmd, null) { ArgOut = family });
                    }
                    break;
                case "fillgaps":
                    foreach (GapsEventArgs gaps in (ArrayList)cmd.ArgIn)
                    {
                        if (Connected)
                        {
                            Send(gaps);
                        }
                        gaps.allMessagesSent = Connected;
                    }
                    cmd.ArgOut = cmd.ArgIn;
                    replies.Add(cmd);
                    break;
            }
            return replies;
        }

        private void Send(GapsEventArgs gaps)
        {
            lock (SentMessages)
            {
                foreach (DateTime day in gaps.Gaps)
                {
                    string message = string.Format("{0}, {1}, {2:yyyy-MM-dd}", gaps.Site.Name, gaps.Site.PhoneNumber, day);
                    Console.WriteLine("fillgaps: " + message);
                    SentMessages.Add(message);
                }
            }
        }
    }
}
