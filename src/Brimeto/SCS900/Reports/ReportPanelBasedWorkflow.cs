/*
 * Gives report workflows a right function key that starts the status and control workflow, but
 * only while an instrument connection is live.
 */
using System;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Reports
{
	public abstract class ReportPanelBasedWorkflow : PanelBasedWorkflow
	{
		public ReportPanelBasedWorkflow(IWorkflowArgs args) : base(args)
		{
		}

		protected override void OnRightfunctionKey(object sender, EventArgs args)
		{
			// All three checks must pass; otherwise the key press does nothing.
			if (InstrumentsInterface.TheInstruments.ConnectedToInstrument && InstrumentsInterface.TheInstruments.IsBrimetoSSeriesInstrument() && !InstrumentsInterface.TheInstruments.IsConnectionLost())
			{
				IWorkflow workflow = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.WF_STATUS_AND_CONTROL);
				ExecuteWorkflow(workflow);
			}
		}
	}
}
