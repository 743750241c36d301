// Stand-in for the host application's settings and workflow data keys; not part of the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Workflow;

namespace Brimeto.SCS900.Framework.WorkflowArgs
{
    /// <summary>Settings in memory; defaults from the job's settings.txt (key = value lines).</summary>
    public static class HostSettings
    {
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public static void Load(string path)
        {
            Values.Clear();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith("#"))
                    Values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public static string Get(string key, string fallback = "") => Values.TryGetValue(key, out string v) ? v : fallback;
        public static bool GetBool(string key) => string.Equals(Get(key), "true", StringComparison.OrdinalIgnoreCase);
        public static double GetDouble(string key) => ParseLength(Get(key));

        /// <summary>Reads a length, with or without its unit text; missing value when it isn't one.</summary>
        public static double ParseLength(string text)
        {
            text = (text ?? "").Trim();
            if (text.EndsWith(DoubleParam.Unit))
                text = text.Substring(0, text.Length - DoubleParam.Unit.Length).Trim();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : NLConstants.MissingValue;
        }

        /// <summary>Reads "x,y,z" as a location; null when the key is not set.</summary>
        public static NLLocation GetLocation(string key)
        {
            string[] p = Get(key).Split(',');
            return p.Length < 3 ? null : new NLLocation(ParseLength(p[0]), ParseLength(p[1]), ParseLength(p[2]));
        }
    }

    public class Param
    {
        public readonly string Name;
        readonly string m_default;
        public Param(string name, string fallback = "") { Name = name; m_default = fallback; }
        public string StringValue => HostSettings.Get(Name, m_default);
        public NLSmartString Value
        {
            get { return NLSmartString.FromFixedText(StringValue); }
            set { HostSettings.Values[Name] = value?.ToString() ?? ""; }
        }
    }

    public class IntParam : Param
    {
        public IntParam(string name, string fallback = "0") : base(name, fallback) { }
        public int IntValue { get => int.Parse(StringValue, CultureInfo.InvariantCulture); set => HostSettings.Values[Name] = value.ToString(CultureInfo.InvariantCulture); }
    }

    public class DoubleParam : Param
    {
        public const string Unit = "m";
        public DoubleParam(string name, string fallback = "0") : base(name, fallback) { }
        public double DoubleValue => HostSettings.ParseLength(StringValue);
        public NLSmartString ValueWithUnit => NLSmartString.FromFixedText(DoubleValue.ToString("0.000", CultureInfo.InvariantCulture) + " " + Unit);
    }

    public class BoolParam : Param
    {
        public BoolParam(string name, string fallback = "false") : base(name, fallback) { }
        public bool BoolValue { get => string.Equals(StringValue, "true", StringComparison.OrdinalIgnoreCase); set => HostSettings.Values[Name] = value ? "true" : "false"; }
    }

    public static class CheckMarkingWorkflowArgs
    {
        public static readonly Param LastCheckPointName = new Param("CheckMarking.LastCheckPointName");
        public static readonly BoolParam LastChkCodeEntered = new BoolParam("CheckMarking.LastChkCodeEntered");
        public static readonly IntParam UseDesignName = new IntParam("CheckMarking.UseDesignName");
    }

    public static class StakeMarkingWorkflowArgs
    {
        public const string Feature = "Feature", HeightMode = "HeightMode", IsNonImperialTeleDeg = "IsNonImperialTeleDeg", PointName = "PointName";
        public static readonly Param LastStakePointName = new Param("StakeMarking.LastStakePointName");
        public static readonly BoolParam LastStkCodeEntered = new BoolParam("StakeMarking.LastStkCodeEntered");
        public static readonly IntParam UseDesignName = new IntParam("StakeMarking.UseDesignName");
    }

    public static class StakeoutSettingArgs
    {
        public static readonly DoubleParam TopOfStakePoleHt = new DoubleParam("Stakeout.TopOfStakePoleHt");
        public static readonly DoubleParam BottomOfStake = new DoubleParam("Stakeout.BottomOfStake");
        public static readonly DoubleParam TopOfStake = new DoubleParam("Stakeout.TopOfStake");
    }

    public static class StakeoutRoadSettingWorkflowArgs
    {
        public static readonly DoubleParam RoadSubgrade = new DoubleParam("StakeoutRoad.RoadSubgrade");
        public static readonly IntParam RoadOffsetType = new IntParam("StakeoutRoad.RoadOffsetType");
    }

    public static class MeasurementSettingWorkflowArgs
    {
        public static readonly DoubleParam SurfaceOffset = new DoubleParam("Measurement.SurfaceOffset");
        public static readonly IntParam SurfaceOffsetType = new IntParam("Measurement.SurfaceOffsetType");
        public static readonly DoubleParam SecondSurfaceOffset = new DoubleParam("Measurement.SecondSurfaceOffset");
        public static readonly IntParam SecondSurfaceOffsetType = new IntParam("Measurement.SecondSurfaceOffsetType");
    }

    public static class OpenWOWorkflowArgs
    {
        public static readonly Param SelectedSite = new Param("OpenWO.SelectedSite");
        public static readonly Param SelectedWorkOrder = new Param("OpenWO.SelectedWorkOrder");
    }

    public static class MapOptionArgs
    {
        public static readonly Param CVMap_LastComputedDesignName = new Param("MapOption.CVMap_LastComputedDesignName");
        public static readonly BoolParam CVMap_NeedUpdateElevation = new BoolParam("MapOption.CVMap_NeedUpdateElevation");
    }

    public class ComputeCoverageMapArgs
    {
    }

    public static class ConnectGPSArgs
    {
        public static readonly BoolParam DataLoggingEnabled = new BoolParam("ConnectGPS.DataLoggingEnabled");
        public static readonly Param DataLoggingPointName = new Param("ConnectGPS.DataLoggingPointName");
    }

    public static class SaveObjectWorkflowArgs
    {
        public static readonly Param LastPointName = new Param("SaveObject.LastPointName");
    }

    public static class BaseWorkflowArgs
    {
        public const string Feature_Data = "Feature_Data";
    }

    /// <summary>The camera's workflow data.</summary>
    public class TakePhotoArgs : Framework.Workflow.WorkflowArgs
    {
        public string PhotoFilename;
    }

    public static class WorkflowArgsConstants
    {
        public const string CheckPointCode = "CheckPointCode", CheckPointKeyName = "CheckPointKeyName", CheckPointName = "CheckPointName",
            CheckReportDataModel = "CheckReportDataModel", CheckType = "CheckType", DesignCriterionList = "DesignCriterionList",
            FilePickerFilterStrings = "FilePickerFilterStrings", FilePicker_Filter = "FilePicker_Filter", FilePicker_FilterString = "FilePicker_FilterString",
            FilePicker_Selection = "FilePicker_Selection", FilePicker_StartPathName = "FilePicker_StartPathName",
            FilePicker_UseCustomSsetting = "FilePicker_UseCustomSsetting", FoundDesignPointName = "FoundDesignPointName",
            GenericCriterionList = "GenericCriterionList", ImageAssignment = "ImageAssignment", ImageFileName = "ImageFileName",
            ImageFullFileName = "ImageFullFileName", IndicateSearchFromCheckLocationWorkflow = "IndicateSearchFromCheckLocationWorkflow",
            IndicateSearchRadiusWorkflow = "IndicateSearchRadiusWorkflow", IsMandatoryPhoto = "IsMandatoryPhoto", Notes = "Notes",
            OverWriteCheckReport = "OverWriteCheckReport", ResultFailAll = "ResultFailAll", SelectedOrientationOptions = "SelectedOrientationOptions",
            SelectedReportOptions = "SelectedReportOptions", SimpleShotWorkFlow = "SimpleShotWorkFlow";
    }

    public static class WorkflowArgObjNames
    {
        public const string CT_HAS_BEEN_SET = "CT_HAS_BEEN_SET", STAKE_REPORT_DATA = SCS900Data.Report, WORKFLOW_NAME = "WORKFLOW_NAME";
    }
}

namespace Brimeto.SCS900.Framework.Settings
{
    public static class AllSiteSettings
    {
        /// <summary>The job folder.</summary>
        public static string ProjectPath = ".";
    }

    public class WOSettings
    {
        public static WOSettings Instance { get; } = new WOSettings();

        /// <summary>The open work order's folder, ending with a separator.</summary>
        public string MediaPath => Path.Combine(AllSiteSettings.ProjectPath, WorkflowArgs.OpenWOWorkflowArgs.SelectedSite.StringValue,
            WorkflowArgs.OpenWOWorkflowArgs.SelectedWorkOrder.StringValue + ".wo") + Path.DirectorySeparatorChar;
    }
}

namespace Brimeto.SCS900.Framework
{
    public static class GeneralArgConsts
    {
        public const string LAST_LASER_READING = "LAST_LASER_READING", POINT_NAME = "POINT_NAME", PREVIOUS_POLE_HEIGHT = "PREVIOUS_POLE_HEIGHT",
            SHOTS_DATA = "SHOTS_DATA", SHOW_RESULTS_ARG = "SHOW_RESULTS_ARG", STAKE_MORPHED_BASE = "STAKE_MORPHED_BASE", STAKE_MORPHED_TOP = "STAKE_MORPHED_TOP";
    }

    public static class EnumArgConsts
    {
        public const string MEASURE_MODE_ARG = "MEASURE_MODE_ARG";
    }
}
