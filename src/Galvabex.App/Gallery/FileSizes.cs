using Galvabex.App.Localisation;

namespace Galvabex.App.Gallery;

/// <summary>
/// A size in bytes as the reader says it, in the chosen language: whole bytes, then kilobytes, megabytes and gigabytes
/// of 1024 each, to one decimal place where there is one.
/// </summary>
public static class FileSizes
{
    private const double Step = 1024;

    /// <summary>The size in words; nothing at all for a size nobody knows.</summary>
    public static string Say(long? bytes)
    {
        if (bytes is not { } size)
        {
            return string.Empty;
        }

        if (Math.Abs(size) < Step)
        {
            return Strings.Format(Text.SizeBytes, size.ToString("0", Strings.Culture));
        }

        // The next unit is taken while the figure would still read 1024 or more, up to gigabytes.
        var value = size / Step;
        var unit = Text.SizeKilobytes;
        if (Math.Round(Math.Abs(value), 1) >= Step)
        {
            value /= Step;
            unit = Text.SizeMegabytes;
        }
        if (Math.Round(Math.Abs(value), 1) >= Step)
        {
            value /= Step;
            unit = Text.SizeGigabytes;
        }

        return Strings.Format(unit, value.ToString("0.#", Strings.Culture));
    }
}
