// Stand-in for the host application's job database, reports, check data and task logger; not part of the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Framework.Application;
using Brimeto.SCS900.Framework.Workflow;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900
{
    public static class SCS900DataNames
    {
        public const string DoRestorePreviousState = "DoRestorePreviousState", ReportObject = Framework.Data.SCS900Data.Report;
    }
}

namespace Brimeto.SCS900.Framework.Data
{
    public static class SCS900Data
    {
        public const string LastRCSEntered = "LastRCSEntered", PositionMapModel = "PositionMapModel", Report = "Report",
            SelectedDesignPointName = "SelectedDesignPointName", SelectedStakePointName = "SelectedStakePointName",
            StakePointReportLocation = "StakePointReportLocation", StakeoutPointValueTypes = "StakeoutPointValueTypes";
    }

    public static class WorkflowDataKey
    {
        public const string DisplayingReport = "DisplayingReport";
    }

    public static class GlobalData
    {
        public static bool bIsReinspection;
        public static bool bStakeReportDiagram;
    }

    public class ReportGroupItem
    {
        public NLSmartString Name = NLSmartString.Empty;
        public uint DisplaySetting;
        public bool ForceSubItemsIndent;
        public readonly List<KeyValuePair<NLSmartString, NLSmartString>> Items = new List<KeyValuePair<NLSmartString, NLSmartString>>();
        public void AddItem(NLSmartString label, NLSmartString value) { Items.Add(new KeyValuePair<NLSmartString, NLSmartString>(label, value)); }
        public bool IsEmpty() => Items.Count == 0;
    }

    public class ReportGroupDataItem<T> : ReportGroupItem
    {
        public T Data;
    }

    public class Report : IDisposable
    {
        readonly List<ReportGroupItem> m_groups = new List<ReportGroupItem>();
        public void AddGroupItem(ReportGroupItem group) { m_groups.Add(group); }
        public List<ReportGroupItem> GetReportGroupItems() => m_groups;
        public ReportGroupItem GetReportGroupItem(uint displaySetting) => m_groups.FirstOrDefault(g => g.DisplaySetting == displaySetting);
        public NLSmartBitmap GenerateDiagram(bool large) => new NLSmartBitmap("StakeDiagram");
        public void Dispose() { }
    }

    public enum SurfaceOffsetType { Vertical, Perpendicular }
    public enum jobReportTolerance { REPORT_IN_TOLERANCE, REPORT_ABOVE_TOLERANCE, REPORT_BELOW_TOLERANCE }

    public static class AddPointToDBWorkflow
    {
        /// <summary>Compares a deviation with the cut and fill tolerances in settings.</summary>
        public static jobReportTolerance CompareThicknessCutFillToTolerances(double deviation)
        {
            if (deviation > HostSettings.GetDouble("Tolerance.Fill"))
                return jobReportTolerance.REPORT_ABOVE_TOLERANCE;
            if (deviation < -HostSettings.GetDouble("Tolerance.Cut"))
                return jobReportTolerance.REPORT_BELOW_TOLERANCE;
            return jobReportTolerance.REPORT_IN_TOLERANCE;
        }
    }

    public interface IShapeObject
    {
        string Name { get; }
    }

    public enum PointAttributes { InspectionCritieraResults }

    public interface IGCShapeObject : IShapeObject
    {
        object this[PointAttributes attribute] { get; set; }
    }

    public interface IGCPoint : IGCShapeObject, INLPointLocation
    {
    }

    /// <summary>A point of the job.</summary>
    public class JobPoint : IGCPoint
    {
        readonly Dictionary<PointAttributes, object> m_attributes = new Dictionary<PointAttributes, object>();
        public JobPoint(string name, string code, NLLocation location) { Name = name; Code = code; Location = location; }
        public string Name { get; }
        public string Code { get; }
        public NLLocation Location { get; }
        public object this[PointAttributes attribute]
        {
            get { return m_attributes.TryGetValue(attribute, out object v) ? v : null; }
            set { m_attributes[attribute] = value; }
        }
    }

    public enum jobInspectionResultType { Pass, Fail }

    public class JOB_INSPECTION_RESULT
    {
        public string CriteriaQuestion;
        public jobInspectionResultType eInspectionResult;
    }

    public enum CheckMeasurementType { None, TopOfPipe, TopOfBell, Invert }
    public enum CheckToleranceStates { WithinTolerance, OutsideAbsoluteTolerance }

    [Flags]
    public enum MeasureChangeFlags { Station = 1, Inward = 2, Elevation = 4 }

    public delegate IGCPoint CreateCheckPointCallback(IWorkflowArgs args);

    public interface IGCInspectionDesignCriterion
    {
        Guid CriteriaGuid { get; }
        NLSmartString CriteriaQuestion { get; }
        bool PassedInspection { get; set; }
    }

    public interface ICheckReportCriterion
    {
        ICheckReportDataModel DataModel { get; }
        CheckToleranceStates? ToleranceState { get; }
        NLSmartString DisplayQuestion { get; }
        bool WasDesignValueNotSupported { get; }
        IGCUIControl[] GetBottomControls(IGCUIFactory factory);
        bool IsAffectedByMeasurementChange(MeasureChangeFlags flags);
    }

    public interface ICheckReportDataModel
    {
        CheckMeasurementType MeasurementType { get; }
        bool AllowUserToOffsetMeasurement { get; }
        bool InspectionComplete { get; }
        bool TieMeasurementToLastReport { get; }
        bool UsingLowAccuracyGNSS { get; }
        NLSmartString LabelForOffsetControls { get; }
        string DesignPointName { get; }
        double MeasurementStationOffset { get; set; }
        double MeasurementInwardOffset { get; set; }
        double MeasurementElevationOffset { get; set; }
        IGCPoint PreviousInspectionPoint { get; }
        CreateCheckPointCallback CreateCheckPointHandler { get; }
        event Action<MeasureChangeFlags> MeasuredLocationChanged;
        ICheckReportCriterion GenerateReportCriterion(IGCInspectionDesignCriterion criterion);
        NLSmartString BuildCriteriaText(ICheckReportCriterion criterion);
    }

    /// <summary>A design criterion of the check type, with the tolerance state the host worked out for the measurement.</summary>
    public class InspectionDesignCriterion : IGCInspectionDesignCriterion
    {
        public Guid CriteriaGuid { get; } = Guid.NewGuid();
        public NLSmartString CriteriaQuestion { get; set; }
        public bool PassedInspection { get; set; }
        public CheckToleranceStates? State;
        public bool DesignValueNotSupported;
        public override string ToString() => CriteriaQuestion + ": " + (PassedInspection ? "passed" : "not passed");

        /// <summary>Reads "question|state; ..." where state is within, outside, unknown (design value not supported) or empty.</summary>
        public static List<IGCInspectionDesignCriterion> Parse(string text)
        {
            var list = new List<IGCInspectionDesignCriterion>();
            foreach (string entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Split('|');
                string state = p.Length > 1 ? p[1].Trim() : "";
                list.Add(new InspectionDesignCriterion
                {
                    CriteriaQuestion = NLSmartString.FromFixedText(p[0].Trim()),
                    State = state == "within" ? CheckToleranceStates.WithinTolerance : state == "outside" ? CheckToleranceStates.OutsideAbsoluteTolerance : (CheckToleranceStates?)null,
                    DesignValueNotSupported = state == "unknown"
                });
            }
            return list;
        }
    }

    public class CheckReportCriterion : ICheckReportCriterion
    {
        readonly InspectionDesignCriterion m_criterion;
        public CheckReportCriterion(ICheckReportDataModel model, InspectionDesignCriterion criterion) { DataModel = model; m_criterion = criterion; }
        public ICheckReportDataModel DataModel { get; }
        public CheckToleranceStates? ToleranceState => m_criterion?.State;
        public NLSmartString DisplayQuestion => m_criterion?.CriteriaQuestion ?? NLSmartString.Empty;
        public bool WasDesignValueNotSupported => m_criterion != null && m_criterion.DesignValueNotSupported;
        public IGCUIControl[] GetBottomControls(IGCUIFactory factory) => null;
        public bool IsAffectedByMeasurementChange(MeasureChangeFlags flags) => ToleranceState != null;
        public override string ToString() => DataModel.BuildCriteriaText(this).ToString();
    }

    /// <summary>The check data model the host hands the check report in, built from the job's settings.</summary>
    public class CheckReportDataModel : ICheckReportDataModel
    {
        public CheckMeasurementType MeasurementType { get; set; }
        public bool AllowUserToOffsetMeasurement { get; set; }
        public bool InspectionComplete { get; set; }
        public bool TieMeasurementToLastReport { get; set; }
        public bool UsingLowAccuracyGNSS { get; set; }
        public NLSmartString LabelForOffsetControls { get; set; }
        public string DesignPointName { get; set; }
        public IGCPoint PreviousInspectionPoint { get; set; }
        public NLLocation MeasuredLocation;
        public event Action<MeasureChangeFlags> MeasuredLocationChanged;
        double m_station, m_inward, m_elevation;
        public double MeasurementStationOffset { get => m_station; set { m_station = value; MeasuredLocationChanged?.Invoke(MeasureChangeFlags.Station); } }
        public double MeasurementInwardOffset { get => m_inward; set { m_inward = value; MeasuredLocationChanged?.Invoke(MeasureChangeFlags.Inward); } }
        public double MeasurementElevationOffset { get => m_elevation; set { m_elevation = value; MeasuredLocationChanged?.Invoke(MeasureChangeFlags.Elevation); } }

        public CreateCheckPointCallback CreateCheckPointHandler => CreateCheckPoint;

        public ICheckReportCriterion GenerateReportCriterion(IGCInspectionDesignCriterion criterion) => new CheckReportCriterion(this, criterion as InspectionDesignCriterion);

        public NLSmartString BuildCriteriaText(ICheckReportCriterion criterion)
        {
            string state = criterion.ToleranceState == CheckToleranceStates.WithinTolerance ? " (in tolerance)"
                : criterion.ToleranceState == CheckToleranceStates.OutsideAbsoluteTolerance ? " (out of tolerance)"
                : criterion.WasDesignValueNotSupported ? " (unknown design value)" : "";
            return NLSmartString.FromFixedText(criterion.DisplayQuestion + state);
        }

        /// <summary>Adds the check point, with its inspection results, to the job database.</summary>
        IGCPoint CreateCheckPoint(IWorkflowArgs args)
        {
            bool failAll = args.GetData(WorkflowArgsConstants.ResultFailAll) as bool? ?? false;
            var criteria = (args.GetData(WorkflowArgsConstants.GenericCriterionList) as IEnumerable<IGCInspectionDesignCriterion>) ?? new IGCInspectionDesignCriterion[0];
            NLLocation at = MeasuredLocation ?? NLLocation.GetInvalidLoc();
            JobPoint point = SCS900ShapeObjectDB.Instance.AddPoint(args.GetData(WorkflowArgsConstants.CheckPointName)?.ToString(),
                args.GetData(WorkflowArgsConstants.CheckPointCode)?.ToString() ?? "",
                new NLLocation(at.x, at.y, at.z + m_elevation));
            point[PointAttributes.InspectionCritieraResults] = criteria.Select(c => new JOB_INSPECTION_RESULT
            {
                CriteriaQuestion = c.CriteriaQuestion.ToString(),
                eInspectionResult = c.PassedInspection && !failAll ? jobInspectionResultType.Pass : jobInspectionResultType.Fail
            }).ToArray();
            return point;
        }
    }

    public enum LoggerFlags { None, ObtainResources }

    public interface IGCTaskSection
    {
        void AddReportGroupItem(ReportGroupItem item);
        void Save();
    }

    /// <summary>Appends each saved section and its items to tasklog.txt in the job folder.</summary>
    public class TaskLogger
    {
        public IGCTaskSection StartSection(NLSmartString title, LoggerFlags flags) => new Section(title);

        class Section : IGCTaskSection
        {
            readonly List<string> m_lines = new List<string>();
            public Section(NLSmartString title) { m_lines.Add("[" + DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + "] " + title); }
            public void AddReportGroupItem(ReportGroupItem item) { m_lines.AddRange(item.Items.Select(i => "  " + i.Key + ": " + i.Value)); }
            public void Save() { File.AppendAllLines(Path.Combine(Settings.AllSiteSettings.ProjectPath, "tasklog.txt"), m_lines); }
        }
    }

    public class GCDocumentManager
    {
        public static GCDocumentManager Instance { get; } = new GCDocumentManager();
        public TaskLogger TaskLogger { get; } = new TaskLogger();
        public IGCApplication Application => HostApplication.Instance;
    }
}

namespace Brimeto.SCS900.Framework.Application
{
    public enum SCS900AppModules { AdvancedMeasurement, Measure }

    public static class SCS900Application
    {
        public const string SCS420Name = "SCS420";
    }

    public interface IGCApplication
    {
        bool IsWVGAUIMode { get; }
        string PlatformInternalName { get; }
        bool VerifyLicensedForModule(SCS900AppModules module);
    }

    public class HostApplication : IGCApplication
    {
        public static HostApplication Instance { get; } = new HostApplication();
        public bool IsWVGAUIMode => false;
        public string PlatformInternalName => WorkflowArgs.HostSettings.Get("Application.Platform");

        /// <summary>The licence check: no module is licensed here.</summary>
        public bool VerifyLicensedForModule(SCS900AppModules module) => false;
    }
}
