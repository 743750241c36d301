// The start: does the host application's part for one report workflow on the console screen.
using System;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Reports;
using Brimeto.SCS900.UI;

/// <summary>
/// Main accepts a workflow name and a job folder, and Load fills one WorkflowArgs from the job's
/// settings. Create clears SetKeys and builds the named workflow on those args, and Main runs it.
/// After each run, Main prints only the keys set during that run, then asks whether to reopen the
/// same workflow on the same args. Values from earlier runs therefore carry over to the next one.
/// </summary>
public static class Program
{
    /// <summary>
    /// Main prints these names in the usage text; they match Create's switch cases one for one,
    /// spelled exactly as the cases are.
    /// </summary>
    public static readonly string[] Workflows = { "CheckReport", "CheckFullReport", "GradeReportWorkflow", "MeasureTopOfStakeReport",
        "ShowOffsetHelpBitmapWorkfow", "StakeReport", "StakeFullReport", "StakeRoadReport", "StakeRoadFullReport" };

    /// <summary>Loads the job folder, fills the data the host hands a report in and registers the project's workflows.</summary>
    public static WorkflowArgs Load(string jobFolder)
    {
        WorkflowArgs args = HostJob.Load(jobFolder);
        // The default is "0"; uint.Parse throws on a negative or non-numeric setting, which ends
        // Load before any workflow is created.
        args.SetData(XorStringDecoder.Decode("", 58022), uint.Parse(HostSettings.Get("Stake.RoadItems", "0")));
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is not a
        // CheckReportOffsetHelpType member; the stored value is the boxed enum.
        args.SetData(WorkflowArgsConstants.SelectedOrientationOptions, Enum.Parse(typeof(CheckReportOffsetHelpType), HostSettings.Get("Check.OffsetHelpType", "StationOffset")));
        // Registers a factory that builds a ShowOffsetHelpBitmapWorkfow from whatever args it is
        // handed, for the InsertNewCheckOffsetOrientation workflow type.
        WorkflowManager.Instance.Register(WORKFLOW_TYPE.InsertNewCheckOffsetOrientation, a => new ShowOffsetHelpBitmapWorkfow(a));
        return args;
    }

    /// <summary>Creates the named report workflow on the workflow data, as the host opens a report.</summary>
    public static IWorkflow Create(string name, WorkflowArgs args)
    {
        // Clearing first means the keys Main lists after a run are only those set during that run,
        // even though reopening reuses the same args.
        args.SetKeys.Clear();
        switch (name)
        {
            case "CheckReport": return new CheckReport(args);
            case "CheckFullReport": return new CheckFullReport(args);
            case "GradeReportWorkflow": return new GradeReportWorkflow(args);
            case "MeasureTopOfStakeReport": return new MeasureTopOfStakeReport(args);
            case "ShowOffsetHelpBitmapWorkfow": return new ShowOffsetHelpBitmapWorkfow(args);
            case "StakeReport": return new StakeReport(args);
            case "StakeFullReport": return new StakeFullReport(args);
            case "StakeRoadReport": return new StakeRoadReport(args);
            case "StakeRoadFullReport": return new StakeRoadFullReport(args);
            // An unknown or differently cased name gives null, which Main reports with the usage
            // text and exit code 1.
            default: return null;
        }
    }

    public static int Main(string[] argv)
    {
        // With any argument count other than two, Load is skipped and the usage path is taken.
        IWorkflow workflow = argv.Length == 2 ? Create(argv[0], Load(argv[1])) : null;
        if (workflow == null)
        {
            Console.WriteLine("usage: ReportsHost.exe <workflow> <job folder>; workflows: " + string.Join(", ", Workflows));
            return 1;
        }
        // The cast throws InvalidCastException unless Args is the WorkflowArgs that Create passed
        // in.
        var args = (WorkflowArgs)workflow.Args;
        while (true)
        {
            bool accepted = workflow.Run();
            HostScreen.Show(accepted ? "accepted" : "cancelled");
            foreach (string key in args.SetKeys)
                HostScreen.Show(key + " = " + HostJob.Show(args.Values[key]));
            if (!HostScreen.AskYes("[host] open " + argv[0] + " again"))
                return 0;
            workflow = Create(argv[0], args);
        }
    }
}
