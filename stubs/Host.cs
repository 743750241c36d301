// Stand-in for the host application: its own workflows, the stake position model and the job folder it hands the reports; not part of the project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Data.DataManagement;
using Brimeto.SCS900.Driver.Instrument;
using Brimeto.SCS900.FeatureSet;
using Brimeto.SCS900.Framework;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Model;
using Brimeto.SCS900.Framework.Settings;
using Brimeto.SCS900.Framework.WorkflowArgs;
using Brimeto.SCS900.Resources;
using Brimeto.SCS900.UI;

namespace Brimeto.SCS900.FeatureSet
{
    public interface IFeature
    {
        bool ExecuteWorkflow(Framework.Workflow.IWorkflow workflow);
    }

    public class HostFeature : IFeature
    {
        public bool ExecuteWorkflow(Framework.Workflow.IWorkflow workflow) => workflow.Run();
    }
}

namespace Brimeto.SCS900.Framework.Model
{
    public interface IPositionMapModel
    {
        Report GenerateReport(NLLocation location);
    }

    /// <summary>Makes the stake report of a measured position against the design point (tolerance: setting Stake.Tolerance).</summary>
    public class PositionMapModel : IPositionMapModel
    {
        readonly NLLocation m_design;
        public PositionMapModel(NLLocation design) { m_design = design; }

        static ReportGroupItem Group(uint setting, string name, params object[] items)
        {
            var group = new ReportGroupItem { DisplaySetting = setting, Name = NLSmartString.FromFixedText(name) };
            for (int i = 0; i < items.Length; i += 2)
                group.AddItem(NLSmartString.FromFixedText((string)items[i]), Converter.Formatters.Instance.ToString((double)items[i + 1]));
            return group;
        }

        public Report GenerateReport(NLLocation at)
        {
            double dn = m_design.y - at.y, de = m_design.x - at.x, dz = at.z - m_design.z, hd = Math.Sqrt(dn * dn + de * de);
            double az = HostSettings.GetDouble("Stake.RoadAzimuth") * Math.PI / 180, tol = HostSettings.GetDouble("Stake.Tolerance");
            bool inTol = hd <= tol && Math.Abs(dz) <= tol;
            var report = new Report();
            report.AddGroupItem(new ReportGroupDataItem<bool> { DisplaySetting = 8, Data = inTol, Name = NLSmartString.FromFixedText(inTol ? "Point in tolerance" : "Point out of tolerance") });
            report.AddGroupItem(Group(64, "Deltas", "Go north", dn, "Go east", de));
            report.AddGroupItem(Group(512, "Cut/Fill", dz >= 0 ? "Cut" : "Fill", Math.Abs(dz)));
            report.AddGroupItem(Group(1024, "Distances", "Horizontal distance", hd, "Slope distance", Math.Sqrt(hd * hd + dz * dz)));
            report.AddGroupItem(Group(2048, "Station", "Along", -(dn * Math.Cos(az) + de * Math.Sin(az))));
            report.AddGroupItem(Group(4096, "Offset", "Across", dn * Math.Sin(az) - de * Math.Cos(az)));
            report.AddGroupItem(Group(8192, "Design elevation", "Design elevation", m_design.z));
            report.AddGroupItem(Group(16384, "Measured elevation", "Measured elevation", at.z));
            report.AddGroupItem(Group(65536, "Horizontal distance", "Horizontal distance", hd));
            report.AddGroupItem(Group(131072, "Vertical distance", "Vertical distance", dz));
            return report;
        }
    }
}

namespace Brimeto.SCS900.Framework.Workflow
{
    /// <summary>One of the host's own workflows: says what it is on one screen line and asks for what its caller reads back.</summary>
    public class HostWorkflow : IWorkflow
    {
        readonly WORKFLOW_TYPE m_type;
        public HostWorkflow(WORKFLOW_TYPE type, WorkflowArgs args) { m_type = type; Args = args; }
        public IWorkflowArgs Args { get; }

        string AskValue(string what) => HostScreen.Ask("[" + m_type + "] host workflow: " + what + " (empty cancels)");

        public bool Run()
        {
            string value;
            switch (m_type)
            {
                case WORKFLOW_TYPE.FilePicker:
                    value = AskValue("file path");
                    Args.SetData(WorkflowArgsConstants.FilePicker_Selection, value);
                    return !string.IsNullOrEmpty(value);
                case WORKFLOW_TYPE.SearchForPtsFromCheckLocation:
                case WORKFLOW_TYPE.StakeoutPoints:
                    value = AskValue("point name");
                    if (string.IsNullOrEmpty(value))
                        return false;
                    Args.SetData(m_type == WORKFLOW_TYPE.StakeoutPoints ? StakeMarkingWorkflowArgs.PointName : WorkflowArgsConstants.FoundDesignPointName, value);
                    return true;
                case WORKFLOW_TYPE.ImageChoose:
                    return HostScreen.AskYes("[ImageChoose] host image viewer shows " + Args.GetData(WorkflowArgsConstants.ImageFullFileName) + ", ok");
                case WORKFLOW_TYPE.measureInstrument:
                case WORKFLOW_TYPE.stepMeasure:
                    if (!HostScreen.AskYes("[" + m_type + "] host workflow: take a shot with the instrument"))
                        return false;
                    TsRepShotData shot = InstrumentsInterface.TheInstruments.Measure();
                    Args.SetData(GeneralArgConsts.LAST_LASER_READING, shot);
                    Args.SetData(GeneralArgConsts.SHOTS_DATA, new List<TsRepShotData> { shot });
                    return true;
                case WORKFLOW_TYPE.CaptureImage:
                    if (!HostScreen.AskYes("[CaptureImage] host camera: take a photo"))
                        return false;
                    string dir = WOSettings.Instance.MediaPath;
                    Directory.CreateDirectory(dir);
                    int n = 1;
                    while (File.Exists(Path.Combine(dir, "IMG_" + n.ToString("0000") + ".jpg")))
                        n++;
                    ((TakePhotoArgs)Args).PhotoFilename = "IMG_" + n.ToString("0000") + ".jpg";
                    using (var blank = new Bitmap(4, 3))
                        blank.Save(Path.Combine(dir, ((TakePhotoArgs)Args).PhotoFilename), ImageFormat.Jpeg);
                    return true;
                default:
                    return HostScreen.AskYes("[" + m_type + "] host workflow, ok");
            }
        }
    }

    /// <summary>Loads a job folder and fills the workflow data the host hands a report in.</summary>
    public static class HostJob
    {
        static string S(string key, string fallback = "") => HostSettings.Get(key, fallback);

        public static WorkflowArgs Load(string folder)
        {
            HostSettings.Load(Path.Combine(folder, "settings.txt"));
            AllSiteSettings.ProjectPath = folder;
            SCS900ShapeObjectDB.Load(folder);
            GlobalData.bIsReinspection = HostSettings.GetBool("Check.Reinspection");
            GlobalData.bStakeReportDiagram = false;

            var args = new WorkflowArgs();
            args.SetData(BaseWorkflowArgs.Feature_Data, new HostFeature());

            // check report
            List<IGCInspectionDesignCriterion> criteria = InspectionDesignCriterion.Parse(S("Check.Criteria"));
            var model = new CheckReportDataModel
            {
                MeasurementType = (CheckMeasurementType)Enum.Parse(typeof(CheckMeasurementType), S("Check.MeasurementType", "None")),
                AllowUserToOffsetMeasurement = HostSettings.GetBool("Check.AllowOffsets"),
                InspectionComplete = !HostSettings.Values.ContainsKey("Check.InspectionComplete") || HostSettings.GetBool("Check.InspectionComplete"),
                TieMeasurementToLastReport = HostSettings.GetBool("Check.TieToLastReport"),
                UsingLowAccuracyGNSS = HostSettings.GetBool("Check.LowAccuracyGnss"),
                LabelForOffsetControls = S("Check.OffsetLabel") == "Headwall" ? SCS900Strings.Lbl_CheckOffsetMeasurement_Headwall : SCS900Strings.Lbl_CheckOffsetMeasurement_Fitting,
                DesignPointName = S("Check.DesignPoint"),
                MeasuredLocation = HostSettings.GetLocation("Check.Position"),
                PreviousInspectionPoint = SCS900ShapeObjectDB.Instance.GetPointByName(S("Check.PreviousPoint")) as IGCPoint
            };
            if (model.PreviousInspectionPoint != null)
            {
                string[] results = S("Check.PreviousResults").Split(',');
                model.PreviousInspectionPoint[PointAttributes.InspectionCritieraResults] = criteria.Select((c, i) => new JOB_INSPECTION_RESULT
                {
                    CriteriaQuestion = c.CriteriaQuestion.ToString(),
                    eInspectionResult = i < results.Length && results[i].Trim() == "Pass" ? jobInspectionResultType.Pass : jobInspectionResultType.Fail
                }).ToArray();
            }
            args.SetData(WorkflowArgsConstants.CheckReportDataModel, model);
            args.SetData(WorkflowArgsConstants.GenericCriterionList, criteria);
            if (HostSettings.Values.ContainsKey("Check.PreviousCriteria"))
                args.SetData(WorkflowArgsConstants.DesignCriterionList, InspectionDesignCriterion.Parse(S("Check.PreviousCriteria")).Select(model.GenerateReportCriterion).ToList());
            args.SetData(WorkflowArgsConstants.CheckType, new KeyValuePair<Guid, NLSmartString>(Guid.Empty, NLSmartString.FromFixedText(S("Check.Type"))));
            args.SetData(WorkflowArgsConstants.SimpleShotWorkFlow, HostSettings.GetBool("Check.SimpleShot"));
            args.SetData(WorkflowArgsConstants.SelectedReportOptions, uint.Parse(S("Check.ReportOptions", "0")));
            args.SetData(WorkflowArgsConstants.CheckPointName, NLSmartString.FromFixedText(S("Check.PointName")));
            args.SetData(WorkflowArgsConstants.CheckPointCode, S("Check.PointCode"));
            args.SetData(WorkflowArgsConstants.CheckPointKeyName, S("Check.PointKeyName"));

            // stake reports
            NLLocation measured = HostSettings.GetLocation("Stake.MeasuredPosition"), design = HostSettings.GetLocation("Stake.DesignPosition");
            if (measured != null && design != null)
            {
                var map = new PositionMapModel(design);
                args.SetData(SCS900Data.PositionMapModel, map);
                args.SetData(SCS900Data.StakePointReportLocation, measured);
                args.SetData(SCS900Data.Report, map.GenerateReport(measured));
            }
            args.SetData(SCS900Data.StakeoutPointValueTypes, uint.Parse(S("Stake.Items", "0")));
            args.SetData(SCS900Data.SelectedDesignPointName, NLSmartString.FromFixedText(S("Stake.DesignPoint")));
            args.SetData(SCS900Data.LastRCSEntered, S("Stake.LastCode"));
            args.SetData(StakeMarkingWorkflowArgs.IsNonImperialTeleDeg, HostSettings.GetBool("Stake.NonImperialTeleDeg"));

            // measure top of stake
            args.SetData(GeneralArgConsts.PREVIOUS_POLE_HEIGHT, HostSettings.GetDouble("Stake.PreviousPoleHeight"));
            args.SetData(GeneralArgConsts.STAKE_MORPHED_BASE, HostSettings.GetDouble("Stake.BaseElevation"));
            args.SetData(WorkflowManager.MEASURE_MODE_ARG, Enum.Parse(typeof(MEASUREMODE), S("MeasureMode", "STANDARD")));
            return args;
        }

        /// <summary>The value as the host prints it.</summary>
        public static string Show(object value) =>
            value is string || !(value is IEnumerable list) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
    }
}

// Namespaces the report files import that hold no type the reports use.
namespace Brimeto.SCS900.Data { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Geometry { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.IO { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.IO.ShapeBeanies { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Testing.API { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Testing.Core { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Framework.Data.Beanies { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Framework.Data.Beanies.Shapes { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Driver.Job { internal static class NamespaceMarker { } }
namespace Brimeto.SCS900.Framework.Session { internal static class NamespaceMarker { } }
