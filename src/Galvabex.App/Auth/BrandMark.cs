using System;
using System.IO;

namespace Galvabex.App.Auth;

/// <summary>
/// Where the application's own logo and icon are, next to the executable.
/// </summary>
public static class BrandMark
{
    /// <summary>Where the files live next to the executable.</summary>
    public const string Folder = "Assets";

    /// <summary>
    /// The logo.
    /// </summary>
    public const string LogoFile = "logo.png";

    /// <summary>
    /// The executable's icon.
    /// </summary>
    public const string IconFile = "Galvabex.ico";

    /// <summary>Where the logo is, given the directory the executable is in.</summary>
    public static string LogoPathIn(string baseDirectory) => PathIn(baseDirectory, LogoFile);

    /// <summary>Where <see cref="IconFile"/> is, given the directory the executable is in.</summary>
    public static string IconPathIn(string baseDirectory) => PathIn(baseDirectory, IconFile);

    /// <summary>
    /// Where the logo is, or null where it's missing — beside the executable unless another
    /// directory is given.
    /// </summary>
    public static string? Locate(string? baseDirectory = null) => Find(LogoFile, baseDirectory);

    /// <summary>Where the executable's own icon is — see <see cref="Locate"/>.</summary>
    public static string? LocateIcon(string? baseDirectory = null) => Find(IconFile, baseDirectory);

    /// <summary>The two paths' one string operation — see <see cref="LogoPathIn"/>.</summary>
    private static string PathIn(string baseDirectory, string file)
    {
        // Thrown here rather than inside Path.Combine, so the public paths fail on null with the
        // argument named.
        ArgumentNullException.ThrowIfNull(baseDirectory);
        return Path.Combine(baseDirectory, Folder, file);
    }

    /// <summary>The candidates' one existence check — see <see cref="Locate"/>.</summary>
    private static string? Find(string file, string? baseDirectory)
    {
        try
        {
            // Null means the directory the running application was loaded from.
            var path = PathIn(baseDirectory ?? AppContext.BaseDirectory, file);
            return File.Exists(path) ? path : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A bad or unreadable path counts the same as a missing file: null, never an exception
            // to the caller.
            return null;
        }
    }
}
