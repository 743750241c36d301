/*
 * Serves as the shared base for stake report workflows: it takes its title from workflow data and
 * falls back to the stake report name. It clears CT_HAS_BEEN_SET on both accept and cancel. On
 * cancel it records whether the diagram tab was active, and at cleanup it disposes a report put
 * into the data after start-up.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;

namespace Brimeto.SCS900.Reports
{
	public class StakeReportBase : ReportPanelBasedWorkflow
	{
		private Report mStakeReport;

		public override NLSmartString WorkflowName
		{
			get
			{
				object obj = GetData(WorkflowArgObjNames.WORKFLOW_NAME);
				if (obj != null)
				{
					return (NLSmartString)obj;
				}
				return SCS900Strings.Workflow_StakeReport;
			}
		}

		public StakeReportBase(IWorkflowArgs args)
			: base(args)
		{
		}

		protected override bool OnWorkflowCancel()
		{
			SetData(WorkflowArgObjNames.CT_HAS_BEEN_SET, false);
			if (GetActiveTask() != null)
			{
				if (GetActiveTask() is DiagramTask)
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

		protected override bool OnInit()
		{
			// Keeps the report present at init so OnCleanUp can tell it apart from one stored
			// later.
			mStakeReport = (GetData(WorkflowArgObjNames.STAKE_REPORT_DATA) as Report);
			return base.OnInit();
		}

		protected override void OnCleanUp()
		{
			Report report = GetData(WorkflowArgObjNames.STAKE_REPORT_DATA) as Report;
			// The report held since init is left undisposed; only a different one stored since
			// then is disposed.
			if (report != null && report != mStakeReport)
			{
				report.Dispose();
			}
			base.OnCleanUp();
		}

		protected override bool OnWorkflowAccept()
		{
			SetData(WorkflowArgObjNames.CT_HAS_BEEN_SET, false);
			return base.OnWorkflowAccept();
		}
	}
}
