/*
 * Shows a stake report as two tabs, a report panel and a diagram, and opens on the diagram when
 * the last cancel left that tab active.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Reports
{
	public class StakeFullReport : StakeReportBase
	{
		public StakeFullReport(IWorkflowArgs args) : base(args)
		{
			StakeMarkingReportPanelTask reportTab = new StakeMarkingReportPanelTask(base.Args);
			DiagramTask diagramTab = new DiagramTask(base.Args);
			EnableTabView(new WorkflowPanelTask[2] { reportTab, diagramTab }, delegate
			{
				if (GlobalData.bStakeReportDiagram)
				{
					return diagramTab;
				}
				return reportTab;
			}, true);
		}
	}
}
