/*
 * Sets up the check report workflow with one check report panel task as its whole task sequence.
 */
namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Check Report Workflow
    /// </summary>
    public class CheckReport : CheckReportBase
    {        
        /// <summary> 
        /// Constructor 
        /// </summary> 
        public CheckReport(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {
            CheckReportPanelTask checkReportTask = new Reports.CheckReportPanelTask(Args);
            // Passing one task to both calls makes it the start and the end of the workflow.
            AddInitialTask(checkReportTask);
            SetFinalTask(checkReportTask);
        }
    }
}
