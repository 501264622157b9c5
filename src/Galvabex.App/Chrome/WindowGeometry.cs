namespace Galvabex.App.Chrome;

/// <summary>A window's rectangle: in physical pixels on screen, or in the stored form.</summary>
public readonly record struct WindowRect(int X, int Y, int Width, int Height);

/// <summary>Where the window was left: the rectangle it restores to, and whether it was maximised.</summary>
public readonly record struct WindowPlacement(WindowRect Bounds, bool Maximised = false);

/// <summary>
/// The window's place as it is stored and as it is shown. The stored form is at 100% scale, so a
/// placement saved on one screen comes back the same size on a screen of another scale.
/// </summary>
public static class WindowGeometry
{
    /// <summary>The smallest window, at 100% scale.</summary>
    public const int MinimumWidth = 380, MinimumHeight = 480;

    /// <summary>The window a first start opens, at 100% scale.</summary>
    private const int DefaultWidth = 1200, DefaultHeight = 800;

    /// <summary>
    /// The placement the settings hold, or null when any of the rectangle's four values is missing,
    /// out of range or not a positive size.
    /// </summary>
    public static WindowPlacement? PlacementFrom(long? x, long? y, long? width, long? height, long? maximised)
    {
        if (x is not { } left || y is not { } top || width is not { } wide || height is not { } high)
            return null;
        if (left is < int.MinValue or > int.MaxValue || top is < int.MinValue or > int.MaxValue
            || wide is <= 0 or > int.MaxValue || high is <= 0 or > int.MaxValue)
            return null;

        return new WindowPlacement(new WindowRect((int)left, (int)top, (int)wide, (int)high), maximised is { } on && on != 0);
    }

    /// <summary>Physical pixels at <paramref name="scale"/> to the stored form.</summary>
    public static WindowRect ToStored(WindowRect pixels, double scale) => new(
        (int)Math.Round(pixels.X / Safe(scale)), (int)Math.Round(pixels.Y / Safe(scale)),
        (int)Math.Round(pixels.Width / Safe(scale)), (int)Math.Round(pixels.Height / Safe(scale)));

    /// <summary>The stored form to physical pixels at <paramref name="scale"/>.</summary>
    public static WindowRect ToPixels(WindowRect stored, double scale) => new(
        ToPixels(stored.X, scale), ToPixels(stored.Y, scale), ToPixels(stored.Width, scale), ToPixels(stored.Height, scale));

    /// <summary>A length at 100% to physical pixels at <paramref name="scale"/>.</summary>
    public static int ToPixels(double length, double scale) => (int)Math.Round(length * Safe(scale));

    /// <summary>
    /// The wanted rectangle brought wholly into the work area: no smaller than the minimum where the
    /// area has room for it, no larger than the area, and moved inside it.
    /// </summary>
    public static WindowRect Clamp(WindowRect wanted, WindowRect area, double scale)
    {
        int width = Math.Min(Math.Max(wanted.Width, ToPixels(MinimumWidth, scale)), area.Width);
        int height = Math.Min(Math.Max(wanted.Height, ToPixels(MinimumHeight, scale)), area.Height);
        int x = Math.Clamp(wanted.X, area.X, area.X + area.Width - width);
        int y = Math.Clamp(wanted.Y, area.Y, area.Y + area.Height - height);
        return new WindowRect(x, y, width, height);
    }

    /// <summary>The first start's window, centred in the work area and no larger than it.</summary>
    public static WindowRect DefaultIn(WindowRect area, double scale)
    {
        int width = Math.Min(ToPixels(DefaultWidth, scale), area.Width);
        int height = Math.Min(ToPixels(DefaultHeight, scale), area.Height);
        return new WindowRect(area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
    }

    /// <summary>A scale of zero or less reads as 100%, so nothing divides by zero.</summary>
    private static double Safe(double scale) => scale > 0 ? scale : 1;
}
