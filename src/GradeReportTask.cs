/*
 * Shows the grade check results as a read-only table and writes the same table to the task log.
 * The constructor registers ComputeReportCommand as the pre-command, with OnPreCommandSetupUI as
 * its callback. OnCreatePanel only stores the panel. The callback then reads Results to fill both
 * the on-screen report control and the dispReport copy. OnAction logs the groups in dispReport,
 * and OnDestroyPanel disposes it. The callback dereferences Results and mPanel, and OnAction
 * dereferences dispReport, so that order must hold.
 */
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.Data.Beanies;
using Brimeto.SCS900.IO;
using Brimeto.SCS900.Geometry;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Resources;
using Brimeto.Notelib;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Testing.Core;
using Brimeto.SCS900.Framework.Data.Beanies.Shapes;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.IO.ShapeBeanies;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Driver.Job;

/// <summary>
/// Provide data display for the grade check report.
/// </summary>
class GradeReportTask : WorkflowPanelTask
{
    #region Private Fields

    /// <summary>
    /// The report results.
    /// </summary>
    private ReportResults mResults;

    /// <summary>
    /// The report control.
    /// </summary>
    private IGCReportControl mReportControl;

    /// <summary>
    /// The panel.
    /// </summary>
    private IGCExpandablePanel mPanel;


    /// <summary>
    /// Holds the same group items that were added to the report control, so OnAction can log them.
    /// It is null before setup runs and after OnDestroyPanel.
    /// </summary>
    private Report dispReport;
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the report results.
    /// </summary>
    internal ReportResults Results
    {
        get
        {
            return mResults;
        }
        set
        {
            mResults = value;
        }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="args">The argument.</param>
    public GradeReportTask(IWorkflowArgs args)
        : base(args)
    {
        // The report UI is built in this callback, not in OnCreatePanel, because it needs Results.
        this.SetPreCommand(new ComputeReportCommand(this), OnPreCommandSetupUI);
    }

    #endregion

    #region WorkflowPanelTask Implementation

    /// <summary>
    /// Gets the name of the task.
    /// </summary>
    /// <value>
    /// The name of the task.
    /// </value>
    public override NLSmartString TaskName
    {
        get
        {

            return NLSmartString.Empty;
        }
    }

    /// <summary>
    /// Called when [create panel].
    /// </summary>
    /// <param name="panel">The panel.</param>
    /// <param name="UIFactory">The UI factory.</param>
    /// <returns></returns>
    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        mPanel = panel;
        return true;
    }

    /// <summary>
    /// On the pre-command setup panel.
    /// </summary>
    void OnPreCommandSetupUI()
    {
        mReportControl = this.GetUIFactory().CreateReportControl();
        mPanel.AddControl(mReportControl);

        // The integer formatter is used only for the total point count. The distance formatter is
        // used for deviations, mean, standard deviation and offset.
        var IntFormatter = Formatters.Instance.GetIntFormatter(IntFormatTypes.FIXED_INVERT);
        var DistanceFormatter = Formatters.Instance.GetDoubleFormatter(DoubleFormatTypes.Fixed_Length);

        dispReport = new Report();
        
        // Show the results as a table
        ReportGroupItem group;
        group = new ReportGroupItem();

        group.AddItem(SCS900Strings.Lbl_TotalPointsChecked, IntFormatter.ToString(Results.PointCount));
        // Each tolerance row puts the count and the percentage into one string through
        // Lbl_TolerancePointsFormat. The above and below rows use the same pattern.
        group.AddItem(SCS900Strings.LblInTolerance, SCS900Strings.Lbl_TolerancePointsFormat(NLSmartString.From(Results.WithinToleranceCount), NLSmartString.From(Results.WithinTolerancePercent)));

        dispReport.AddGroupItem(group);
        mReportControl.AddReportItem(group);

        group = new ReportGroupItem();
        group.AddItem(SCS900Strings.Lbl_AboveTolerance, SCS900Strings.Lbl_TolerancePointsFormat(NLSmartString.From(Results.HighToleranceCount), NLSmartString.From(Results.HighTolerancePercent)));
        group.AddItem(SCS900Strings.LblMaxHighError, DistanceFormatter.ToString(Results.MaxHighDeviation));

        dispReport.AddGroupItem(group);
        mReportControl.AddReportItem(group);

        group = new ReportGroupItem();
        group.AddItem(SCS900Strings.LblBelowTolerance, SCS900Strings.Lbl_TolerancePointsFormat(NLSmartString.From(Results.LowToleranceCount), NLSmartString.From(Results.LowTolerancePercent)));
        group.AddItem(SCS900Strings.LblMaxLowError, DistanceFormatter.ToString(Results.MaxLowDeviation));

        dispReport.AddGroupItem(group);
        mReportControl.AddReportItem(group);


        group = new ReportGroupItem();
        // When a second design surface is loaded, the row shows mean thickness; otherwise it shows
        // mean absolute deviation.
        if (SCS900ShapeObjectDB.Instance.GetSecondDesignSurface().IsLoaded())
        {
            group.AddItem(SCS900Strings.lbl_AverageThickness, DistanceFormatter.ToString(Results.MeanThickness));
        }
        else
        {
            group.AddItem(SCS900Strings.LblAverageDeviation, DistanceFormatter.ToString(Results.MeanAbsoluteDeviation));
        }

        group.AddItem(SCS900Strings.LblStandardDeviation, DistanceFormatter.ToString(Results.StandardDeviation));


        // When the offset is nonzero, the fourth group is added here and group is replaced by a
        // fifth group holding the offset and its type. The calls after this branch then add
        // whichever group is current, so each group is added once. For example, an offset of zero
        // gives four groups, while an offset of 0.1 gives five.
        if (!NLMath.IsZeroDistance(Results.SecondSurfaceOffset))
        {
            dispReport.AddGroupItem(group);
            mReportControl.AddReportItem(group);

            group = new ReportGroupItem();
            group.AddItem(SCS900Strings.Lbl_SurfaceOffset, DistanceFormatter.ToString(Results.SecondSurfaceOffset));
            // Type 0 is shown as vertical and any other value as perpendicular.
            group.AddItem(SCS900Strings.Lbl_SurfaceOffsetType, Results.SecondSurfaceOffsetType == 0 ? SCS900Strings.Value_Vertical : SCS900Strings.Value_Perpendicular);
        }
        dispReport.AddGroupItem(group);


        mReportControl.AddReportItem(group);

        this.ShowCancelButton(false);
        this.ShowOkButton(true);
        this.RefreshPanelDisplay();
    }

    #endregion

    #region Override
    protected override bool OnAction()
    {
        // Opens a log section titled with the grade report name. Each group of dispReport is then
        // copied into it in display order and saved.
        IGCTaskSection logger = GCDocumentManager.Instance.TaskLogger.StartSection(SCS900Strings.Task_GradeReport, LoggerFlags.ObtainResources);
        
        foreach (ReportGroupItem groupItem in dispReport.GetReportGroupItems())
        {
            logger.AddReportGroupItem(groupItem);
        }
        logger.Save();
        return true;
    }
    #endregion

    #region Protected Methods

    /// <summary>
    /// Called when [destroy panel].
    /// </summary>
    protected override void OnDestroyPanel()
    {
        // Skips disposal when setup never ran or the panel was already destroyed.
        if (dispReport != null)
        {
            dispReport.Dispose();
            dispReport = null;
        }
        base.OnDestroyPanel();
    }

    #endregion
}
