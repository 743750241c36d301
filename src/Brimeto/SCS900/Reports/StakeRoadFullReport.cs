/*
 * Builds a stake report workflow that shows a stake marking task and a diagram task as two tabs.
 * The tab that opens first is chosen from GlobalData.bStakeReportDiagram. On cancel, that flag is
 * written back from whichever task is active, so the next report opens on the tab that was last
 * shown. Both cancel and accept clear the DisplayingReport workflow data before handing over to
 * the base handler.
 */
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Geometry;
using Brimeto.SCS900.Framework.Data.Beanies;
using Brimeto.SCS900.Framework.Session;

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Define the stake machine report workflow with 2 panels.
    /// </summary>
    public class StakeRoadFullReport : ReportPanelBasedWorkflow
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="args">The argument.</param>
        public StakeRoadFullReport(IWorkflowArgs args)
            : base(args)
        {
            var markingTask = new StakeMarkingTask(Args);
            var diagramTask = new DiagramTask(Args);
            var taskArray = new WorkflowPanelTask[] { markingTask, diagramTask };
            
            // The lambda returns the diagram tab when bStakeReportDiagram is set and the marking
            // tab otherwise. The cast gives both branches of the conditional the common
            // WorkflowPanelTask type.
            base.EnableTabView(taskArray, () => 
            { 
                return GlobalData.bStakeReportDiagram ? (WorkflowPanelTask)diagramTask : markingTask; 
            }, true);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the name of the workflow.
        /// </summary>
        /// <value>
        /// The name of the workflow.
        /// </value>
        public override NLSmartString WorkflowName
        {
            get
            {
                return SCS900Strings.Workflow_StakeReport;
            }
        }

        /// <summary>
        /// Called when [workflow cancel].
        /// </summary>
        /// <returns></returns>
        protected override bool OnWorkflowCancel()
        {
            this.SetData(WorkflowDataKey.DisplayingReport, false);
            // The flag is updated only when a task is active; with no active task it keeps its
            // earlier value.
            WorkflowPanelTask task = this.GetActiveTask();
            if (task != null)
            {
                if (this.GetActiveTask() is DiagramTask)
                {
                    GlobalData.bStakeReportDiagram = true;
                }
                else
                {
                    GlobalData.bStakeReportDiagram = false;
                }
            }

            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Called when [workflow accept].
        /// </summary>
        /// <returns></returns>
        protected override bool OnWorkflowAccept()
        {
            // Accept does not touch bStakeReportDiagram; only cancel records which tab was open.
            this.SetData(WorkflowDataKey.DisplayingReport, false);
            return base.OnWorkflowAccept();
        }

        #endregion
    }
}
