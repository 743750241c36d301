/*
 * Builds a check report workflow made of a single check report panel task.
 */
namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Check Full Report Workflow
    /// </summary>
    public class CheckFullReport : CheckReportBase
    {
        /// <summary> 
        /// Constructor 
        /// </summary> 
        public CheckFullReport(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {
            CheckReportPanelTask checkReportTask = new Reports.CheckReportPanelTask(Args);
            // The same instance is both initial and final task, so the workflow begins and ends on
            // that panel.
            AddInitialTask(checkReportTask);
            SetFinalTask(checkReportTask);
        }
    }
}
