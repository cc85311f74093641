/*
 * Tests of the plug-in as the host drives it, each through a PlugInRun. The run gives access to
 * the sample database, the host's DataManager, the config file's text and the plug-in with its
 * core. The tests cover start-up, the context menu, saving and reloading settings, scheduled fills
 * and how they rewrite the next scan time, and the config file following renames and removals.
 * Entry gives the config text of one object's entry, and WaitFor waits until a condition holds.
 * The timed tests therefore rely on the plug-in's scheduler running on its own after the run
 * starts.
 */
using System;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.GapFill;
using DalleRex.PlugIn;
using Xunit;
using static GapFill.Tests.PlugInRun;

namespace GapFill.Tests
{
    public class PlugInTests
    {
        [Fact]
        public void Init_TakesAllowedFamiliesFromDataManager_AndMenuHoldsGapFilling()
        {
            using (PlugInRun run = new PlugInRun("Aqua,Terra"))
            {
                // The DataManager answers gapfillallowed with one reply per family, in the order
                // given on the command line, so the list keeps that order.
                Assert.Equal(new[] { "Aqua", "Terra" }, run.Core.AllowedLoggerFamilies);
                PWMenuItem item = Assert.Single(run.PlugIn.MenuItems);
                Assert.Equal("&Gap Filling", item.Text);
                Assert.Equal("Gap Fill", item.ParentMenuText);
            }
        }

        [Fact]
        public void ContextMenu_OfferedForValidSitesOnly()
        {
            using (PlugInRun run = new PlugInRun())
            {
                PWObject site = run.Find("Harbour Pump", ObjectType.Logger);
                Assert.Equal("&Gap Filling", Assert.Single(run.PlugIn.ContextMenuItems(site.LoggerFamily, site)).Text);
                // Each refused object gets null rather than an empty array, which is why the host
                // form applies ?? to the result.
                foreach (PWObject refused in new[] { run.Find("Harbour Trap", ObjectType.ActionTrap), run.Find("Old Well", ObjectType.Logger), run.Find("Mill Valve", ObjectType.Logger) })
                    Assert.Null(run.PlugIn.ContextMenuItems(refused.LoggerFamily, refused));
            }
        }

        [Fact]
        public void SaveSettings_ThenLoadSettings_GivesSameEntries()
        {
            using (PlugInRun run = new PlugInRun())
            {
                DateTime start = DateTime.Today.AddDays(30).AddHours(5);
                run.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.FromDays(2), start, TimeSpan.FromDays(10), run.Find("Harbour Office", ObjectType.eOffice), false) { Selected = true });
                // An inheriting entry holds zero spans and DateTime.MinValue, and it must come
                // back from the file unchanged.
                run.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.Zero, DateTime.MinValue, TimeSpan.Zero, run.Find("Quay Meter", ObjectType.Logger), true));
                run.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.FromHours(12), start, TimeSpan.FromDays(3), run.Find("Harbour Pump Flow", ObjectType.LoggingFunction), false));
                run.PlugIn.SaveSettings();

                // A second run on the same folder reads the config file that the first run wrote.
                using (PlugInRun reopened = new PlugInRun(folder: run.Folder))
                {
                    // The reloaded run has its own PWObject instances, so entries are compared by
                    // object name, parent name, flags and values, not by reference.
                    Func<AutoGapSettings, string> describe = p => string.Join("|", p.PwSettingsObject.Name, p.PwSettingsObject.Parent.Name, p.Selected, p.ParentSettings, p.Frequency, p.StartingTime, p.Scope);
                    Assert.Equal(run.Core.SettingsList.Select(describe), reopened.Core.SettingsList.Select(describe));
                    Assert.True(reopened.PlugIn.Enabled);
                }
            }
        }

        [Fact]
        public void DueEntry_SendsItsSitesMissingDays_AndRewritesItsNextScanTime()
        {
            DateTime scanTime = DateTime.Today.AddDays(-3).AddHours(6);
            using (PlugInRun run = new PlugInRun(config: Entry("Harbour Office", "eOffice", true, scanTime)))
            {
                // The lastscanned attribute appears only once a fill has been done: the offline
                // test below shows it stays absent while nothing can be sent. Waiting for it
                // therefore waits for the sends.
                WaitFor(() => run.ConfigText.Contains("lastscanned"));
                // Both sites are filled concurrently, so their messages can arrive in any order.
                // Harbour Pump and "Quay Meter, " are both 12 characters long, so the first key
                // groups the messages by site. Within a site, the yyyy-MM-dd text sorts oldest
                // first, which puts the gap 6 days back before the gap 3 days back.
                Assert.Equal(new[] { "Harbour Pump, 0100 200 301, " + Day(6), "Harbour Pump, 0100 200 301, " + Day(3), "Quay Meter, 0100 200 302, " + Day(6), "Quay Meter, 0100 200 302, " + Day(1) },
                    run.DataManager.SentMessages.OrderBy(p => p.Substring(0, 12)).ThenBy(p => p));
                AutoGapSettings entry = Assert.Single(run.Core.SettingsList);
                // After the fill, the next scan time is moved into the coming day and written to
                // the file in the invariant format.
                Assert.InRange(entry.StartingTime, DateTime.Now, DateTime.Now.AddDays(1));
                Assert.Contains(entry.StartingTime.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo), run.ConfigText);
            }
        }

        [Fact]
        public void SaveSettings_AfterAStartWithoutConfig_SchedulesTheFill()
        {
            using (PlugInRun run = new PlugInRun())
            {
                run.Core.SettingsList.Add(new AutoGapSettings(TimeSpan.FromDays(1), DateTime.Today.AddDays(-3), TimeSpan.FromDays(7), run.Find("Quay Meter", ObjectType.Logger), false) { Selected = true });
                run.PlugIn.SaveSettings();
                // Quay Meter misses the days 6 and 1 back, as the test above shows, so two
                // messages prove that the entry saved after start-up was scheduled and filled.
                WaitFor(() => run.DataManager.SentMessages.Count == 2);
            }
        }

        [Fact]
        public void NotConnected_SendsNothing_UntilTheDataManagerConnects()
        {
            DateTime scanTime = DateTime.Today.AddDays(-3).AddHours(6);
            using (PlugInRun run = new PlugInRun(connected: false, config: Entry("Quay Meter", "Logger", true, scanTime)))
            {
                // A fixed pause gives the scheduler time to try. While the DataManager is offline
                // nothing is sent, and no scan time is written.
                System.Threading.Thread.Sleep(300);
                Assert.Empty(run.DataManager.SentMessages);
                Assert.DoesNotContain("lastscanned", run.ConfigText);

                // Connecting alone must be enough for the waiting fill to go ahead, without
                // another save.
                run.DataManager.Connected = true;
                WaitFor(() => run.ConfigText.Contains("lastscanned"));
                Assert.Equal(2, run.DataManager.SentMessages.Count);
            }
        }

        [Fact]
        public void DueEntry_IsFilledFirst_WhenAnotherEntryIsDueLater()
        {
            // The due group holds more entries than WaitAll takes handles.
            string config = string.Concat(Enumerable.Repeat(Entry("Quay Meter", "Logger", true, DateTime.Today.AddDays(-3)), 65)) + Entry("Harbour Pump", "Logger", true, DateTime.Now.AddHours(1));
            using (PlugInRun run = new PlugInRun(config: config))
            {
                WaitFor(() => run.ConfigText.Contains("lastscanned"));
                // Each of the 65 entries sends Quay Meter's two missing days, giving 130 messages.
                // The Harbour Pump entry is due in an hour, so it must send nothing yet.
                Assert.Equal(65 * 2, run.DataManager.SentMessages.Count);
                Assert.All(run.DataManager.SentMessages, p => Assert.StartsWith("Quay Meter", p));
            }
        }

        [Fact]
        public void RemoveAndRename_RewriteTheConfigFile()
        {
            string config = Entry("Quay Meter", "Logger", false, DateTime.Today) + Entry("Harbour Pump", "Logger", false, DateTime.Today) + Entry("Gone Office", "eOffice", false, DateTime.Today);
            using (PlugInRun run = new PlugInRun(config: config))
            {
                run.Database.Rename(run.Find("Quay Meter", ObjectType.Logger), "Quay Meter 2");
                // The entry's description attribute follows the object's new name.
                Assert.Contains("description=\"Quay Meter 2\"", run.ConfigText);
                // An entry whose object is not in the database is dropped.
                Assert.DoesNotContain("Gone Office", run.ConfigText);

                // Removing Harbour Pump must drop its entry from the file while the renamed Quay
                // Meter entry stays.
                run.Database.Remove(run.Find("Harbour Pump", ObjectType.Logger));
                Assert.DoesNotContain("Harbour Pump", run.ConfigText);
                Assert.Contains("Quay Meter 2", run.ConfigText);
            }
        }
    }
}
