using System.Globalization;

namespace Galvabex.Protocol;

/// <summary>
/// Whitespace classification and trimming modelled on the JVM's character classes rather than on
/// .NET's own <c>char.IsWhiteSpace</c>.
/// </summary>
internal static class JvmChars
{
    /// <summary>
    /// Whether <paramref name="c"/> is whitespace: the ASCII controls U+0009–U+000D and U+001C–U+001F,
    /// plus the space, line and paragraph separator categories.
    /// </summary>
    internal static bool IsWhitespace(char c)
    {
        // U+001C to U+001F are the file, group, record and unit separators, which count as
        // whitespace here; U+0085 and U+00A0 are not matched by this test.
        if (c is >= '\t' and <= '\r' or >= (char)0x1C and <= (char)0x1F)
            return true;

        var category = char.GetUnicodeCategory(c);
        return category is UnicodeCategory.SpaceSeparator
            or UnicodeCategory.LineSeparator
            or UnicodeCategory.ParagraphSeparator;
    }

    /// <summary>
    /// Removes leading and trailing characters that are <em>either</em> at most U+0020
    /// <em>or</em> <see cref="IsWhitespace"/>.
    /// </summary>
    internal static string Trim(string value)
    {
        // Everything up to U+0020 is trimmed, including controls such as U+0000 that IsWhitespace
        // rejects, so Trim removes more than IsBlank treats as blank.
        static bool IsTrimmable(char c) => c <= ' ' || IsWhitespace(c);

        var start = 0;
        var end = value.Length;
        while (start < end && IsTrimmable(value[start]))
            start++;
        while (end > start && IsTrimmable(value[end - 1]))
            end--;

        // Returns the same instance when nothing was trimmed, so callers may get back the string
        // they passed in.
        return start == 0 && end == value.Length ? value : value[start..end];
    }

    /// <summary>Whether <paramref name="value"/> is empty or whitespace under the same set.</summary>
    internal static bool IsBlank(string value)
    {
        foreach (var c in value)
        {
            // No length check is needed: an empty string falls through the loop and counts as
            // blank.
            if (!IsWhitespace(c))
                return false;
        }

        return true;
    }
}
