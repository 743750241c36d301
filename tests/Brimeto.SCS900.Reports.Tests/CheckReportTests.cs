/*
 * Drives the check report workflow through a text-scripted TestHost. Each test builds a host for a
 * named workflow plus setting lines and feeds it typed commands such as "click 11", "type 19
 * text", "yes", "ok" or "cancel". It then asserts on the printed screen, on values left in the
 * host's data, on the job point database and on issue files in an outbox folder. The helpers strip
 * carriage returns, cut out the text printed after one input, list the outbox files and join a
 * point's stored inspection results in criterion order. Script lets a test slip callbacks between
 * input lines, so a file can be removed or data captured at an exact prompt. The two nested
 * classes swap in a panel task that starts the point search as soon as its panel is built, so the
 * code-filling path can be reached while its button stays hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Xunit;
using K = Brimeto.SCS900.Framework.WorkflowArgs.WorkflowArgsConstants;

namespace Brimeto.SCS900.Reports.Tests
{
    // Screen lines of the test job: 6-8 offsets (history button 0), 9 <Copy report>, criteria Depth (in tolerance) 11 Fail 12 Pass,
    // Grade (out of tolerance) 14/15, Sealed (unknown design value) 17/18, 19 notes, 20 photo row, 21 <Fail report>, 25 point name, 26 point code.
    public class CheckReportTests
    {
        /// <summary>
        /// Fails Depth and passes Grade and Sealed. Each Pass is followed by "yes" because both of
        /// those criteria ask a warning question before passing, as the first test asserts.
        /// </summary>
        static readonly string[] FailDepthPassRest = { "click 11", "click 15", "yes", "click 18", "yes" };

        /// <summary>
        /// Appends more inputs to that fixed start. For example, FailDepth("ok", "") yields seven
        /// lines, ending in the ok and the empty answer to the upload wait prompt.
        /// </summary>
        static string[] FailDepth(params string[] more) => FailDepthPassRest.Concat(more).ToArray();

        /// <summary>
        /// Drops carriage returns so every expected text can use "\n" whatever newline the host
        /// writes.
        /// </summary>
        static string Screen(TestHost host) => host.Screen.Replace("\r", "");

        /// <summary>The screen printed after the user typed the line (its first or last time), up to the next prompt.</summary>
        static string After(TestHost host, string input, bool last = false)
        {
            string screen = Screen(host);
            // The echo "> input\n" marks where the user's line ended the prompt. With last set,
            // the final time the same input was typed is used instead, e.g. the last "click 20 3".
            int i = last ? screen.LastIndexOf("> " + input + "\n") : screen.IndexOf("> " + input + "\n");
            Assert.True(i >= 0, "no input " + input);
            // The search for the next prompt starts past the echo, which is the input plus three
            // characters for "> " and "\n"; with input "no" at index 100 it starts at 105. Without
            // a later prompt the slice runs to the end of the screen. The slice keeps the echo
            // itself at its start.
            int j = screen.IndexOf(" > ", i + input.Length + 3);
            return screen.Substring(i, (j < 0 ? screen.Length : j) - i);
        }

        /// <summary>
        /// A missing folder gives an empty array rather than an exception, so Assert.Empty passes
        /// when nothing was uploaded and Assert.Single fails cleanly.
        /// </summary>
        static string[] Issues(TestHost host, string outbox = "outbox")
        {
            string dir = Path.Combine(host.Folder, outbox);
            return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
        }

        /// <summary>
        /// Reads the point's inspection-criteria attribute as a result array and joins each
        /// result's value with commas in criterion order, e.g. "Fail,Pass,Pass" when only Depth
        /// failed. An unknown point or an absent attribute makes it throw rather than return text.
        /// </summary>
        static string Results(string point) =>
            string.Join(",", ((JOB_INSPECTION_RESULT[])((IGCShapeObject)SCS900ShapeObjectDB.Instance.GetPointByName(point))[PointAttributes.InspectionCritieraResults])
                .Select(r => r.eInspectionResult));

        /// <summary>Runs the host's workflow with typed lines; an Action in between runs when the screen reads the next line.</summary>
        static bool Play(TestHost host, params object[] items) => host.Run(new Script(items));

        /// <summary>
        /// Input source handed to the host. Strings come back one per ReadLine, Action items are
        /// run in place and skipped, and an empty queue reads as end of input.
        /// </summary>
        class Script : TextReader
        {
            readonly Queue<object> m_items;
            public Script(object[] items) { m_items = new Queue<object>(items); }
            public override string ReadLine()
            {
                while (m_items.Count > 0)
                {
                    object item = m_items.Dequeue();
                    // The action runs while the host is waiting for a line, so the workflow has
                    // already printed the current prompt. The loop then goes on to the next item,
                    // so the same read still returns a string.
                    if (item is Action action)
                        action();
                    else
                        return (string)item;
                }
                // Null is the TextReader end-of-input value once every item is used.
                return null;
            }
        }

        [Fact]
        public void CheckReportAsksBeforePassingStoresTheResultsCreatesThePointAndUploadsTheIssue()
        {
            var host = new TestHost("CheckReport");

            Assert.True(host.Run("click 11", "click 15", "yes", "click 18", "yes", "type 19 cover cracked", "ok", ""));

            string screen = Screen(host);
            Assert.Contains("> click 15\n[question] Question: Warning Pos out of tolerance Pass it anyway [yes/no] > yes", screen);
            Assert.Contains("> click 18\n[question] Question: Warning Unknown design value type Pass it anyway [yes/no] > yes", screen);
            var point = (JobPoint)SCS900ShapeObjectDB.Instance.GetPointByName("CHK3");
            Assert.Equal("CHK", point.Code);
            Assert.Equal("Fail,Pass,Pass", Results("CHK3"));
            // The new point is appended to points.csv as its name, three coordinates and code.
            Assert.EndsWith("\nCHK3,50.000,50.000,98.000,CHK\n", File.ReadAllText(Path.Combine(host.Folder, "points.csv")));
            Assert.Equal("CHK3", host.Data(K.CheckPointName).ToString());
            Assert.Equal("cover cracked", host.Data(K.Notes).ToString());
            Assert.Equal(false, host.Data(K.ResultFailAll));
            string issue = File.ReadAllText(Assert.Single(Issues(host)));
            // Each criterion appears in the issue as True for Pass and False for Fail, and each
            // line ends in the platform newline.
            foreach (string line in new[] { "CheckPointName: CHK3", "CheckPointCode: CHK", "CheckType: Manhole", "Notes: cover cracked", "ResultFailAll: False", "Depth: False", "Grade: True", "Sealed: True" })
                Assert.Contains(line + Environment.NewLine, issue);

            // re-inspection: recheck title, and every criterion failed still uploads the issue
            var recheck = new TestHost("CheckFullReport", "Check.Reinspection = true");
            // Clicking every Fail (11, 14, 17) needs no confirming "yes". Failing each criterion
            // by hand does not set ResultFailAll, as the issue line checks.
            Assert.True(recheck.Run("click 11", "click 14", "click 17", "ok", ""));
            // Check.Reinspection switches the screen title to the recheck title.
            Assert.StartsWith("== " + SCS900Strings.Title_RecheckReport + "\n", Screen(recheck));
            Assert.Contains("ResultFailAll: False" + Environment.NewLine + "Depth: False" + Environment.NewLine, File.ReadAllText(Assert.Single(Issues(recheck))));

            // first inspection with every criterion failed: the point and the issue
            var first = new TestHost("CheckReport");
            // The same three failures on a first inspection give the check title and three Fail
            // results.
            Assert.True(first.Run("click 11", "click 14", "click 17", "ok", ""));
            Assert.StartsWith("== " + SCS900Strings.Title_CheckReport + "\n", Screen(first));
            Assert.Equal("Fail,Fail,Fail", Results("CHK3"));
            Assert.Contains("Sealed: False", File.ReadAllText(Assert.Single(Issues(first))));
        }

        [Fact]
        public void OkRefusesUnansweredCriteriaAndEmptyInvalidOrTakenNamesOfferingTheNextFreeName()
        {
            var host = new TestHost("CheckReport");

            Assert.True(host.Run("click 12", "click 15", "no", "click 18", "yes", "ok", "click 15", "yes",
                "type 25", "ok", "type 25 A,B", "ok", "type 25 CHK1", "ok", "ok", ""));

            string screen = Screen(host);
            Assert.Contains("15. ( ) Pass", After(host, "no"));
            Assert.Contains("> ok\n[message] " + SCS900Strings.Err_CheckCriterionNeedPassOrFail + "\n", screen);
            Assert.Contains("> ok\n[message] " + SCS900Strings.Err_ValueCannotBeEmpty + "\n", screen);
            Assert.Contains("> ok\n[message] " + SCS900Strings.Err_NotAValidValue + "\n", screen);
            Assert.Contains("> ok\n[message] Pt name exists next is: CHK3\n", screen);
            // Searched only after the message, so it checks that the field was refilled rather
            // than matching the earlier screen.
            Assert.Contains(" 25. Point name: CHK3\n", screen.Substring(screen.IndexOf("exists next is")));
            // All three criteria passed, so no issue file is written.
            Assert.Empty(Issues(host));
            Assert.Equal("CHK3", host.Data(K.CheckPointName).ToString());
            Assert.Equal("Pass,Pass,Pass", Results("CHK3"));
        }

        [Fact]
        public void FailWholeReportNeedsNotesStoresFailAllAndUploads()
        {
            var host = new TestHost("CheckReport");

            Assert.True(host.Run("click 12", "click 21", "yes", "type 19 broken", "click 21", "yes", ""));

            string screen = Screen(host);
            Assert.Contains("> click 21\n[question] Info: " + SCS900Strings.Query_FailWholeReport + " [yes/no] > yes\n[message] " + SCS900Strings.Err_NotesRequiredWhenFailAll + "\n== ", screen);
            Assert.Equal(true, host.Data(K.ResultFailAll));
            Assert.Equal("broken", host.Data(K.Notes).ToString());
            // Failing the whole report overrides the Pass already given to Depth.
            Assert.Equal("Fail,Fail,Fail", Results("CHK3"));
            string issue = File.ReadAllText(Assert.Single(Issues(host)));
            Assert.Contains("Notes: broken" + Environment.NewLine, issue);
            Assert.Contains("ResultFailAll: True" + Environment.NewLine, issue);
        }

        [Fact]
        public void FailedOrCancelledUploadAsksToRetry()
        {
            // The outbox is pointed at "x", and a plain file of that name stops the upload from
            // using it as a folder.
            var host = new TestHost("CheckReport", "Issue.Outbox = x");
            string blocker = Path.Combine(host.Folder, "x");
            File.WriteAllText(blocker, "not a folder");

            // Trace: the first "" waits on the failing upload, and its Retry question reads the
            // next item, so the blocker is deleted just before "yes". That retry is cancelled at
            // its wait prompt, and the cancelled question is answered "yes". The last "" lets the
            // upload finish into x.
            Assert.True(Play(host, FailDepth("ok", "").Cast<object>()
                .Concat(new object[] { (Action)(() => File.Delete(blocker)), "yes", "cancel", "yes", "" }).ToArray()));

            string screen = Screen(host);
            // The pattern \S[^\n]* accepts any non-empty one-line error text, so the system
            // message wording is not checked.
            Assert.Matches(@"\n\[question\] Warning Issue upload failed: \S[^\n]* Retry \[yes/no\] > yes\n\[wait\] press enter, or type cancel > cancel\n", screen);
            Assert.Contains("> cancel\n[question] Warning " + SCS900Strings.Msg_IssueReportUploadCancelled + " Retry [yes/no] > yes\n[wait] press enter, or type cancel > \n", screen);
            Assert.Contains("Depth: False", File.ReadAllText(Assert.Single(Issues(host, "x"))));
        }

        [Fact]
        public void CopyReportSetsThePreviousResultsAsksBeforeOverwritingAndShowsOnlyWhenTiedWithUnchangedTolerances()
        {
            var host = new TestHost("CheckReport");

            // Trace: Copy report fills in the previous results, and Fail on Depth changes one of
            // them. The second Copy report asks, and "no" keeps the change; the third, answered
            // "yes", overwrites it. Then come ok and the upload wait.
            Assert.True(host.Run("click 9", "click 11", "click 9", "no", "click 9", "yes", "ok", ""));

            // After the first copy, Depth and Sealed read Pass and Grade reads Fail.
            Assert.Contains("11. ( ) Fail\n 12. (pressed) Pass\n 13. Grade (out of tolerance)\n 14. (pressed) Fail\n 15. ( ) Pass\n 16. Sealed (unknown design value)\n 17. ( ) Fail\n 18. (pressed) Pass",
                After(host, "click 9"));
            Assert.Contains(SCS900Strings.Warning_OverwriteCheckResults + " [yes/no] > no\n", Screen(host));
            Assert.Contains("11. (pressed) Fail\n 12. ( ) Pass", After(host, "no"));
            Assert.Equal("Pass,Fail,Pass", Results("CHK3"));

            // The button shows only when the previous tolerance states match the current ones
            // (Depth within, Grade outside, Sealed unknown) and the report is tied to the last
            // one. Changing Grade to within, or untying the report, hides it.
            foreach (var (setting, shown) in new[] {
                ("Check.PreviousCriteria = Depth|within; Grade|outside; Sealed|unknown", true),
                ("Check.PreviousCriteria = Depth|within; Grade|within; Sealed|unknown", false),
                ("Check.TieToLastReport = false", false) })
            {
                var other = new TestHost("CheckReport", setting);
                // Only the first screen is needed, so the result of the cancelled run is ignored.
                other.Run("cancel");
                // Comparing shown with Contains checks both presence and absence in one assert.
                Assert.True(shown == Screen(other).Contains("<" + SCS900Strings.Btn_CopyReport + ">"), setting);
            }
        }

        [Fact]
        public void OffsetFieldsUpdateTheDataModelClearTolerancedAnswersAndOpenTheirHelp()
        {
            var host = new TestHost("CheckReport");
            // Holds the model object itself, so its offsets can be read after the run.
            var model = (CheckReportDataModel)host.Data(K.CheckReportDataModel);

            Assert.False(host.Run("click 12", "click 18", "yes", "type 6 0.25", "type 7 0.5", "type 7 abc", "type 8 -0.1",
                "click 6", "cancel", "click 7", "cancel", "click 8", "cancel", "cancel"));

            Assert.Equal(0.25, model.MeasurementStationOffset, 6);
            // An unparsable value leaves 0, not the previous 0.5, while a negative elevation
            // offset is kept as typed.
            Assert.Equal(0.0, model.MeasurementInwardOffset, 6);
            Assert.Equal(-0.1, model.MeasurementElevationOffset, 6);
            // Changing an offset clears the answer of the toleranced Depth but keeps Sealed, whose
            // design value is unknown.
            string changed = After(host, "type 6 0.25");
            Assert.Contains(" 12. ( ) Pass\n", changed);
            Assert.Contains(" 18. (pressed) Pass\n", changed);
            string screen = Screen(host);
            foreach (var (line, title, bitmap) in new[] { (6, "Station offset", "Station"), (7, "Inward offset", "Inward"), (8, "Vertical offset", "Vertical") })
                Assert.Contains("> click " + line + "\n== " + title + "\n  1. bitmap Fitting_" + bitmap + "_Offset\ncancel: Close > cancel\n== Check report\n", screen);
        }

        [Fact]
        public void PhotosAreTakenChosenCopiedViewedAddedUpToThreeRowsAndDeleted()
        {
            var host = new TestHost("CheckReport");
            // The picked photo lies outside the work order folder, so choosing it copies it into
            // Site/WO.wo.
            string outside = Path.Combine(host.Folder, "pic.jpg"), wo = Path.Combine(host.Folder, "Site", "WO.wo");
            File.WriteAllText(outside, "jpeg");

            // The camera on row 20 yields IMG_0001.jpg, and viewing the empty second row is
            // refused. The same outside file is browsed into two rows, and the second copy is
            // renamed pic(1).jpg. "click 21 3" then deletes the second row.
            Assert.True(host.Run(FailDepth("click 20 0", "yes", "click 20 3", "click 20 2", "yes", "click 21 2",
                "click 21 1", outside, "yes", "click 20 3", "click 22 1", outside, "yes", "click 20 3", "click 21 3", "ok", "")));

            string screen = Screen(host);
            Assert.True(File.Exists(Path.Combine(wo, "IMG_0001.jpg")));
            // Both copies stay in the folder even after the row holding pic.jpg is deleted.
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(wo, "pic.jpg")));
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(wo, "pic(1).jpg")));
            Assert.Contains("> click 21 2\n[message] " + SCS900Strings.Err_NoPhotoSelected + "\n", screen);
            Assert.Contains("[message] " + SCS900Strings.Msg_RenameCopiedFileFormat(Notelib.NLSmartString.FromFixedText("pic.jpg"), Notelib.NLSmartString.FromFixedText("pic(1).jpg")) + "\n", screen);
            string full = After(host, "click 20 3", true);
            Assert.Contains(" 22. Photo: pic(1).jpg (0:Camera) (1:FileBrowse) (2:ViewPhoto) (3:SinglePhotoDelete)\n 23. <", full);
            Assert.Contains(" 21. Photo: pic(1).jpg", After(host, "click 21 3"));
            // Only the remaining rows are stored, in row order.
            Assert.Equal(new[] { "IMG_0001.jpg", "pic(1).jpg" }, (string[])host.Data(K.ImageAssignment));
            Assert.Contains("ImageAssignment: IMG_0001.jpg, pic(1).jpg", File.ReadAllText(Assert.Single(Issues(host))));
            // viewing row 1 after a row was added shows the photo in the work order folder
            Assert.Contains("> click 20 2\n[ImageChoose] host image viewer shows " + Path.Combine(wo, "IMG_0001.jpg") + ", ok [yes/no] > yes\n", screen);

            // editing the photo row opens the picker for that row
            var typed = new TestHost("CheckReport");
            // Typing on the photo row opens the picker for that row without an action number, and
            // cancel then ends the run.
            Assert.False(typed.Run("type 20", outside, "yes", "cancel"));
            Assert.Contains(" 20. Photo: pic.jpg (0:Camera)", After(typed, "yes"));
        }

        [Fact]
        public void CancelPutsBackTheCriterionResultsHandedIn()
        {
            var host = new TestHost("CheckReport", "Check.PreviousCriteria = Depth|within; Grade|outside; Sealed|unknown");
            // before is the list object handed in; during is captured after Pass on Depth.
            object before = host.Data(K.DesignCriterionList), during = null;

            // The action fires when the host reads the line after click 12, so the list has
            // already been changed by then.
            Assert.False(Play(host, "click 12", (Action)(() => during = host.Data(K.DesignCriterionList)), "cancel"));

            Assert.NotNull(before);
            // The workflow edits a different list object, and cancel puts the original object
            // back, as Assert.Same checks.
            Assert.NotSame(before, during);
            Assert.Same(before, host.Data(K.DesignCriterionList));
        }

        internal class FxlCodePanel : CheckReportPanelTask
        {
            public FxlCodePanel(IWorkflowArgs args) : base(args) { }

            protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
            {
                // The base builds the panel first, then the point search runs, and the base's
                // result is passed on unchanged.
                bool created = base.OnCreatePanel(panel, UIFactory);
                RunPointSearchWorkflow();
                return created;
            }
        }

        internal class FxlCodeReport : CheckReportBase
        {
            public FxlCodeReport(IWorkflowArgs args) : base(args)
            {
                // One panel task serves as both the first and the last task of the workflow.
                var task = new FxlCodePanel(Args);
                AddInitialTask(task);
                SetFinalTask(task);
            }
        }

        [Fact]
        public void SimpleShotShowsThePointNameAndCodeAsAReport()
        {
            var host = new TestHost("CheckReport", "Check.SimpleShot = true");
            host.Run("cancel");
            // Simple shot shows the name and code as report lines instead of fields, with no
            // edit-names option.
            Assert.Contains("report\n      Point name: CHK3\n      Point code: CHK\n", Screen(host));
            Assert.DoesNotContain(SCS900Strings.Lbl_EditStakeoutPointNames.ToString(), Screen(host));
        }

        [Fact]
        public void SelectFxlCodeIsBehindTheLicenceAndTheSearchedPointNameFillsTheCode()
        {
            var host = new TestHost("CheckReport");
            host.Run("cancel");
            Assert.DoesNotContain(SCS900Strings.Btn_SelectFXLCode.ToString(), Screen(host));
            Assert.Contains(" 26. Point code: CHK\n", Screen(host));

            var behind = new TestHost("CheckReport");
            // Replacing the workflow keeps the host's args, so the job data carries over.
            behind.Workflow = new FxlCodeReport(behind.Workflow.Args);
            // "MH" answers the search prompt, and the found point name becomes the point code.
            behind.Run("MH", "cancel");
            Assert.Contains("[SearchForPtsFromCheckLocation] host workflow: point name (empty cancels) > MH\n", Screen(behind));
            Assert.Contains(" 26. Point code: MH\n", Screen(behind));
        }
    }
}
