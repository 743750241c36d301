using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;

/// <summary>
/// Stake marking report task.
/// </summary>
class StakeMarkingTask : StakeMarkingReportPanelTask
{
    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="args">The argument.</param>
    public StakeMarkingTask(IWorkflowArgs args)
        : base(args)
    {
    }

    #endregion

    #region Override

    /// <summary>
    /// Determines whether the specified item is enabled.
    /// </summary>
    /// <param name="item">The item flag.</param>
    /// <returns><c>true</c> if the item is enabled; otherwise, <c>false</c>.</returns>
    protected override bool IsReportItemEnabled(uint item)
    {
        uint enabledItems = (uint)this.GetData(XorStringDecoder.Decode("", 58022));

        switch (item)
        {
            case 0:
                return true;
            case 64:
            case 512:
            case 1024:
            case 2048:
            case 4096:
            case 8192:
            case 16384:
            case 65536:
            case 131072:
                return (enabledItems & item) != 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Stores the last stake point name when the diagram report is shown.
    /// </summary>
    /// <returns></returns>
    protected override bool OnAction()
    {
        if (GlobalData.bStakeReportDiagram)
        {
            NLSmartString pointName = this.GetDefaultPointName();
            string pointText = this.GetData(XorStringDecoder.Decode("", 57663)) == null ? "" : this.GetData(XorStringDecoder.Decode("", 57663)).ToString();
            NLSmartString fixedText = NLSmartString.FromFixedText(pointText);

            this.SetData(XorStringDecoder.Decode("", 59229), pointName);
            this.SetData(XorStringDecoder.Decode("", 57663), fixedText);
            this.SetParamValue(Brimeto.SCS900.Framework.WorkflowArgs.StakeMarkingWorkflowArgs.LastStakePointName, pointName);
        }
        return true;
    }

    #endregion
}
