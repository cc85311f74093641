/*
 * Event argument types and their delegates for the gap fill events: one carries a single boolean,
 * the other a list of AutoGapSettings. Each value is set once in the constructor and read-only
 * afterwards, and the list is held by reference, so later changes to it show through the event
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace DalleRex.GapFill
{
    public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);

    public class BooleanEventArgs : EventArgs
    {
        public BooleanEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }

    public delegate void AutoGapSettingsListEventHandler(object sender, AutoGapSettingsListEventArgs e);

    public class AutoGapSettingsListEventArgs : EventArgs
    {
        public AutoGapSettingsListEventArgs(List<AutoGapSettings> settingsList)
        {
            SettingsList = settingsList;
        }

        public List<AutoGapSettings> SettingsList { get; private set; }
    }
}
