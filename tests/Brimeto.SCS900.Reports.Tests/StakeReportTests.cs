/*
 * Tests the stake report workflows. The first screen shows tolerance status, report groups above
 * and below the point code, the design point, the edit-names option and the name and code fields.
 * Ok stores the name and code in the host data and the stake settings. Default names follow naming
 * rules checked against points in the job. The full reports add a diagram tab, and the tab the
 * user leaves on is used first by the next run on the same args.
 */
using System;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;

namespace Brimeto.SCS900.Reports.Tests
{
    public class StakeReportTests
    {
        // measured 60.003,59.996,101.010 against S7 at 60,60,101 (tolerance 0.020): in tolerance, name default 100, code STK

        static string Name(TestHost host) => host.Data(SCS900Data.SelectedStakePointName)?.ToString();

        /// <summary>
        /// Cuts at the first "ok: OK" prompt; if none is printed, IndexOf gives -1 and Substring
        /// throws.
        /// </summary>
        static string FirstScreen(TestHost host) => host.Screen.Substring(0, host.Screen.IndexOf("ok: OK", StringComparison.Ordinal));

        [Fact]
        public void StakeReportShowsStatusGroupsDesignPointNameAndCodeAndStoresThemOnOk()
        {
            var host = new TestHost("StakeReport");

            Assert.True(host.Run("type 6 A5", "type 7 CURB", "ok"));

            string screen = FirstScreen(host).Replace("\r", "");
            // North 60 - 59.996 = 0.004, east 60 - 60.003 = -0.003, cut 101.010 - 101 = 0.010.
            // Horizontal distance is sqrt(0.003² + 0.004²) = 0.005, and slope distance is
            // sqrt(0.005² + 0.010²) = 0.011.
            Assert.Contains("  1. bitmap In_Tolerance\n  2. Point in tolerance\n  3. report\n      Go north: 0.004\n      Go east: -0.003\n"
                + "      Cut: 0.010\n  4. Design point: S7 (disabled)\n  5. [x] Edit stakeout point names\n  6. Point name: 100\n"
                + "  7. Point code: STK\n  8. report\n      Horizontal distance: 0.005\n      Slope distance: 0.011\n", screen);
            Assert.DoesNotContain("Along", screen);
            // Ok stores the typed name, keeps the code as the last entered code and saves the name
            // as the last stake name.
            Assert.Equal("A5", Name(host));
            Assert.Equal("CURB", host.Data(SCS900Data.LastRCSEntered).ToString());
            Assert.Equal("A5", StakeMarkingWorkflowArgs.LastStakePointName.StringValue);
        }

        // upper: before the point code line (upper report control), lower: after it (lower report control)
        [Theory]
        [InlineData("StakeReport", "Stake.Tolerance = 0.001", "bitmap Out_Of_Tolerance|Point out of tolerance", "Horizontal distance", "In_Tolerance|Point in")]
        [InlineData("StakeReport", "Stake.Items = 512", "Cut: 0.010", "", "bitmap|tolerance|Go north|Design point|distance")]
        [InlineData("StakeRoadReport", "Stake.RoadItems = 228928", "Go north|Cut",
            "Slope distance|Along|Across|Design elevation|Measured elevation|Vertical distance", "")]
        [InlineData("StakeRoadReport", "Stake.RoadItems = 151552", "Across", "Measured elevation|Vertical distance",
            "Go north|Cut|Along|Design elevation|distance: 0.005|Slope distance")]
        public void ShowsStatusAndTheReportGroupsTheEnabledItemsAllow(string workflow, string setting, string upper, string lower, string absent)
        {
            var host = new TestHost(workflow, setting);

            Assert.False(host.Run("cancel"));

            string screen = FirstScreen(host);
            // Texts before the point code line belong to the upper group, and those after it to
            // the lower.
            int split = screen.IndexOf("Point code:", StringComparison.Ordinal);
            foreach (string text in upper.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                Assert.InRange(screen.IndexOf(text, StringComparison.Ordinal), 0, split);
            foreach (string text in lower.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                Assert.True(screen.IndexOf(text, split, StringComparison.Ordinal) > split, text + " not in the lower report");
            foreach (string text in absent.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                Assert.DoesNotContain(text, screen);
        }

        [Theory]
        [InlineData("StakeMarking.LastStakePointName = P1", null, "P6")]
        [InlineData("StakeMarking.LastStakePointName = P1-S", "P1-S", "P2-S")]
        [InlineData("StakeMarking.UseDesignName = 1", null, "S7-S")]
        [InlineData("StakeMarking.LastStakePointName = ABCDEFGHIJKLMN-S", null, "ABCDEFGHIJKLMN-")]
        [InlineData("StakeMarking.LastStakePointName = ABCDEFGHIJKLMNO-S", null, "ABCDEFGHIJKLMNO")]
        public void DefaultPointNameFollowsTheNameRules(string setting, string taken, string expected)
        {
            var host = new TestHost("StakeReport", setting);
            // Adding the name before the run makes it taken, so the default moves on from P1-S to
            // P2-S.
            if (taken != null)
                SCS900ShapeObjectDB.Instance.AddPoint(taken, "", new NLLocation(0, 0, 0));

            Assert.False(host.Run("cancel"));

            // The long-name cases show the default cut to 15 characters, e.g. ABCDEFGHIJKLMN-S
            // becomes ABCDEFGHIJKLMN-. P1 moves on to P6, past names already in use.
            Assert.Contains("  6. Point name: " + expected + "\n", FirstScreen(host).Replace("\r", ""));
        }

        [Fact]
        public void UncheckingEditNamesGivesTheDesignNameWithSuffixAndOkRemembersIt()
        {
            var host = new TestHost("StakeReport");

            Assert.True(host.Run("check 5", "ok"));

            Assert.Contains("  5. [ ] Edit stakeout point names\n  6. Point name: S7-S\n", host.Screen.Replace("\r", ""));
            Assert.Equal("S7-S", Name(host));
            Assert.Equal(1, StakeMarkingWorkflowArgs.UseDesignName.IntValue);
        }

        [Theory]
        [InlineData("type 6", "[message] Display name")]
        [InlineData("type 6 A,B", "[message] Not a valid value")]
        public void OkRefusesAnEmptyOrInvalidName(string input, string message)
        {
            var host = new TestHost("StakeReport");

            // The refused ok stores no name and leaves the last stake name at its default 100.
            Assert.False(host.Run(input, "ok"));

            Assert.Contains(message, host.Screen);
            Assert.Null(host.Data(SCS900Data.SelectedStakePointName));
            Assert.Equal("100", StakeMarkingWorkflowArgs.LastStakePointName.StringValue);
        }

        [Fact]
        public void OkRefusesATakenNameAndOffersTheNextFreeOne()
        {
            var host = new TestHost("StakeReport");

            // The first ok is refused and fills in P6; the second ok stores it.
            Assert.True(host.Run("type 6 P1", "ok", "ok"));

            Assert.Contains("[message] Pt name exists next is: P1\n", host.Screen.Replace("\r", ""));
            Assert.Contains("  6. Point name: P6\n", host.Screen.Replace("\r", ""));
            Assert.Equal("P6", Name(host));
        }

        [Theory]
        [InlineData("yes", true)]
        [InlineData("no", false)]
        public void CtrlTReplacesTheReportAfterThePointTextReport(string answer, bool replaced)
        {
            var host = new TestHost("StakeReport");
            object before = host.Data(SCS900Data.Report);
            // A report location 0.010 south of S7 gives Go north 0.010, which tells the new report
            // from the old one.
            host.Args.SetData(SCS900Data.StakePointReportLocation, new NLLocation(60.010, 59.990, 101.000));

            Assert.False(host.Run("key ctrl+t", answer, "cancel"));

            string after = host.Screen.Substring(host.Screen.IndexOf("[PointTextReport]", StringComparison.Ordinal));
            Assert.Equal(replaced, after.Contains("Go north: 0.010"));
            // Two parts after splitting mean Slope distance appears exactly once after the text
            // report, whether or not it was replaced.
            Assert.Equal(2, after.Split(new[] { "Slope distance" }, StringSplitOptions.None).Length);
            // A yes puts a new Report object in the data; a no keeps the old object.
            Assert.Equal(replaced, !ReferenceEquals(before, host.Data(SCS900Data.Report)));
            Assert.IsType<Report>(host.Data(SCS900Data.Report));
        }

        internal class FxlCodePanel : StakeMarkingReportPanelTask
        {
            public FxlCodePanel(IWorkflowArgs args) : base(args) { }

            protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
            {
                bool created = base.OnCreatePanel(panel, UIFactory);
                RunStakeMarkingWorkflow();
                return created;
            }
        }

        internal class FxlCodeReport : StakeReportBase
        {
            public FxlCodeReport(IWorkflowArgs args) : base(args)
            {
                var task = new FxlCodePanel(Args);
                AddInitialTask(task);
                SetFinalTask(task);
            }
        }

        [Fact]
        public void SelectFxlCodeIsBehindTheLicenceAndTheStakedPointNameFillsTheCode()
        {
            var host = new TestHost("StakeReport", "StakeMarking.LastStkCodeEntered = 1");
            host.Run("cancel");
            Assert.DoesNotContain(SCS900Strings.Btn_SelectFXLCode.ToString(), host.Screen);

            host.Workflow = new FxlCodeReport(host.Workflow.Args);
            host.Run("S9", "cancel");
            Assert.Contains("[StakeoutPoints] host workflow: point name (empty cancels) > S9", host.Screen);
            Assert.Contains("  7. Point code: S9\n", host.Screen.Replace("\r", ""));
            Assert.False(StakeMarkingWorkflowArgs.LastStkCodeEntered.BoolValue);
        }

        [Fact]
        public void StakeFullReportShowsDiagramTabFirstAfterCancelOnItAndOkThereStoresTheDefaultName()
        {
            var host = new TestHost("StakeFullReport", "StakeMarking.LastStakePointName = P1");

            // The user leaves by cancel while on the diagram tab.
            Assert.False(host.Run("tab 2", "cancel"));

            Assert.Contains("tabs: *1:Report  2:Diagram", host.Screen);
            Assert.Contains("tabs: 1:Report  *2:Diagram\n  1. bitmap StakeDiagram\n", host.Screen.Replace("\r", ""));
            // A new workflow on the same args starts on the remembered tab.
            host.Workflow = Program.Create("StakeFullReport", host.Args);

            Assert.True(host.Run("ok"));

            Assert.StartsWith("== Stake report\ntabs: 1:Report  *2:Diagram\n", host.Screen.Replace("\r", ""));
            // Ok on the diagram stores the default name P6, not a typed one, together with the
            // code STK.
            Assert.Equal("P6", Name(host));
            Assert.Equal("STK", host.Data(SCS900Data.LastRCSEntered).ToString());
            Assert.Equal("P6", StakeMarkingWorkflowArgs.LastStakePointName.StringValue);
        }

        [Fact]
        public void CancelOnTheReportTabShowsTheReportFirstNextTime()
        {
            var host = new TestHost("StakeFullReport");

            // Going back to tab 1 before cancel makes the report tab first next time.
            Assert.False(host.Run("tab 2", "tab 1", "cancel"));
            host.Workflow = Program.Create("StakeFullReport", host.Args);

            Assert.False(host.Run("cancel"));

            Assert.StartsWith("== Stake report\ntabs: *1:Report  2:Diagram\n", host.Screen.Replace("\r", ""));
        }

        [Theory]
        [InlineData("StakeFullReport")]
        [InlineData("StakeRoadFullReport")]
        public void OkOnTheReportTabStoresTheTypedNameNotTheDefault(string workflow)
        {
            var host = new TestHost(workflow);

            Assert.True(host.Run("type 6 A5", "ok"));

            Assert.Equal("A5", Name(host));
            Assert.Equal("A5", StakeMarkingWorkflowArgs.LastStakePointName.StringValue);
        }

        [Fact]
        public void StakeRoadFullReportShowsRoadItemsAndOkOnTheDiagramStoresTheDefaultName()
        {
            var host = new TestHost("StakeRoadFullReport", "StakeMarking.LastStakePointName = P1");

            Assert.True(host.Run("tab 2", "ok"));

            string screen = FirstScreen(host).Replace("\r", "");
            // The road report adds along, across, design and measured elevation and vertical
            // distance; 101.010 - 101.000 gives the vertical distance 0.010.
            Assert.Contains("      Slope distance: 0.011\n      Along: -0.004\n      Across: 0.002\n      Design elevation: 101.000\n"
                + "      Measured elevation: 101.010\n      Horizontal distance: 0.005\n      Vertical distance: 0.010\n", screen);
            Assert.Contains("  1. bitmap StakeDiagram\n", host.Screen.Replace("\r", ""));
            // Ok on the diagram tab stores the default name P6.
            Assert.Equal("P6", StakeMarkingWorkflowArgs.LastStakePointName.StringValue);
        }
    }
}
