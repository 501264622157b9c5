using System;

namespace Galvabex.App.Auth;

/// <summary>
/// The intro column's vertical arithmetic, kept outside the drawing code so it
/// stays testable.
/// </summary>
public static class IntroColumn
{
    public const double NeededHeight = 482;

    public const double ButtonTop = 302;

    public const double CoverTop = 94;

    public const double CoverArtHeight = 121;

    public const double NotesHeight = 84;

    /// <summary>
    /// The top of the flow area: centred when the window can hold it, pinned to
    /// the 76 pixel inset when it cannot.
    /// </summary>
    public static double TopFor(double surfaceHeight) => Math.Max((surfaceHeight - 406) / 2, 76);

    /// <summary>Where the column ends.</summary>
    public static double ExtentOn(double surfaceHeight) => TopFor(surfaceHeight) + 406;

    /// <summary>Whether the column is taller than the surface, so the flow area has somewhere to scroll to.</summary>
    public static bool Scrolls(double surfaceHeight) => ExtentOn(surfaceHeight) > surfaceHeight;
}
