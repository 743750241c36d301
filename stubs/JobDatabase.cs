// Stand-in for the host application's job database; not part of the project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Data.DataManagement
{
    /// <summary>The job's points (points.csv: name,x,y,z,code) and its design surfaces.</summary>
    public class SCS900ShapeObjectDB
    {
        public static SCS900ShapeObjectDB Instance { get; private set; } = new SCS900ShapeObjectDB(null);

        readonly string m_csv;
        readonly List<JobPoint> m_points = new List<JobPoint>();
        readonly Dictionary<IGCPoint, double> m_designElevations = new Dictionary<IGCPoint, double>();
        readonly DesignSurface m_design = new DesignSurface("DesignSurface"), m_second = new DesignSurface("SecondSurface");

        SCS900ShapeObjectDB(string csv)
        {
            m_csv = csv;
            if (csv == null || !File.Exists(csv))
                return;
            foreach (string line in File.ReadAllLines(csv).Where(l => l.Trim().Length > 0))
            {
                string[] p = line.Split(',');
                m_points.Add(new JobPoint(p[0], p.Length > 4 ? p[4] : "", new NLLocation(Num(p[1]), Num(p[2]), Num(p[3]))));
            }
        }

        static double Num(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        public static void Load(string folder) { Instance = new SCS900ShapeObjectDB(Path.Combine(folder, "points.csv")); }

        public InspectionDataManager InspectionDataManager { get; } = new InspectionDataManager();

        public FxlFile GetFxlFile() => new FxlFile { m_CodeLists = HostSettings.Get("Fxl.CodeLists").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList() };

        public IEnumerable<IGCPoint> GetAllPoints(NLExtents extents, uint filter) => m_points.ToList();

        public IShapeObject GetPointByName(string name) => m_points.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>1 to 16 characters, no comma or quote.</summary>
        public bool IsValidPointName(string name, bool allowSpaces) => name.Length >= 1 && name.Length <= 16 && name.IndexOfAny(new[] { ',', '"', '\'' }) < 0;

        /// <summary>The name when it is free, else the next free name.</summary>
        public string GetNextAvailablePointName(string name)
        {
            while (GetPointByName(name) != null)
                name = IncrementPointName(name);
            return name;
        }

        /// <summary>Bumps the trailing number: 1001 gives 1002, A9 gives A10, A gives A1.</summary>
        public string IncrementPointName(string name)
        {
            int i = name.Length;
            while (i > 0 && char.IsDigit(name[i - 1]))
                i--;
            if (i == name.Length)
                return name + "1";
            string digits = name.Substring(i);
            string next = (ulong.Parse(digits) + 1).ToString().PadLeft(digits.Length, '0');
            return name.Substring(0, i) + next;
        }

        /// <summary>Adds a point and writes it to points.csv.</summary>
        public JobPoint AddPoint(string name, string code, NLLocation location)
        {
            var point = new JobPoint(name, code, location);
            m_points.Add(point);
            if (m_csv != null)
                File.AppendAllText(m_csv, string.Format(CultureInfo.InvariantCulture, "{0},{1:0.000},{2:0.000},{3:0.000},{4}\n", name, location.x, location.y, location.z, code));
            return point;
        }

        public DesignSurface GetDesignSurface() => m_design;
        public DesignSurface GetSecondDesignSurface() => m_second;

        public Alignment GetWorkingAlignment()
        {
            string name = HostSettings.Get("WorkingAlignment");
            return name.Length == 0 ? null : new Alignment { Name = name };
        }

        public void UpdateDesignElevations() { m_designElevations.Clear(); }
        public void SetDesignElevation(IGCPoint point, double elevation) { m_designElevations[point] = elevation; }
        public bool GetDesignElevation(IGCPoint point, ref double elevation)
        {
            if (!m_designElevations.TryGetValue(point, out double z))
                return false;
            elevation = z;
            return true;
        }
    }

    public class FxlFile
    {
        public List<string> m_CodeLists = new List<string>();
    }

    public class Alignment
    {
        public string Name;
    }

    /// <summary>A design plane from settings: NAME.Name, NAME.Plane = z0,gradeX,gradeY (z = z0 + gradeX*x + gradeY*y),
    /// NAME.Extents = minX,minY,maxX,maxY (optional), NAME.IsRoad.</summary>
    public class DesignSurface
    {
        readonly string m_key;
        public DesignSurface(string key) { m_key = key; }

        double[] Numbers(string suffix) => HostSettings.Get(m_key + suffix).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(HostSettings.ParseLength).ToArray();

        public bool IsLoaded() => Numbers(".Plane").Length == 3;
        public bool IsRoad() => HostSettings.GetBool(m_key + ".IsRoad");
        public string GetDesignName() => HostSettings.Get(m_key + ".Name");

        /// <summary>The plane's elevation at the location; false outside its extents.</summary>
        public bool GetGradeFromSurface(NLLocation location, ref double elevation)
        {
            double[] plane = Numbers(".Plane"), ext = Numbers(".Extents");
            if (plane.Length != 3 || (ext.Length == 4 && (location.x < ext[0] || location.y < ext[1] || location.x > ext[2] || location.y > ext[3])))
                return false;
            elevation = plane[0] + plane[1] * location.x + plane[2] * location.y;
            return true;
        }

        /// <summary>The elevation with the offset applied, vertically or perpendicular to the plane.</summary>
        public bool GetGradeFromSurface(NLLocation location, SurfaceOffsetType type, double offset, ref double elevation)
        {
            if (!GetGradeFromSurface(location, ref elevation))
                return false;
            elevation += type == SurfaceOffsetType.Vertical ? offset : offset / Cosine();
            return true;
        }

        /// <summary>The distance from the surface up to the location, vertical or perpendicular.</summary>
        public bool GetThicknessToSurface(NLLocation location, SurfaceOffsetType type, ref double thickness)
        {
            double z = 0;
            if (!GetGradeFromSurface(location, ref z))
                return false;
            thickness = (location.z - z) * (type == SurfaceOffsetType.Vertical ? 1 : Cosine());
            return true;
        }

        double Cosine()
        {
            double[] plane = Numbers(".Plane");
            return 1 / Math.Sqrt(1 + plane[1] * plane[1] + plane[2] * plane[2]);
        }
    }

    /// <summary>Inspection results on check points and the issue upload (an outbox folder stands in for the issue server).</summary>
    public class InspectionDataManager
    {
        public bool IsIssueToBeUploaded(IGCPoint point) =>
            point[PointAttributes.InspectionCritieraResults] is JOB_INSPECTION_RESULT[] results && results.Any(r => r.eInspectionResult != jobInspectionResultType.Pass);

        public List<IGCInspectionDesignCriterion> GetCriteriaCollectionFromResults(JOB_INSPECTION_RESULT[] results) =>
            (results ?? new JOB_INSPECTION_RESULT[0]).Select(r => (IGCInspectionDesignCriterion)new InspectionDesignCriterion
            {
                CriteriaQuestion = NLSmartString.FromFixedText(r.CriteriaQuestion),
                PassedInspection = r.eInspectionResult == jobInspectionResultType.Pass
            }).ToList();

        /// <summary>Writes the issue as one text file into the outbox folder (setting Issue.Outbox); false with the error text when it can't.</summary>
        public bool UploadIssue(string name, IEnumerable<string> lines, out string errorText)
        {
            try
            {
                string outbox = Path.Combine(Framework.Settings.AllSiteSettings.ProjectPath, HostSettings.Get("Issue.Outbox", "outbox"));
                Directory.CreateDirectory(outbox);
                File.WriteAllLines(Path.Combine(outbox, name + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".txt"), lines);
                errorText = "";
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                errorText = e.Message;
                return false;
            }
        }
    }
}
