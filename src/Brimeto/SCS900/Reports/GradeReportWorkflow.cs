using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Display the report of the grade check workflow only.
    /// </summary>
    public class GradeReportWorkflow : ReportPanelBasedWorkflow
    {

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="args">The argument.</param>
        public GradeReportWorkflow(IWorkflowArgs args)
            : base(args)
        {
            var dataTask = new GradeReportTask(Args);

            this.AddInitialTask(dataTask);
            this.SetFinalTask(dataTask);
        }

        #endregion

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
                return SCS900Strings.Task_GradeReport;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is transparent window.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is transparent window; otherwise, <c>false</c>.
        /// </value>
        public override bool IsTransparentWindow
        {
            get
            {
                return true;
            }
        }
    }
}
