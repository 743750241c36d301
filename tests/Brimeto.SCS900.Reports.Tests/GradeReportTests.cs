/*
 * Runs the grade report against a flat design pad at 100.000 clipped by extents, then checks each
 * figure on the screen and, indented by two spaces, in tasklog.txt. Only job points inside the
 * extents count. A second surface adds thickness and surface offset rows.
 */
using System.IO;
using Xunit;

namespace Brimeto.SCS900.Reports.Tests
{
    public class GradeReportTests
    {
        // P1..P4 against the flat pad at 100.000: +0.040, -0.100, +0.100, 0.000; P5 and the others lie outside the extents
        const string Extents = "DesignSurface.Extents = 0,0,45,45";

        [Fact]
        public void ShowsFiguresOfTheJobPointsAgainstTheDesignAndLogsThemOnOk()
        {
            var host = new TestHost("GradeReportWorkflow", Extents);

            // +0.040 and 0.000 fall in tolerance, +0.100 is above and -0.100 below. So 2 of 4
            // points give 50 and each 1 of 4 gives 25.
            Assert.True(host.Run("ok"));

            // Average deviation is the mean size: (0.04 + 0.1 + 0.1 + 0) / 4 = 0.060. Standard
            // deviation spreads the signed values about their mean 0.010: sqrt(0.0212 / 4) =
            // 0.073.
            string[] figures =
            {
                "Total points checked: 4", "In tolerance: Tolerance points: 2 / 50", "Above tolerance: Tolerance points: 1 / 25",
                "Max high error: 0.100", "Below tolerance: Tolerance points: 1 / 25", "Max low error: 0.100",
                "Average deviation: 0.060", "Standard deviation: 0.073"
            };
            string log = File.ReadAllText(Path.Combine(host.Folder, "tasklog.txt"));
            foreach (string figure in figures)
            {
                Assert.Contains(figure, host.Screen);
                Assert.Contains("  " + figure, log);
            }
            // Without a second surface, no surface offset rows are shown.
            Assert.DoesNotContain("Surface offset", host.Screen);
            Assert.Contains("] Grade report", log);
        }

        [Fact]
        public void SecondSurfaceGivesThicknessAndTheSurfaceOffsetRows()
        {
            // The measured heights average 100.010, and 100.010 - 99.900 gives the average
            // thickness 0.110.
            var host = new TestHost("GradeReportWorkflow", Extents, "SecondSurface.Plane = 99.900,0,0", "SecondSurface.Extents = 0,0,45,45",
                "Measurement.SecondSurfaceOffset = 0.100", "Measurement.SecondSurfaceOffsetType = 0");

            Assert.True(host.Run("ok"));

            Assert.Contains("Total points checked: 4", host.Screen);
            Assert.Contains("Average thickness: 0.110", host.Screen);
            Assert.Contains("Surface offset: 0.100", host.Screen);
            Assert.Contains("Surface offset type: Vertical", host.Screen);
        }

        [Fact]
        public void AFolderWithOnlyTheGradeSettingsLoads()
        {
            var host = new TestHost("GradeReportWorkflow");
            // The folder holds only grade settings, and loading the workflow from it must still
            // give the same figures.
            File.WriteAllLines(Path.Combine(host.Folder, "settings.txt"), new[] { "DesignSurface.Plane = 100,0,0", Extents, "Tolerance.Cut = 0.05", "Tolerance.Fill = 0.05" });
            host.Workflow = Program.Create("GradeReportWorkflow", Program.Load(host.Folder));

            Assert.True(host.Run("ok"));

            Assert.Contains("Total points checked: 4", host.Screen);
            Assert.Contains("Max high error: 0.100", File.ReadAllText(Path.Combine(host.Folder, "tasklog.txt")));
        }

        [Fact]
        public void NoPointOnTheDesignGivesZeroCounts()
        {
            // Extents away from every point leave nothing checked, so the screen shows 0 / 0 and a
            // standard deviation of 0.000 instead of an error.
            var host = new TestHost("GradeReportWorkflow", "DesignSurface.Extents = 200,200,300,300");

            Assert.True(host.Run("ok"));

            Assert.Contains("Total points checked: 0", host.Screen);
            Assert.Contains("In tolerance: Tolerance points: 0 / 0", host.Screen);
            Assert.Contains("Standard deviation: 0.000", host.Screen);
        }
    }
}
