using System.Collections.Generic;

namespace Brimeto.SCS900.Reports
{
    /// <summary>
    /// Base class for Report Workflows
    /// </summary>
    public class CheckReportBase : ReportPanelBasedWorkflow
    {
        private Brimeto.SCS900.Framework.Data.Report _report;
        private List<Brimeto.SCS900.Framework.Data.ICheckReportCriterion> _criterionLastSaved;

        /// <summary> 
        /// Constructor 
        /// </summary> 
        public CheckReportBase(Brimeto.SCS900.Framework.Workflow.IWorkflowArgs args)
            : base(args)
        {
        }

        public override Brimeto.Notelib.NLSmartString WorkflowName
        {
            get
            {
                object workflowName = GetData(ReportDataNames.WorkflowName);

                if (workflowName != null)
                {
                    return (Brimeto.Notelib.NLSmartString)workflowName;
                }

                if (Brimeto.SCS900.Framework.Data.GlobalData.bIsReinspection)
                {
                    return Resources.SCS900Strings.Title_RecheckReport;
                }
                else
                {
                    return Resources.SCS900Strings.Title_CheckReport;
                }
            }
        }
        /// <summary> 
        /// Mark that the check is finished 
        /// Restore Criterion not evaluted during Check 
        /// </summary> 
        protected override bool OnWorkflowCancel()
        {
            SetData(SCS900DataNames.DoRestorePreviousState, false);
            SetData(ReportDataNames.CheckCriterionResult, _criterionLastSaved);

            return base.OnWorkflowCancel();
        }

        /// <summary> 
        /// cache the report component 
        /// cache all Check Criterion 
        /// </summary> 
        protected override bool OnInit()
        {
            _report = GetData(SCS900DataNames.ReportObject) as Brimeto.SCS900.Framework.Data.Report;
            _criterionLastSaved = (List<Brimeto.SCS900.Framework.Data.ICheckReportCriterion>)GetData(ReportDataNames.CheckCriterionResult);

            return base.OnInit();
        }

        /// <summary> 
        /// clean up cached report component 
        /// </summary> 
        protected override void OnCleanUp()
        {
            Brimeto.SCS900.Framework.Data.Report report = GetData(SCS900DataNames.ReportObject) as Brimeto.SCS900.Framework.Data.Report;

            if (report != null && report != _report)
            {
                report.Dispose();
            }

            base.OnCleanUp();
        }

        /// <summary> 
        /// Mark that we are now going to perform a new check 
        /// </summary> 
        protected override bool OnWorkflowAccept()
        {
            SetData(SCS900DataNames.DoRestorePreviousState, false);
            return base.OnWorkflowAccept();
        }
    }
}
