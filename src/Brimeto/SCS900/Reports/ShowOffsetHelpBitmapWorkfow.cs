/*
 * Shows offset help in a one-panel workflow whose title comes from the offset help type in the
 * workflow arguments. The constructor picks the title, registers one help panel task as both first
 * and last task, hides the OK button and relabels Cancel as Close.
 */
namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Workflow for Showing Offset help bitmap
    /// </summary>
    public class ShowOffsetHelpBitmapWorkfow : ReportPanelBasedWorkflow
    {
       
        public override Brimeto.Notelib.NLSmartString WorkflowName { get { return _workflowName; } }
        /// <summary>
        /// Default title, kept when the help type matches none of the three switch cases.
        /// </summary>
        private Notelib.NLSmartString _workflowName = Resources.SCS900Strings.Lbl_AntennaName;

        /// <summary> 
        /// constructor 
        /// </summary> 
        public ShowOffsetHelpBitmapWorkfow(Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {
            // Unboxing to the enum throws if the arguments hold no value of that type under this
            // key.
            Framework.Data.CheckReportOffsetHelpType offsetHelpType = (Framework.Data.CheckReportOffsetHelpType)args.GetData(ReportDataNames.CheckReportOffsetHelpType);

            switch (offsetHelpType)
            {
                case Framework.Data.CheckReportOffsetHelpType.InwardOffset:
                    _workflowName = Resources.SCS900Strings.Title_InwardOffset;
                    break;
                case Framework.Data.CheckReportOffsetHelpType.StationOffset:
                    _workflowName = Resources.SCS900Strings.Title_StationOffset;
                    break;
                case Framework.Data.CheckReportOffsetHelpType.VerticalOffset:
                    _workflowName = Resources.SCS900Strings.Title_VerticalOffset;
                    break;
            }

            CheckReportOffsetHelpPanelTask bitmapTask = new CheckReportOffsetHelpPanelTask(args);
            AddInitialTask(bitmapTask);
            SetFinalTask(bitmapTask);
            ShowOkButton(false);
            SetCancelButtonText(Resources.SCS900Strings.Btn_Close);
        }

        /// <summary>
        /// Accept always succeeds
        /// </summary> 
        protected override bool OnWorkflowAccept()
        {
            // Returns true without calling the base implementation, so the base accept handling is
            // skipped.
            return true;
        }
    }
}
