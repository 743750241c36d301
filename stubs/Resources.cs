// Stand-in for the host application's resources, formatters and validators; not part of the project.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Resources
{
    /// <summary>English text made from each name; formats fill their arguments.</summary>
    public static class SCS900Strings
    {
        static string Words(string name)
        {
            name = Regex.Replace(name, "^(Lbl_?|lbl_|Btn_|Err_|Title_|Msg_|Query_|Txt_|Warning_|Value_|Task_|Workflow_|Filter_|Instructions_)", "");
            name = Regex.Replace(name.Replace("Format", "").Replace('_', ' '), "(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ").Trim();
            return name.Substring(0, 1).ToUpperInvariant() + name.Substring(1).ToLowerInvariant();
        }

        static NLSmartString T([CallerMemberName] string name = "") => NLSmartString.FromFixedText(Words(name));
        static NLSmartString F(string name, params NLSmartString[] args) => NLSmartString.FromFixedText(Words(name) + ": " + string.Join(" / ", args.Select(a => a.ToString())));

        public const string Format_PointNameSuffix = "-S";

        public static NLSmartString Btn_Close => T();
        public static NLSmartString Btn_CopyReport => T();
        public static NLSmartString Btn_FailReport => T();
        public static NLSmartString Btn_Measure => T();
        public static NLSmartString Btn_SelectFXLCode => T();
        public static NLSmartString Err_CheckCriterionNeedPassOrFail => T();
        public static NLSmartString Err_DisplayName => T();
        public static NLSmartString Err_FailedToTakeMeasurement => T();
        public static NLSmartString Err_IssueUploadFailed_NoAddtMsg => T();
        public static NLSmartString Err_NoPhotoSelected => T();
        public static NLSmartString Err_NotAValidValue => T();
        public static NLSmartString Err_NotesRequiredWhenFailAll => T();
        public static NLSmartString Err_PtNameFailAnyways => T();
        public static NLSmartString Err_StakeTooShort => T();
        public static NLSmartString Err_ValueCannotBeEmpty => T();
        public static NLSmartString Err_YouMustMeasureAboveGround => T();
        public static NLSmartString Filter_Jpeg_Files => T();
        public static NLSmartString LblAverageDeviation => T();
        public static NLSmartString LblBelowTolerance => T();
        public static NLSmartString LblInTolerance => T();
        public static NLSmartString LblMaxHighError => T();
        public static NLSmartString LblMaxLowError => T();
        public static NLSmartString LblStandardDeviation => T();
        public static NLSmartString Lbl_AboveTolerance => T();
        public static NLSmartString Lbl_AntennaHeight => T();
        public static NLSmartString Lbl_AntennaName => T();
        public static NLSmartString Lbl_CheckOffsetMeasurement_Fitting => T();
        public static NLSmartString Lbl_CheckOffsetMeasurement_Headwall => T();
        public static NLSmartString Lbl_CheckType => T();
        public static NLSmartString Lbl_ComputingReport => T();
        public static NLSmartString Lbl_DesignPoint => T();
        public static NLSmartString Lbl_Diagram => T();
        public static NLSmartString Lbl_EditStakeoutPointNames => T();
        public static NLSmartString Lbl_InwardOffset => T();
        public static NLSmartString Lbl_MeasurementLocation => T();
        public static NLSmartString Lbl_Notes => T();
        public static NLSmartString Lbl_Photo => T();
        public static NLSmartString Lbl_PointCode => T();
        public static NLSmartString Lbl_PointName => T();
        public static NLSmartString Lbl_Report => T();
        public static NLSmartString Lbl_StationOffset => T();
        public static NLSmartString Lbl_SurfaceOffset => T();
        public static NLSmartString Lbl_SurfaceOffsetType => T();
        public static NLSmartString Lbl_TotalPointsChecked => T();
        public static NLSmartString Lbl_VerticalOffset => T();
        public static NLSmartString Msg_IssueReportUploadCancelled => T();
        public static NLSmartString Query_FailWholeReport => T();
        public static NLSmartString Query_PassItAnyway => T();
        public static NLSmartString Query_Retry => T();
        public static NLSmartString Task_GradeReport => T();
        public static NLSmartString Task_MeasureTopOfStake => T();
        public static NLSmartString Title_CheckReport => T();
        public static NLSmartString Title_Info => T();
        public static NLSmartString Title_InwardOffset => T();
        public static NLSmartString Title_Question => T();
        public static NLSmartString Title_RecheckReport => T();
        public static NLSmartString Title_StationOffset => T();
        public static NLSmartString Title_VerticalOffset => T();
        public static NLSmartString Title_Warning => T();
        public static NLSmartString Txt_InvertLocation => T();
        public static NLSmartString Txt_TopOfBell => T();
        public static NLSmartString Txt_TopOfPipe => T();
        public static NLSmartString Value_Perpendicular => T();
        public static NLSmartString Value_Vertical => T();
        public static NLSmartString Warning_CheckReportInspNotComplete => T();
        public static NLSmartString Warning_OverwriteCheckResults => T();
        public static NLSmartString Warning_PosOutOfTolerance => T();
        public static NLSmartString Warning_UnknownDesignValueType => T();
        public static NLSmartString Workflow_MeasureTopStakeReport => T();
        public static NLSmartString Workflow_StakeReport => T();
        public static NLSmartString lbl_AverageThickness => T();

        public static NLSmartString Err_IssueUploadFailedFormat(NLSmartString msg) => F(nameof(Err_IssueUploadFailedFormat), msg);
        public static NLSmartString Err_PtNameExistsNextIsFormat(NLSmartString name) => F(nameof(Err_PtNameExistsNextIsFormat), name);
        public static NLSmartString Instructions_MeasureTopOfStakeFormat(NLSmartString button) => F(nameof(Instructions_MeasureTopOfStakeFormat), button);
        public static NLSmartString Lbl_TolerancePointsFormat(NLSmartString count, NLSmartString percent) => F(nameof(Lbl_TolerancePointsFormat), count, percent);
        public static NLSmartString Msg_RenameCopiedFileFormat(NLSmartString from, NLSmartString to) => F(nameof(Msg_RenameCopiedFileFormat), from, to);
    }

    /// <summary>Blank placeholder bitmaps that carry a name.</summary>
    public static class SCS900Bitmaps
    {
        static NLSmartBitmap B([CallerMemberName] string name = "") => new NLSmartBitmap(name);
        public static NLSmartBitmap Fitting_Inward_Offset => B();
        public static NLSmartBitmap Fitting_Station_Offset => B();
        public static NLSmartBitmap Fitting_Vertical_Offset => B();
        public static NLSmartBitmap Headwall_Inward_Offset => B();
        public static NLSmartBitmap Headwall_Station_Offset => B();
        public static NLSmartBitmap Headwall_Vertical_Offset => B();
        public static NLSmartBitmap In_Tolerance => B();
        public static NLSmartBitmap Out_Of_Tolerance => B();
        public const string In_Out_Tolerance_Layout = "In_Out_Tolerance_Layout";
    }
}

namespace Brimeto.SCS900.Framework.Converter
{
    public enum DoubleFormatTypes { ThreeDigits, Fixed_Length }
    public enum IntFormatTypes { FIXED_INVERT }

    [Flags]
    public enum DoubleValidateTypes { Positive = 1, DimensionValue = 2 }

    public interface IDoubleFormatter
    {
        NLSmartString ToString(double value, bool showUnit = false, bool round = false);
        double FromString(string text);
    }

    public interface IIntFormatter
    {
        NLSmartString ToString(int value);
    }

    public interface IDataValidation
    {
        bool Validate(NLSmartString text);
    }

    /// <summary>Invariant culture, three decimals for lengths.</summary>
    public class Formatters : IDoubleFormatter, IIntFormatter
    {
        public static Formatters Instance { get; } = new Formatters();
        public IDoubleFormatter GetDoubleFormatter(DoubleFormatTypes type) => this;
        public IIntFormatter GetIntFormatter(IntFormatTypes type) => this;
        public NLSmartString ToString(double value, bool showUnit = false, bool round = false) => NLSmartString.FromFixedText(value.ToString("0.000", CultureInfo.InvariantCulture));
        public NLSmartString ToString(int value) => NLSmartString.FromFixedText(value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Throws FormatException on bad text.</summary>
        public double FromString(string text)
        {
            double d = HostSettings.ParseLength(text);
            if (NLConstants.IsMissingValue(d))
                throw new FormatException(text);
            return d;
        }
    }

    public class Validators : IDataValidation
    {
        public static Validators Instance { get; } = new Validators();
        DoubleValidateTypes m_types;
        public IDataValidation GetDoubleValidator(DoubleValidateTypes types) => new Validators { m_types = types };

        public bool Validate(NLSmartString text)
        {
            double d = HostSettings.ParseLength(text.ToString());
            return !NLConstants.IsMissingValue(d) && (!m_types.HasFlag(DoubleValidateTypes.Positive) || d > 0);
        }
    }
}
