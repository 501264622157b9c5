namespace Galvabex.App.Shell;

/// <summary>The two columns and their widths for one window width.</summary>
public readonly record struct ColumnWidths(double Rail, double Content);

/// <summary>How the window is split into the rail and the content column. The rail is the narrower of 72 and the
/// window, and never negative; the content takes the rest, never negative.</summary>
public static class ColumnLayout
{
    public static ColumnWidths Measure(double windowWidth)
    {
        var rail = RailWidthOf(windowWidth);
        // A width of 50 gives a rail of 50 and content of 0. A width of 300 gives 72 and 228. A
        // negative width gives 0 and 0.
        return new ColumnWidths(rail, Math.Max(0, windowWidth - rail));
    }

    private static double RailWidthOf(double windowWidth) => Math.Min(72, Math.Max(0, windowWidth));
}
