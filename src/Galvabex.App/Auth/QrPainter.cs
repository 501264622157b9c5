using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Net.Codecrete.QrCodeGenerator;
using Windows.Foundation;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace Galvabex.App.Auth;

/// <summary>
/// How a code is to be drawn, as numbers: the whole plate, the code inside it, and the modules of
/// the code itself.
/// </summary>
public readonly record struct QrLayout(int Modules, double ModuleSize, double CodeSize, double PlateSize, double QuietZone)
{
    /// <summary>False for an empty layout: the link would not encode, and nothing is to be drawn.</summary>
    public bool IsEmpty => Modules <= 0;
}

/// <summary>
/// Turns a link into the code a phone camera reads, as vectors rather than pixels: one merged path
/// per code, sharp at every size and on every display density, and no image asset to look up or to
/// lose. Medium correction is what leaves the scanner room when the plate is dark and small on a
/// busy tablet screen.
/// </summary>
public static class QrPainter
{
    /// <summary>
    /// The floor under the module size. Below one device pixel the anti-aliasing owns the code and a
    /// camera stops finding it: if the plate cannot carry the code at this size, its frame grows.
    /// </summary>
    public const double MinimumModuleSize = 1;

    /// <summary>
    /// The quiet zone the standard wants, in modules. It is a floor, not a cap: where the module
    /// floor would otherwise leave less than this, the frame grows instead, because a frame drawn
    /// inside the code's own margin is no frame at all. A code large enough that four modules is the
    /// larger frame simply has four.
    /// </summary>
    public const double QuietModules = 4;

    /// <summary>How many modules the link's code spans, or zero when the link does not encode.</summary>
    public static int ModulesOf(string link) => Encode(link)?.Size ?? 0;

    /// <summary>
    /// Works out how the plate is to be drawn within the size offered: every module exactly the same
    /// size, because a code drawn over an antialiased pixel boundary is a code a camera cannot read,
    /// and a frame always at least <paramref name="quietZone"/> deep, growing with the code rather
    /// than outgrowing it the way a frame fixed at four modules would once the floor binds.
    /// </summary>
    public static QrLayout Measure(int modules, double maxPlateSize, double quietZone)
    {
        // A negative quiet zone is clamped to zero so the plate never shrinks inside the code.
        var floor = Math.Max(0, quietZone);
        if (modules <= 0)
            return new QrLayout(0, 0, 0, 0, floor);

        // The frame tracks the module: it is the larger of the given floor and four modules.
        static double ZoneFor(double moduleSize, double floor) => Math.Max(floor, QuietModules * moduleSize);

        var best = MinimumModuleSize;
        // Whole module sizes only, so every module edge lands on the same pixel grid. Example: 33
        // modules in 180 with a floor of 12 gives module 4, frame 16, plate 164; module 5 would
        // need 165 + 40 = 205.
        for (var module = MinimumModuleSize; module <= maxPlateSize; module++)
        {
            if (module * modules + 2 * ZoneFor(module, floor) > maxPlateSize)
                break;

            // If even one unit does not fit, best stays at the floor and the plate comes out
            // larger than offered.
            best = module;
        }

        var zone = ZoneFor(best, floor);
        var code = best * modules;
        // The frame is worked out again for the chosen module, since it may grow with it.
        return new QrLayout(modules, best, code, code + 2 * zone, zone);
    }

    /// <summary>
    /// Builds the whole square plate (code plus its quiet zone) the link encodes into, or null when
    /// the link does not encode.
    /// </summary>
    public static FrameworkElement? Plate(string link, double maxPlateSize, double quietZone)
    {
        var code = Encode(link);
        if (code is null)
            return null;

        var layout   = Measure(code.Size, maxPlateSize, quietZone);
        var drawn    = new Path { Data = RunsOf(code, layout.ModuleSize), Fill = new SolidColorBrush(Palette.Day.WindowFg) };
        drawn.Width  = layout.CodeSize;
        drawn.Height = layout.CodeSize;

        return new Border
        {
            Width        = layout.PlateSize,
            Height       = layout.PlateSize,
            Background   = new SolidColorBrush(Palette.Day.WindowBg),
            CornerRadius = new CornerRadius(4),
            Padding      = new Thickness(layout.QuietZone),
            Child        = drawn,
        };
    }

    /// <summary>
    /// Each horizontal run of dark modules becomes one rectangle, in a single path, rather than one
    /// shape per module.
    /// </summary>
    private static Geometry RunsOf(QrCode code, double moduleSize)
    {
        var group = new GeometryGroup();
        for (var row = 0; row < code.Size; row++)
        {
            int start = -1;
            // Running one past the last column closes a run that reaches the right edge.
            for (var column = 0; column <= code.Size; column++)
            {
                // GetModule takes x first, so the column is the first argument.
                var dark = column < code.Size && code.GetModule(column, row);
                if (dark && start < 0)
                    start = column;
                else if (!dark && start >= 0)
                {
                    group.Children.Add(new RectangleGeometry { Rect = new Rect(start * moduleSize, row * moduleSize, (column - start) * moduleSize, moduleSize) });
                    start = -1;
                }
            }
        }

        return group;
    }

    /// <summary>Medium correction, or null when the link is empty or too long to encode.</summary>
    private static QrCode? Encode(string? link)
    {
        if (string.IsNullOrEmpty(link))
            return null;

        try
        {
            return QrCode.EncodeText(link, QrCode.Ecc.Medium);
        }
        catch (DataTooLongException)
        {
            return null;
        }
    }
}
