/*
 * Tests of the gap fill window's view models, built on a PlugInRun's core and plug-in. They cover
 * the tree of fillable objects, checking that spreads up and down, the object passed from the
 * context menu, the settings panel, the report of sent messages and the manual fill tree. Shape
 * and Node walk only RootViewModel nodes, because a LeafViewModel has no children that these
 * helpers can reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.GapFill;
using DalleRex.GapFillUI.ViewModel;
using Xunit;
using static GapFill.Tests.PlugInRun;

namespace GapFill.Tests
{
    /// <summary>
    /// The window's view models on the plug-in's core, as the plug-in's form creates them.
    /// </summary>
    public class ViewModelTests
    {
        private static GapFillMainWindowViewModel Window(PlugInRun run, PWObject selected = null)
        {
            GapFillMainWindowViewModel window = new GapFillMainWindowViewModel(run.Core, selected, run.PlugIn);
            // The tests wait until the window reports ready and its tree has items, so no
            // assertion sees a half-built tree.
            WaitFor(() => window.IsReady && window.GapFillTreeHasItems);
            return window;
        }

        private static string Shape(DatabaseItemViewModel node)
        {
            RootViewModel root = node as RootViewModel;
            // A leaf prints its name alone, while a root adds its children in order inside
            // brackets, for example Harbour Pump(Harbour Pump Flow,Harbour Pump Pressure).
            return node.SiteName + (root == null ? "" : "(" + string.Join(",", root.Children.Select(Shape)) + ")");
        }

        private static DatabaseItemViewModel Node(DatabaseItemViewModel node, string name)
        {
            RootViewModel root = node as RootViewModel;
            // Returns the first node of that exact name in depth-first order, or null when no node
            // below has that name.
            return node.SiteName == name ? node : root == null ? null : root.Children.Select(p => Node(p, name)).FirstOrDefault(p => p != null);
        }

        [Fact]
        public void Tree_HoldsOnlySitesAndFunctionsThatCanBeFilled()
        {
            using (PlugInRun run = new PlugInRun())
            {
                DatabaseItemViewModel root = Window(run).AutoGapFillTree.DatabaseRoot[0];
                // Harbour Trap, Old Well and Mill Valve, which the context menu refuses, are
                // absent. So is Hill Office, whose only site has no phone number. Every site keeps
                // the whole chain of its ancestors.
                Assert.Equal("Water Network(North(Lakes(Harbour Office(Harbour Pump(Harbour Pump Flow,Harbour Pump Pressure),Quay Meter(Quay Meter Flow,Quay Meter Level)))))", Shape(root));
                // Sites become RootViewModel nodes with children, and logging functions become
                // LeafViewModel nodes.
                Assert.IsType<RootViewModel>(Node(root, "Quay Meter"));
                Assert.IsType<LeafViewModel>(Node(root, "Quay Meter Flow"));
            }
        }

        [Fact]
        public void Checking_MovesUpAsPartlyChecked_AndDownToChildren()
        {
            using (PlugInRun run = new PlugInRun())
            {
                DatabaseItemViewModel root = Window(run).AutoGapFillTree.DatabaseRoot[0];
                // Checking one of Harbour Pump's two functions makes Harbour Pump and every
                // ancestor partly checked (null) and three-state.
                Node(root, "Harbour Pump Flow").IsChecked = true;
                Assert.Null(Node(root, "Harbour Pump").IsChecked);
                Assert.True(Node(root, "Harbour Pump").IsThreeState);
                Assert.Null(Node(root, "Harbour Office").IsChecked);
                Assert.Null(root.IsChecked);

                // Checking a site checks all of its functions.
                Node(root, "Quay Meter").IsChecked = true;
                Assert.True(Node(root, "Quay Meter Flow").IsChecked);
                Assert.True(Node(root, "Quay Meter Level").IsChecked);

                // Now all four functions are checked, both of Harbour Pump's and both of Quay
                // Meter's, so every ancestor up to the root becomes fully checked, and Harbour
                // Pump is no longer three-state.
                Node(root, "Harbour Pump Pressure").IsChecked = true;
                Assert.True(root.IsChecked);
                Assert.False(Node(root, "Harbour Pump").IsThreeState);
            }
        }

        [Fact]
        public void ContextMenuObject_IsChecked_AndTakenWholeIntoTheSelectedItems()
        {
            using (PlugInRun run = new PlugInRun())
            {
                GapFillMainWindowViewModel window = Window(run, run.Find("Harbour Pump", ObjectType.Logger));
                DatabaseItemViewModel root = window.AutoGapFillTree.DatabaseRoot[0];
                // The object passed in is checked together with its functions. Its ancestors are
                // only partly checked, and its sibling Quay Meter stays unchecked.
                Assert.True(Node(root, "Harbour Pump").IsChecked);
                Assert.True(Node(root, "Harbour Pump Flow").IsChecked);
                Assert.Null(Node(root, "Harbour Office").IsChecked);
                Assert.False(Node(root, "Quay Meter").IsChecked);
                // The partly checked root has its own settings, so it is kept too.
                Assert.Equal(new[] { "Harbour Pump", "Water Network" }, window.AutoGapFillTree.SelectedItems.Select(p => p.SiteName));
            }
        }

        [Fact]
        public void SettingsPanel_FollowsSelection_AndRestoresParentSettings()
        {
            using (PlugInRun run = new PlugInRun())
            {
                GapFillMainWindowViewModel window = Window(run);
                DatabaseItemViewModel root = window.AutoGapFillTree.DatabaseRoot[0];
                // With nothing selected, the panel shows the default settings and does not
                // inherit.
                Assert.True(window.MainSettings.isDefaultSettings);
                Assert.False(window.MainSettings.IsParentSettings);

                DatabaseItemViewModel leaf = Node(root, "Quay Meter Flow");
                // The leaf gets its own settings with a 20-day scope. Selecting the leaf makes the
                // panel show them.
                leaf.UpdateGapSettings(TimeSpan.FromDays(3), DateTime.Today.AddHours(4), TimeSpan.FromDays(20), true, false, true);
                leaf.IsSelected = true;
                Assert.False(window.MainSettings.isDefaultSettings);
                Assert.False(window.MainSettings.IsParentSettings);
                Assert.Equal(TimeSpan.FromDays(20), window.MainSettings.Scope);

                // The date picker's start date follows the scope, and the scope the start date.
                List<string> changed = new List<string>();
                window.MainSettings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                window.MainSettings.Scope = TimeSpan.FromDays(5);
                window.MainSettings.StartDate = DateTime.Today.AddDays(-9);
                // Each setter raises its own property first and then the one derived from it: the
                // scope raises Scope then StartDate, and the start date raises StartDate then
                // Scope.
                Assert.Equal(new[] { "Scope", "StartDate", "StartDate", "Scope" }, changed);

                window.MainSettings.IsParentSettings = true;
                // Restoring copies Quay Meter's settings into the leaf and marks the leaf as
                // inheriting. The panel then shows the 7-day scope that Quay Meter's node holds.
                window.MainSettings.RestoreParentSettings.Execute(null);
                Assert.True(leaf.GapSettings.EqualsBaseSettings(Node(root, "Quay Meter").GapSettings));
                Assert.True(leaf.GapSettings.ParentSettings);
                Assert.Equal(TimeSpan.FromDays(7), window.MainSettings.Scope);
            }
        }

        [Fact]
        public void Report_ShowsTheMessagesSentPerSiteAndDay()
        {
            using (PlugInRun run = new PlugInRun())
            {
                // The fill made before the window opens gives the report its statistics: Harbour
                // Pump's two missing days.
                run.Fill(new AutoGapSettings { PwSettingsObject = run.Find("Harbour Pump", ObjectType.Logger) });
                GapFillMainWindowViewModel window = Window(run);
                DatabaseItemViewModel root = window.AutoGapFillTree.DatabaseRoot[0];

                Node(root, "Harbour Pump Flow").IsSelected = true;
                // Selecting a function shows the report for its site. Both messages were sent
                // today, so there is one day row that holds 2.
                GapFillStatisticsItemViewModel site = Assert.Single(window.GapReportViewModel.ReportStatistics);
                Assert.Equal("Harbour Pump", site.Name);
                GapFillStatisticsItemViewModel day = Assert.Single(site.Children);
                Assert.Equal(DateTime.Today.ToShortDateString(), day.SentDate);
                Assert.Equal(2, day.MessagesSent);

                Node(root, "Harbour Office").IsSelected = true;
                // The office shows one row with one child per site. Quay Meter was never filled,
                // so it shows 0, and the office total is 2 + 0 = 2.
                GapFillStatisticsItemViewModel office = Assert.Single(window.GapReportViewModel.ReportStatistics);
                Assert.Equal(new[] { "Harbour Pump", "Quay Meter" }, office.Children.Select(p => p.Name));
                Assert.Equal(new[] { 2, 0 }, office.Children.Select(p => p.MessagesSent));
                Assert.Equal(2, office.MessagesSent);
            }
        }

        [Fact]
        public void ManualTree_CopiesCheckedBranches_AndFillGapsSendsItsCheckedFunctions()
        {
            using (PlugInRun run = new PlugInRun())
            {
                GapFillMainWindowViewModel window = Window(run, run.Find("Harbour Pump", ObjectType.Logger));
                // Showing the manual fill panel builds GapFillTree from the checked branches only,
                // which leaves Quay Meter out.
                window.GapFillVisible = true;
                DatabaseItemViewModel copy = window.GapFillTree.DatabaseRoot[0];
                Assert.Equal("Water Network(North(Lakes(Harbour Office(Harbour Pump(Harbour Pump Flow,Harbour Pump Pressure)))))", Shape(copy));
                // In the copy nothing starts checked, even though the same nodes are checked in
                // the automatic tree.
                Assert.False(Node(copy, "Harbour Pump").IsChecked);
                Assert.False(Node(copy, "Harbour Pump Flow").IsChecked);

                Node(copy, "Harbour Pump Flow").IsChecked = true;
                List<AutoGapSettings> sent = null;
                window.SendForGapFilling += (sender, e) => sent = e.SettingsList;
                Assert.True(window.FillGaps.CanExecute(null));
                // FillGaps raises SendForGapFilling with one selected entry per checked function.
                // The event may come later, so the test waits for it.
                window.FillGaps.Execute(null);
                WaitFor(() => sent != null);
                Assert.Equal("Harbour Pump Flow", Assert.Single(sent).PwSettingsObject.Name);
                Assert.True(sent[0].Selected);
                // A tree with no nodes yields no selected items.
                Assert.Empty(new GapFillTreeViewModel(run.Core, new System.Collections.ObjectModel.ObservableCollection<DatabaseItemViewModel>()).SelectedItems);

                run.Fill(sent[0]);
                // The function's missing days, 6 and 3 back, go out under its site's name and
                // phone number.
                Assert.Equal(new[] { "Harbour Pump, 0100 200 301, " + Day(6), "Harbour Pump, 0100 200 301, " + Day(3) }, run.DataManager.SentMessages);
            }
        }
    }
}
