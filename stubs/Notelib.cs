// Stand-in for the host application's text, bitmap and geometry library; not part of the project.
using System;
using System.Globalization;
using System.Linq;

namespace Brimeto.Notelib
{
    /// <summary>Display text; equal when the text is equal.</summary>
    public class NLSmartString
    {
        readonly string m_text;
        public NLSmartString(string text) { m_text = text ?? ""; }
        public static NLSmartString Empty => new NLSmartString("");
        public static NLSmartString FromFixedText(string text) => new NLSmartString(text);
        public static NLSmartString FromFixedText(params NLSmartString[] parts) => new NLSmartString(string.Join(" ", parts.Select(p => p?.ToString())));
        public static NLSmartString From(object value) => new NLSmartString(Convert.ToString(value, CultureInfo.InvariantCulture));
        public bool IsEmpty() => m_text.Length == 0;
        public string ToUSEnglish() => m_text;
        public override string ToString() => m_text;
        public override bool Equals(object obj) => obj is NLSmartString s && s.m_text == m_text;
        public override int GetHashCode() => m_text.GetHashCode();
        public static bool operator ==(NLSmartString a, NLSmartString b) => Equals(a, b);
        public static bool operator !=(NLSmartString a, NLSmartString b) => !Equals(a, b);
    }

    /// <summary>Blank placeholder bitmap that carries a name.</summary>
    public class NLSmartBitmap
    {
        public NLSmartBitmap(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
    }

    public class NLLocation
    {
        public double x, y, z;
        public NLLocation(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static NLLocation GetInvalidLoc() => new NLLocation(NLConstants.MissingValue, NLConstants.MissingValue, NLConstants.MissingValue);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.000},{1:0.000},{2:0.000}", x, y, z);
    }

    public interface INLPointLocation
    {
        NLLocation Location { get; }
    }

    /// <summary>An extents with nothing set holds everything.</summary>
    public class NLExtents
    {
    }

    public static class NLConstants
    {
        public const double MissingValue = -9.99E+27;
        public static bool IsMissingValue(double value) => value <= -9.99E+26;
    }

    public static class NLMath
    {
        public static bool IsZeroDistance(double d) => Math.Abs(d) < 0.0005;
        public static double Abs(double d) => Math.Abs(d);
    }
}
