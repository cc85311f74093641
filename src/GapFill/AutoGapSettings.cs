using System;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
    /// <summary>
    /// One schedule entry: the object whose gaps are filled, how often and from when, and how
    /// many days back (the scope) each fill looks.
    /// </summary>
    public class AutoGapSettings
    {
        #region Constructors

        /// <summary>
        /// The defaults that the window offers: every day from today 00:00, seven days back.
        /// </summary>
        public AutoGapSettings()
            : this(TimeSpan.FromDays(1), DateTime.Today, TimeSpan.FromDays(7), null, false)
        {
        }

        public AutoGapSettings(TimeSpan frequency, DateTime startingTime, TimeSpan scope, PWObject obj, bool parentSettings)
        {
            Frequency = frequency;
            StartingTime = startingTime;
            Scope = scope;
            PwSettingsObject = obj;
            ParentSettings = parentSettings;
            Selected = false;
        }

        #endregion

        #region Properties

        public PWObject PwSettingsObject { get; set; }
        public bool? Selected { get; set; }
        public bool ParentSettings { get; set; }
        public TimeSpan Frequency { get; set; }
        public DateTime StartingTime { get; set; }
        public TimeSpan Scope { get; set; }

        /// <summary>
        /// True when the frequency is under one day (the 12-hour option).
        /// </summary>
        public bool IsHoursFrequency
        {
            get { return Frequency < TimeSpan.FromDays(1); }
        }

        #endregion

        #region Methods

        public AutoGapSettings Clone(bool parentSettings)
        {
            AutoGapSettings clone = new AutoGapSettings(Frequency, StartingTime, Scope, PwSettingsObject, parentSettings);
            clone.Selected = Selected;
            return clone;
        }

        /// <summary>
        /// Same frequency, starting time and scope.
        /// </summary>
        public bool EqualsBaseSettings(AutoGapSettings other)
        {
            return Frequency == other.Frequency && StartingTime == other.StartingTime && Scope == other.Scope;
        }

        /// <summary>
        /// Keeps the date of the starting time and takes the time of day of the argument.
        /// </summary>
        public void AssignTimeOnly(DateTime time)
        {
            StartingTime = StartingTime.Date + time.TimeOfDay;
        }

        /// <summary>
        /// Copies the saved entry of the same object, its values only when it has its own settings.
        /// </summary>
        /// <returns>True if the list holds an entry for this object.</returns>
        public bool FindAndCopy(List<AutoGapSettings> settingsList)
        {
            AutoGapSettings saved = settingsList.Find(p => p.PwSettingsObject == PwSettingsObject);
            if (saved == null)
            {
                return false;
            }
            Selected = saved.Selected;
            ParentSettings = saved.ParentSettings;
            if (!saved.ParentSettings)
            {
                Frequency = saved.Frequency;
                StartingTime = saved.StartingTime;
                Scope = saved.Scope;
            }
            return true;
        }

        /// <summary>
        /// After a fill (true) the starting time moves on by whole frequencies until it is later
        /// than now; on a restart (false) the schedule starts again today at the same time of day.
        /// </summary>
        public void SetLastAutoGapDate(bool filled)
        {
            DateTime now = DateTime.Now;
            if (!filled)
            {
                StartingTime = DateTime.Today + StartingTime.TimeOfDay;
            }
            else if (Frequency > TimeSpan.Zero && StartingTime <= now)
            {
                StartingTime = StartingTime.AddTicks(((now - StartingTime).Ticks / Frequency.Ticks + 1) * Frequency.Ticks);
            }
        }

        #endregion
    }
}
