using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Workflow data names of the report workflows
    /// </summary>
    public static class ReportDataNames
    {
        public const string CheckReportOffsetHelpType = WorkflowArgsConstants.SelectedOrientationOptions;
        public const string CheckCriterionResult = WorkflowArgsConstants.DesignCriterionList;
        public const string WorkflowName = WorkflowArgObjNames.WORKFLOW_NAME;
    }

    /// <summary>
    /// Workflow data names of the check report's offset help
    /// </summary>
    public static class ReportWorkflowConsts
    {
        public const string CHECK_REPORT_DATA_MODEL_ARG = WorkflowArgsConstants.CheckReportDataModel;
        public const string CHECK_REPORT_OFFSET_HELP_TYPE_ARG = WorkflowArgsConstants.SelectedOrientationOptions;
    }
}
