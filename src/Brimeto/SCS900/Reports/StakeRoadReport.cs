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

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Define the staking report workflow with 1 panel (stake marking only).
    /// </summary>
    public class StakeRoadReport : ReportPanelBasedWorkflow
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="args">The argument.</param>
        public StakeRoadReport(IWorkflowArgs args)
            : base(args)
        {
            var dataTask = new StakeMarkingTask(Args);

            this.AddInitialTask(dataTask);
            this.SetFinalTask(dataTask);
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
            GlobalData.bStakeReportDiagram = false;
            return base.OnWorkflowCancel();
        }

        /// <summary>
        /// Called when [workflow accept].
        /// </summary>
        /// <returns></returns>
        protected override bool OnWorkflowAccept()
        {
            this.SetData(WorkflowDataKey.DisplayingReport, false);
            return base.OnWorkflowAccept();
        }

        #endregion
    }
}
