/*
 * Runs a one-panel report workflow that measures the top of a stake and stores its corrected
 * elevation. The workflow registers a single panel task as both initial and final task. That task
 * shows instructions and an antenna-height field, and during validation takes a measurement from
 * the connected instrument, or from a GPS receiver if no instrument is connected. The measured
 * height is adjusted for a change from the previous pole height, checked against the stored stake
 * base and the configured stake lengths, and written to workflow data under STAKE_MORPHED_TOP.
 * OnAction does nothing, so all the work happens in validation.
 */
using System.Collections.Generic;

using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Converter;
using Brimeto.SCS900.Driver.GPS;
using Brimeto.SCS900.Driver.Instrument;

using Brimeto.SCS900.Data;

namespace Brimeto.SCS900.Reports
{
    public class MeasureTopOfStakeReport : ReportPanelBasedWorkflow
    {
        public override NLSmartString WorkflowName
        {
            get { return SCS900Strings.Workflow_MeasureTopStakeReport; }
        }

        public MeasureTopOfStakeReport(IWorkflowArgs args)
            : base(args)
        {
            // The same task instance is both initial and final, so the workflow consists of this
            // one panel.
            MeasureTopOfStakePanelTask measureTopOfStakeTask = new MeasureTopOfStakePanelTask(Args);
            SetActionButtonText(SCS900Strings.Btn_Measure);
            AddInitialTask(measureTopOfStakeTask);
            SetFinalTask(measureTopOfStakeTask);
        }

        /// <summary>
        /// Adds nothing beyond the base accept handling.
        /// </summary>
        protected override bool OnWorkflowAccept()
        {
            return base.OnWorkflowAccept();
        }
    }
}

/// <summary>
/// Reads PREVIOUS_POLE_HEIGHT and STAKE_MORPHED_BASE from workflow data and unboxes them as double,
/// so both must be set before validation runs or the casts throw.
/// </summary>
class MeasureTopOfStakePanelTask : WorkflowPanelTask
{
    public override NLSmartString TaskName
    {
        get { return SCS900Strings.Task_MeasureTopOfStake; }
    }

    /// <summary>
    /// Created in OnCreatePanel and read in OnValidateData, so the panel must be created before
    /// validation.
    /// </summary>
    private IGCEditableTextControl _txtHeight;

    public MeasureTopOfStakePanelTask(IWorkflowArgs args)
        : base(args)
    {
        SetActionButtonText(SCS900Strings.Btn_Measure);
    }

    protected override bool OnCreatePanel(IGCExpandablePanel panel, IGCUIFactory UIFactory)
    {
        IGCStaticTextControl staticText = UIFactory.CreateStaticTextControl();
        staticText.StaticText = SCS900Strings.Instructions_MeasureTopOfStakeFormat(SCS900Strings.Btn_Measure);
        staticText.IsMultiLine = true;
        staticText.HasBorder = false;

        _txtHeight = UIFactory.CreateEditableTextControl(true);

        // Prefilled with the saved top-of-stake pole height, including its unit.
        _txtHeight.ValueText = StakeoutSettingArgs.TopOfStakePoleHt.ValueWithUnit;
        _txtHeight.ValueWidthType = UIControlWidthType.Medium;
        _txtHeight.LabelText = SCS900Strings.Lbl_AntennaHeight;

        panel.AddControl(staticText);
        panel.AddControl(_txtHeight);

        return true;
    }

    protected override bool OnValidateData(out NLSmartString errorMsg)
    {
        // Only positive dimension values pass; invalid text returns before any measurement is
        // attempted.
        IDataValidation validator = Validators.Instance.GetDoubleValidator(DoubleValidateTypes.Positive | DoubleValidateTypes.DimensionValue);
        if (validator.Validate(_txtHeight.ValueText))
        {
            // The entered height is saved before measuring, so it is kept even if the measurement
            // or the later checks fail.
            SetParamValue(StakeoutSettingArgs.TopOfStakePoleHt, _txtHeight.ValueText);

            NLLocation loc = MeasureTopOfStake(out IDeviceData device);
            if (loc != null && !NLConstants.IsMissingValue(loc.z))
            {
                double measuredZ = loc.z;

                // Compensates for a pole height change: measured z 101.50, previous height 2.00
                // and new height 1.80 gives 101.50 + (2.00 - 1.80) = 101.70. This is skipped when
                // the new height is missing or unchanged.
                double prevPoleHt = (double)GetData(GeneralArgConsts.PREVIOUS_POLE_HEIGHT);
                double poleHt = StakeoutSettingArgs.TopOfStakePoleHt.DoubleValue;
                if (!NLConstants.IsMissingValue(poleHt) && poleHt != prevPoleHt)
                {
                    measuredZ = measuredZ + (prevPoleHt - poleHt);
                }

                // Ensure that the stake height is within appropriate tolerances
                double stakeHeight = measuredZ - (double)GetData(GeneralArgConsts.STAKE_MORPHED_BASE);
                // A zero height (within NLMath's zero-distance tolerance) or a negative height
                // means the top is not above the stored base.
                if (stakeHeight < 0 || Brimeto.Notelib.NLMath.IsZeroDistance(stakeHeight))
                {
                    errorMsg = SCS900Strings.Err_YouMustMeasureAboveGround;
                    return false;
                }

                // The stake must be at least as tall as the bottom and top lengths together:
                // lengths 0.30 and 0.50 require stakeHeight of 0.80 or more.
                double totalStakeLen = StakeoutSettingArgs.BottomOfStake.DoubleValue + StakeoutSettingArgs.TopOfStake.DoubleValue;
                if (stakeHeight < totalStakeLen)
                {
                    errorMsg = SCS900Strings.Err_StakeTooShort;
                    return false;
                }

                // Only a measurement that passed both checks is stored.
                SetData(GeneralArgConsts.STAKE_MORPHED_TOP, measuredZ);
            }
            else
            {
                // Reached when MeasureTopOfStake returns null because a sub-workflow or shot
                // conversion failed, or when the location has a missing z.
                errorMsg = SCS900Strings.Err_FailedToTakeMeasurement;
                return false;
            }
        }
        else
        {
            errorMsg = SCS900Strings.Err_NotAValidValue;
            return false;
        }

        errorMsg = NLSmartString.Empty;
        return true;
    }

    /// <summary>
    /// Returns the top location, or null when a sub-workflow fails or a shot can't be converted,
    /// and passes the raw device data out through device. With neither an instrument nor a receiver
    /// connected, it returns the GetInvalidLoc location unchanged and device stays null.
    /// </summary>
    private NLLocation MeasureTopOfStake(out IDeviceData device)
    {
        NLLocation topLocation = NLLocation.GetInvalidLoc();
        device = null;

        if (InstrumentsInterface.TheInstruments.ConnectedToInstrument)
        {
            // TS
            MEASUREMODE oMeasureMode = (MEASUREMODE)GetData(WorkflowManager.MEASURE_MODE_ARG);

            // Angular modes run a connect step followed by a step-measure workflow. Other
            // instrument modes take one shot through measureInstrument.
            if (oMeasureMode == MEASUREMODE.TCOS_ANGULAR || oMeasureMode == MEASUREMODE.ANGULAR)
            {
                TSShotData shotData;

                // First make sure we are connected to the right instrument
                IWorkflow w;
                w = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.connectTheodoliteInstrument);
                w.Args.SetData(EnumArgConsts.MEASURE_MODE_ARG, false);

                if (ExecuteWorkflow(w) == false)
                    return null;

                // Create the step measure workflow and make sure it executes 
                w = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.stepMeasure);
                if (ExecuteWorkflow(w) == false)
                    return null;

                shotData = (TSShotData)w.Args.GetData(GeneralArgConsts.LAST_LASER_READING);
                // The shot is updated in place by ComputeHdVd before it is converted to a station
                // location.
                InstrumentsInterface.TheInstruments.ComputeHdVd(ref shotData);

                if (InstrumentsInterface.TheInstruments.ShotToStationLocation(shotData, out topLocation))
                {
                    // The device data keeps every shot from the step measure together with the
                    // last reading.
                    List<TsRepShotData> allShotData = (List<TsRepShotData>)w.Args.GetData(GeneralArgConsts.SHOTS_DATA);
                    device = new TsDeviceData(shotData, allShotData);
                }
                else
                    return null;
            }
            else
            {
                // Take a single measurement with the instrument
                IWorkflow w;
                w = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.measureInstrument);
                w.Args.SetData(EnumArgConsts.MEASURE_MODE_ARG, false);
                // Takes a single shot with its result display turned off.
                w.Args.SetData(GeneralArgConsts.SHOW_RESULTS_ARG, false);

                if (ExecuteWorkflow(w) == false)
                    return null;

                TSShotData shotData = (TSShotData)w.Args.GetData(GeneralArgConsts.LAST_LASER_READING);
                if (!InstrumentsInterface.TheInstruments.ShotToStationLocation(shotData, out topLocation))
                    return null;

                device = new TsDeviceData(shotData);
            }
        }
        else if (Brimeto.SCS900.Driver.GPS.GPSInterface.TheReceivers.IsReceiverConnected())
        {
            MEASUREMODE oMeasureMode = (MEASUREMODE)GetData(WorkflowManager.MEASURE_MODE_ARG);

            // In TCOS_ROBOTIC mode, it optionally runs data logging, then runs
            // SetDatabaseReportCMD, and reads the static position only after both succeed. Other
            // modes read the latest position directly, without sub-workflows.
            if (oMeasureMode == MEASUREMODE.TCOS_ROBOTIC)
            {
                IWorkflow w;
                if (ConnectGPSArgs.DataLoggingEnabled.BoolValue)
                {
                    w = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.LogDataBaseFiles);
                    w.Args.SetData(GeneralArgConsts.POINT_NAME, SaveObjectWorkflowArgs.LastPointName.StringValue);
                    w.Args.SetData(GpsArgConsts.LOG_FIRST_RECORD_FIX, true);

                    if (ExecuteWorkflow(w) == false)
                        return null;
                }

                // Start logging position near the point
                w = WorkflowManager.Instance.CreateWorkflow(WORKFLOW_TYPE.SetDatabaseReportCMD);
                w.Args.SetData(GeneralArgConsts.POINT_NAME, ConnectGPSArgs.DataLoggingPointName.StringValue);

                if (ExecuteWorkflow(w) == false)
                    return null;

                // Use the precise position (for a static occupy)
                Brimeto.SCS900.Driver.GPS.GPSInterface.TheReceivers.GetLastStaticMapLocation(ref topLocation);
                Brimeto.SCS900.Driver.GPS.GPSInterface.TheReceivers.GetLastStaticRawPosition(out device);
            }
            else
            {
                Brimeto.SCS900.Driver.GPS.GPSInterface.TheReceivers.GetLastMapLocation(ref topLocation);
                Brimeto.SCS900.Driver.GPS.GPSInterface.TheReceivers.GetLastRawPosition(out device);
            }
        }

        return topLocation;
    }

    /// <summary>
    /// Measurement and storage are already done in OnValidateData, so nothing remains for the
    /// action.
    /// </summary>
    protected override bool OnAction()
    {
        // No action needed, just return true
        return true;
    }
}
