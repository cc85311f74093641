/*
 * Unit tests of the rules the gap fill jobs rest on: which missing days count as gaps, when
 * statistics are kept, how an entry takes settings from an ancestor, how the next scan time moves,
 * how an entry copies a stored one, and how the settings view model ties the start date to the
 * scope. Most tests work through a PlugInRun. It gives them the sample database through Find, the
 * DataManager whose SentMessages records every message sent, and the plug-in core.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using DalleRex.GapFill;
using DalleRex.GapFillUI.ViewModel;
using Xunit;
using static GapFill.Tests.PlugInRun;

namespace GapFill.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void GapDays_ComeFromTheStoredReadingsOfTheCoveredFunctionsWithinTheScope()
        {
            using (PlugInRun run = new PlugInRun())
            {
                // Harbour Pump Flow misses 3 and 6 days ago; a scope of 3 days reaches back to 3.
                run.Fill(new AutoGapSettings(TimeSpan.FromDays(1), DateTime.Today, TimeSpan.FromDays(3), run.Find("Harbour Pump", ObjectType.Logger), false));
                // A logging function entry covers that function alone, which misses nothing.
                run.Fill(new AutoGapSettings { PwSettingsObject = run.Find("Harbour Pump Pressure", ObjectType.LoggingFunction) });
                // An office whose only site has no phone number covers no site.
                run.Fill(new AutoGapSettings { PwSettingsObject = run.Find("Hill Office", ObjectType.eOffice) });
                // Only the first fill sends anything, and only one day: the gap 6 days back lies
                // beyond the scope, and the other two entries cover nothing that is missing.
                Assert.Equal(new[] { "Harbour Pump, 0100 200 301, " + Day(3) }, run.DataManager.SentMessages);
            }
        }

        [Fact]
        public void Statistics_CountOnlySendsThatTheDataManagerAccepted()
        {
            using (PlugInRun run = new PlugInRun(connected: false))
            {
                PWObject site = run.Find("Quay Meter", ObjectType.Logger);
                run.Fill(new AutoGapSettings { PwSettingsObject = site });
                // When offline, the DataManager marks each gap group as not sent, so the core
                // keeps no statistics for the site.
                Assert.Empty(run.Core.AssignConfigData(site).GapStatistics);
                Assert.Empty(run.DataManager.SentMessages);
            }
        }

        [Fact]
        public void FillGapsRequest_SetsItsEventAfterAnError()
        {
            using (PlugInRun run = new PlugInRun())
            {
                // The entry has no object, which makes it the error case. There is no assert, so
                // the test passes only if Fill returns and the run disposes without throwing.
                run.Fill(new AutoGapSettings());
            }
        }

        [Fact]
        public void ParentSettings_ComeFromTheNearestAncestorWithOwnSettings_Once()
        {
            using (PlugInRun run = new PlugInRun())
            {
                AutoGapSettings site = new AutoGapSettings(TimeSpan.Zero, DateTime.MinValue, TimeSpan.Zero, run.Find("Quay Meter", ObjectType.Logger), true);
                run.Core.SettingsList.Add(site);
                // The site's own entry is in the list, but no ancestor has one yet, so nothing is
                // found. An entry with no object finds nothing either.
                Assert.False(run.Core.GetParentSettings(site));
                Assert.False(run.Core.GetParentSettings(new AutoGapSettings()));

                DateTime start = DateTime.Today.AddHours(6);
                run.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.FromDays(3), start, TimeSpan.FromDays(9), run.Find("Lakes", ObjectType.eDivision), false));
                AutoGapSettings office = new AutoGapSettings(TimeSpan.FromDays(2), start, TimeSpan.FromDays(10), run.Find("Harbour Office", ObjectType.eOffice), false);
                run.Core.SettingsList.Add(office);
                // Lakes and Harbour Office both have entries now. The site takes the values of
                // Harbour Office, its nearer ancestor (2 days and 10 days), not those of Lakes (3
                // days and 9 days).
                Assert.True(run.Core.GetParentSettings(site));
                Assert.True(site.EqualsBaseSettings(office));

                // Once the values are copied, a later change to the office's start is not taken
                // again: GetParentSettings still returns true, but the site keeps the old start.
                office.StartingTime = start.AddDays(1);
                Assert.True(run.Core.GetParentSettings(site));
                Assert.Equal(start, site.StartingTime);
            }
        }

        [Fact]
        public void SetLastAutoGapDate_MovesToTheNextSlotAfterAFill_AndToTodayOnARestart()
        {
            DateTime start = DateTime.Now.AddDays(-2.5);
            AutoGapSettings filled = new AutoGapSettings(TimeSpan.FromDays(1), start, TimeSpan.FromDays(7), null, false);
            filled.SetLastAutoGapDate(true);
            // Worked example: the start is 2.5 days ago with a 1-day frequency, so the slots fall
            // 1.5 and 0.5 days ago and 0.5 days ahead. The first slot after now is therefore the
            // start plus 3 days.
            Assert.Equal(start.AddDays(3), filled.StartingTime);

            AutoGapSettings restarted = new AutoGapSettings(TimeSpan.FromDays(1), new DateTime(2026, 1, 2, 6, 30, 0), TimeSpan.FromDays(7), null, false);
            // With false, the start becomes today at its old time of day: 06:30 on any earlier
            // date gives today at 06:30.
            restarted.SetLastAutoGapDate(false);
            Assert.Equal(DateTime.Today.AddHours(6.5), restarted.StartingTime);
        }

        [Fact]
        public void FindAndCopy_TakesTheEntryOfTheSameObject_ItsValuesOnlyWhenItHasOwnSettings()
        {
            PWObject obj = new PWObject { Name = "Site" };
            DateTime start = new DateTime(2026, 1, 2, 6, 30, 0);
            AutoGapSettings own = new AutoGapSettings(TimeSpan.FromDays(2), start, TimeSpan.FromDays(9), obj, false) { Selected = true };
            AutoGapSettings inherited = new AutoGapSettings(TimeSpan.FromDays(3), start, TimeSpan.FromDays(4), obj, true) { Selected = null };

            AutoGapSettings node = new AutoGapSettings { PwSettingsObject = obj, ParentSettings = true };
            // The stored entry for the same object has its own settings, so its values and its
            // Selected flag are copied, and the node stops inheriting.
            Assert.True(node.FindAndCopy(new List<AutoGapSettings> { own }));
            Assert.True(node.EqualsBaseSettings(own));
            Assert.Equal(own.Selected, node.Selected);
            Assert.False(node.ParentSettings);

            node = new AutoGapSettings { PwSettingsObject = obj };
            // The stored entry inherits, so a match is reported but no values are taken: the node
            // keeps the default base settings, becomes inheriting, and ends with Selected null.
            Assert.True(node.FindAndCopy(new List<AutoGapSettings> { inherited }));
            Assert.True(node.EqualsBaseSettings(new AutoGapSettings()));
            Assert.Null(node.Selected);
            Assert.True(node.ParentSettings);

            // Matching is by object, not by name: a different PWObject with the same name finds
            // nothing.
            Assert.False(new AutoGapSettings { PwSettingsObject = new PWObject { Name = "Site" } }.FindAndCopy(new List<AutoGapSettings> { own }));
        }

        [Fact]
        public void StartDate_IsTodayLessTheScope_AndSetsTheScopeInWholeDays()
        {
            SettingsViewModel settings = new SettingsViewModel();
            settings.Scope = TimeSpan.FromDays(7);
            // StartDate is derived from the scope as today minus the scope, here 7 days back.
            Assert.Equal(DateTime.Today.AddDays(-7), settings.StartDate);
            settings.StartDate = DateTime.Today.AddDays(-10).AddHours(15);
            // A start 10 days back at 15:00 gives a scope of exactly 10 days, so the time of day
            // is dropped.
            Assert.Equal(TimeSpan.FromDays(10), settings.Scope);
        }
    }
}
