/*
 * Shows a stake report as a single panel that is both the first and the final task.
 */
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Reports
{
	public class StakeReport : StakeReportBase
	{
		public StakeReport(IWorkflowArgs args) : base(args)
		{
			StakeMarkingReportPanelTask task = new StakeMarkingReportPanelTask(base.Args);
			base.AddInitialTask(task);
			base.SetFinalTask(task);
		}
	}
}
