namespace Galvabex.App.Gallery;

/// <summary>
/// When the viewer's chrome may fade: only while a video plays, and never while the pointer or the keyboard is on it.
/// </summary>
public static class ChromeFade
{
    /// <summary>How long a fade out or back in takes.</summary>
    public static TimeSpan Fade { get; } = TimeSpan.FromMilliseconds(200);

    /// <summary>How long without activity before the chrome fades.</summary>
    public static TimeSpan Idle { get; } = TimeSpan.FromSeconds(3);

    /// <summary>Whether the chrome may hide once <see cref="Idle"/> has passed.</summary>
    public static bool Hides(bool playing, bool pointerOnChrome, bool keyboardOnChrome)
        => playing && !pointerOnChrome && !keyboardOnChrome;
}
