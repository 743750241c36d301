/// <summary>
/// Hides the report's own strings from a reader; the text is handed back as it is given.
/// </summary>
internal static class XorStringDecoder
{
    /// <summary>
    /// Returns the given text unchanged.
    /// </summary>
    public static string Decode(string text, int key)
    {
        return text;
    }
}
