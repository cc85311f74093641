using System;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;

namespace DalleRex.GapFill
{
    /// <summary>
    /// Finds the days on which the logging functions of an object have no stored reading and
    /// sends them, site by site, to the data manager through SendGapRequest.
    /// </summary>
    public class GapFillCore
    {
        #region Private Members

        private readonly Dictionary<PWObject, GapFillConfig> m_SiteConfigs = new Dictionary<PWObject, GapFillConfig>();

        #endregion

        #region Constructors

        public GapFillCore(DataBase database)
        {
            LocalDatabase = database;
            SettingsList = new List<AutoGapSettings>();
            AllowedLoggerFamilies = new List<string>();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised once per site with gaps; the handler returns true when the request was sent.
        /// </summary>
        public event GapsEventHandler SendGapRequest;

        #endregion

        #region Properties

        public DataBase LocalDatabase { get; private set; }
        public List<AutoGapSettings> SettingsList { get; private set; }
        public List<string> AllowedLoggerFamilies { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the logger families that the data manager can fill gaps for.
        /// </summary>
        public void UpdateLoggerList(IEnumerable<string> loggerFamilies)
        {
            List<string> families = loggerFamilies.ToList();
            AllowedLoggerFamilies.Clear();
            AllowedLoggerFamilies.AddRange(families);
        }

        /// <summary>
        /// True for a logging function whose site has a phone number and an allowed family.
        /// </summary>
        public bool ValidLoggingFunction(PWObject obj)
        {
            return obj.IsLoggingFunction() && obj.Parent != null && ValidSite(obj.Parent);
        }

        private bool ValidSite(PWObject site)
        {
            return site.IsSite() && !String.IsNullOrEmpty(site.PhoneNumber) && AllowedLoggerFamilies.Contains(site.LoggerFamily);
        }

        /// <summary>
        /// An entry that uses its parent's settings takes them, the first time, from the nearest
        /// ancestor whose entry has its own settings.
        /// </summary>
        /// <returns>False when the entry has no object or no such ancestor.</returns>
        public bool GetParentSettings(AutoGapSettings settings)
        {
            if (settings.PwSettingsObject == null)
            {
                return false;
            }
            if (!settings.ParentSettings || settings.Frequency != TimeSpan.Zero)
            {
                return true;
            }
            for (PWObject ancestor = settings.PwSettingsObject.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                AutoGapSettings own = SettingsList.Find(p => p.PwSettingsObject == ancestor && !p.ParentSettings);
                if (own != null)
                {
                    settings.Frequency = own.Frequency;
                    settings.StartingTime = own.StartingTime;
                    settings.Scope = own.Scope;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the gap days of every site that the entry covers, then moves its schedule on.
        /// </summary>
        /// <param name="stateInfo">The GapFillCallback; its event is set when done.</param>
        public void FillGapsRequest(object stateInfo)
        {
            GapFillCallback callback = (GapFillCallback)stateInfo;
            try
            {
                AutoGapSettings settings = callback.Settings;
                DateTime firstDay = (DateTime.Today - settings.Scope).Date;
                foreach (KeyValuePair<PWObject, List<PWObject>> site in SitesOf(settings.PwSettingsObject))
                {
                    List<DateTime> gaps = new List<DateTime>();
                    for (DateTime day = firstDay; day < DateTime.Today; day = day.AddDays(1))
                    {
                        if (site.Value.Any(p => !LocalDatabase.GetReadingDays(p).Contains(day)))
                        {
                            gaps.Add(day);
                        }
                    }
                    GapsEventHandler handler = SendGapRequest;
                    if (gaps.Count > 0 && handler != null && handler(this, new GapsEventArgs(site.Key, gaps)))
                    {
                        GapFillConfig config = AssignConfigData(site.Key);
                        lock (config)
                        {
                            int sent;
                            config.GapStatistics.TryGetValue(DateTime.Today, out sent);
                            config.GapStatistics[DateTime.Today] = sent + gaps.Count;
                        }
                    }
                }
                settings.SetLastAutoGapDate(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AutoGap FillGapsRequest: " + ex);
            }
            finally
            {
                callback.DoneEvent.Set();
            }
        }

        /// <summary>
        /// The sites that an object covers, each with its valid logging functions: a site itself,
        /// the site of a logging function with that function alone, or every site below a container.
        /// </summary>
        private IEnumerable<KeyValuePair<PWObject, List<PWObject>>> SitesOf(PWObject obj)
        {
            if (obj.IsSite() || obj.IsLoggingFunction())
            {
                PWObject site = obj.IsSite() ? obj : obj.Parent;
                List<PWObject> functions = (obj.IsSite() ? obj.Children : new List<PWObject> { obj }).Where(ValidLoggingFunction).ToList();
                if (functions.Count > 0)
                {
                    yield return new KeyValuePair<PWObject, List<PWObject>>(site, functions);
                }
                yield break;
            }
            foreach (PWObject child in obj.Children)
            {
                foreach (KeyValuePair<PWObject, List<PWObject>> site in SitesOf(child))
                {
                    yield return site;
                }
            }
        }

        /// <summary>
        /// The site's statistics, made once per site and kept for the core's life.
        /// </summary>
        public GapFillConfig AssignConfigData(PWObject site)
        {
            lock (m_SiteConfigs)
            {
                GapFillConfig config;
                if (!m_SiteConfigs.TryGetValue(site, out config))
                {
                    config = new GapFillConfig();
                    m_SiteConfigs.Add(site, config);
                }
                return config;
            }
        }

        #endregion
    }
}
