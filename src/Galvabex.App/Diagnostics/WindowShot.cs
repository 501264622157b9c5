using System.Globalization;
using System.Runtime.InteropServices.WindowsRuntime;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;

namespace Galvabex.App.Diagnostics;

/// <summary>
/// The command line of a window capture, and the capture. <c>--shot file.png</c> saves the window
/// once it is ready and exits; the other arguments say which data root to use and what to pose.
/// Each is found wherever it stands, with its value after it, so the list may or may not begin
/// with the executable.
/// </summary>
public static class WindowShot
{
    /// <summary>How long the window settles after it is ready, when <c>--delay</c> does not say.</summary>
    public static readonly TimeSpan DefaultDelay = TimeSpan.FromSeconds(1);

    /// <summary>Whether this run is a capture.</summary>
    public static bool Shooting(IReadOnlyList<string> args) => RequestedPath(args) is not null;

    /// <summary><c>--shot file.png</c>: where the capture goes.</summary>
    public static string? RequestedPath(IReadOnlyList<string> args) => Value(args, "--shot");

    /// <summary><c>--session folder</c>: the data root, and TDLib's folder under it.</summary>
    public static string? Session(IReadOnlyList<string> args) => Value(args, "--session");

    /// <summary><c>--delay milliseconds</c>: the wait between ready and capture.</summary>
    public static TimeSpan Delay(IReadOnlyList<string> args) =>
        Number(args, "--delay") is { } milliseconds && milliseconds >= 0 ? TimeSpan.FromMilliseconds(milliseconds) : DefaultDelay;

    /// <summary><c>--library file.db</c>: a library opened with no account.</summary>
    public static string? RehearsalLibrary(IReadOnlyList<string> args) => Value(args, "--library");

    /// <summary><c>--language en|ru|uk</c>: the language, over the stored one.</summary>
    public static Language? RequestedLanguage(IReadOnlyList<string> args) => Languages.Find(Value(args, "--language"));

    /// <summary><c>--step name</c>: the sign-in screen to pose (see <see cref="IntroPose"/>).</summary>
    public static string? Step(IReadOnlyList<string> args) => Value(args, "--step");

    /// <summary><c>--pane name</c>: the pane to open on, as its index.</summary>
    public static int? Pane(IReadOnlyList<string> args) =>
        Enum.TryParse(Value(args, "--pane"), ignoreCase: true, out ShellPane pane) && Enum.IsDefined(pane) ? (int)pane : null;

    /// <summary><c>--transfers</c>: a download posed part-way through.</summary>
    public static bool PosedTransfers(IReadOnlyList<string> args) => Flag(args, "--transfers");

    /// <summary><c>--account</c>: the account pane posed with a sample account.</summary>
    public static bool PosedAccount(IReadOnlyList<string> args) => Flag(args, "--account");

    /// <summary><c>--toast</c>: an announcement posed.</summary>
    public static bool PosedToast(IReadOnlyList<string> args) => Flag(args, "--toast");

    /// <summary><c>--menu</c>: the main menu open.</summary>
    public static bool Menu(IReadOnlyList<string> args) => Flag(args, "--menu");

    /// <summary><c>--box name</c>: a box posed (see <see cref="PosedBox"/>).</summary>
    public static PosedBox? Box(IReadOnlyList<string> args) =>
        Enum.TryParse(Value(args, "--box"), ignoreCase: true, out PosedBox box) && Enum.IsDefined(box) ? box : null;

    /// <summary><c>--select count</c>: that many tiles selected from the first.</summary>
    public static int? Select(IReadOnlyList<string> args) => Number(args, "--select");

    /// <summary><c>--open index</c>: the viewer open at that item.</summary>
    public static int? OpenAt(IReadOnlyList<string> args) => Number(args, "--open");

    /// <summary>Saves what <paramref name="element"/> draws as a PNG at <paramref name="path"/>.</summary>
    public static async Task CaptureAsync(UIElement element, string path)
    {
        var bitmap = new RenderTargetBitmap();
        await bitmap.RenderAsync(element);
        byte[] pixels = (await bitmap.GetPixelsAsync()).ToArray();
        double dpi = 96 * (element.XamlRoot?.RasterizationScale ?? 1);

        string full = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        using var file = File.Create(full);
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, file.AsRandomAccessStream());
        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)bitmap.PixelWidth, (uint)bitmap.PixelHeight, dpi, dpi, pixels);
        await encoder.FlushAsync();
    }

    /// <summary>Whether the flag stands anywhere, in any case.</summary>
    private static bool Flag(IReadOnlyList<string> args, string name) =>
        args.Any(argument => string.Equals(argument, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The argument after the flag's first appearance; null without the flag or a value after it.</summary>
    private static string? Value(IReadOnlyList<string> args, string name)
    {
        for (int i = 0; i < args.Count - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        }
        return null;
    }

    private static int? Number(IReadOnlyList<string> args, string name) =>
        int.TryParse(Value(args, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : null;
}
