using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Resources;

internal class DiagramTask : WorkflowPanelTask
{
    public DiagramTask(IWorkflowArgs args)
        : base(args)
    {
    }

    /// <summary>
    /// Generates the bitmap of the diagram and displays it...
    /// </summary>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        Report report = GetData(XorStringDecoder.Decode("Report", 58063)) as Report;

        this.DiagramControl = UIFactory.CreateBitmapControl();

        if (this.DiagramBitmap == null)
        {
            this.DiagramBitmap = UIFactory.ScaleBitmap(report.GenerateDiagram(false));
        }

        this.DiagramControl.SetBitmap(this.DiagramBitmap, false, XorStringDecoder.Decode("The Net Cert Diagram", 62217));

        panel.AddControl(this.DiagramControl);

        GlobalData.bStakeReportDiagram = true;
        return true;
    }

    /// <summary>
    /// return accepting flow
    /// </summary>
    protected override bool OnAction()
    {
        return true;
    }

    /// <summary>
    /// do we need to show a keyboard on this screen??
    /// </summary>
    protected override bool ShouldShowKeyboard
    {
        get 
        {
            return !base.GetUIFactory().Application.IsWVGAUIMode;
        }
    }

    /// <summary>
    /// Diagram control
    /// </summary>
    protected IGCBitmapControl DiagramControl = null;

    /// <summary>
    /// Diagram Bitmap
    /// </summary>
    private NLSmartBitmap DiagramBitmap = null;

    public override NLSmartString TaskName
    {
        get
        {
            return SCS900Strings.Lbl_Diagram;
        }
    }
}
