namespace Brimeto.SCS900.Framework.Data
{
    /// <summary>
    /// The offset whose help bitmap the check report shows
    /// </summary>
    public enum CheckReportOffsetHelpType
    {
        StationOffset,
        InwardOffset,
        VerticalOffset
    }
}
