/*
 * Shows one help picture for a check-report offset. The picture is chosen from the data model's
 * offset-control label (fitting or headwall) and from the offset type (inward, station or
 * vertical), both read from workflow data. For any other label or type, the bitmap control is
 * still added to the panel but has no picture set. The task has an empty name, adds nothing to
 * base validation, and its action does nothing.
 */
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Reports;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

class CheckReportOffsetHelpPanelTask : WorkflowPanelTask
{
	CheckReportOffsetHelpType m_offsetHelpType;
    ICheckReportDataModel m_dataModel;
    protected IGCBitmapControl HelpBitmapControl;

	public override NLSmartString TaskName
	{
		get { return NLSmartString.Empty; }
	}
    /// <summary>
    /// The keyboard is hidden in WVGA UI mode and shown otherwise.
    /// </summary>
    protected override bool ShouldShowKeyboard
    {
        get { 
            if(GetUIFactory().Application.IsWVGAUIMode)
                return false;
            else
                return true;
        }
    }

    public CheckReportOffsetHelpPanelTask(IWorkflowArgs args)
        : base(args)
	{
	}

	protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
	{
        HelpBitmapControl = UIFactory.CreateBitmapControl();
        HelpBitmapControl.Alignment = System.Drawing.StringAlignment.Center;

        // Both arguments must be in workflow data before the panel is created. A missing data
        // model fails at the label comparison below, and a missing help type fails when it is
        // unboxed.
        m_dataModel = (ICheckReportDataModel)GetData(ReportWorkflowConsts.CHECK_REPORT_DATA_MODEL_ARG);
        m_offsetHelpType = (CheckReportOffsetHelpType)GetData(ReportWorkflowConsts.CHECK_REPORT_OFFSET_HELP_TYPE_ARG);

        // The label text is compared against the resource strings to choose the fitting set or the
        // headwall set of pictures.
        if (m_dataModel.LabelForOffsetControls == SCS900Strings.Lbl_CheckOffsetMeasurement_Fitting)
        {
            switch (m_offsetHelpType)
            {
                case CheckReportOffsetHelpType.InwardOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Fitting_Inward_Offset, true);
                    break;
                case CheckReportOffsetHelpType.StationOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Fitting_Station_Offset, true);
                    break;
                case CheckReportOffsetHelpType.VerticalOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Fitting_Vertical_Offset, true);
                    break;
            }
        }
        else if (m_dataModel.LabelForOffsetControls == SCS900Strings.Lbl_CheckOffsetMeasurement_Headwall)
        {
            switch (m_offsetHelpType)
            {
                case CheckReportOffsetHelpType.InwardOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Headwall_Inward_Offset, true);
                    break;
                case CheckReportOffsetHelpType.StationOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Headwall_Station_Offset, true);
                    break;
                case CheckReportOffsetHelpType.VerticalOffset:
                    HelpBitmapControl.SetBitmap(SCS900Bitmaps.Headwall_Vertical_Offset, true);
                    break;
            }
        }

        panel.AddControl(HelpBitmapControl);

        return true;
	}

	/// <summary>
	/// Adds no checks of its own and returns the base result.
	/// </summary>
	protected override bool OnValidateData(out NLSmartString errorMsg)
	{
        return base.OnValidateData(out errorMsg);
	}

	protected override bool OnAction()
	{
		return true;
	}
}
