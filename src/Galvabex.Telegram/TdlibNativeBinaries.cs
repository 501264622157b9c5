/*
 * Verifies native runtime files on disk against SHA-256 hashes listed in an embedded manifest
 * resource. The manifest is parsed once, on first access to Manifest, into a case-insensitive map
 * from forward-slash paths to lower-case hex hashes. FindMismatches walks that map, keeps only
 * entries under the requested prefixes, hashes each matching file, and returns one text line per
 * file that is missing or differs. CurrentRuntimePrefix builds a prefix in the manifest's own path
 * form, such as "runtimes/win-x64/native/", for use as a filter.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Galvabex.Telegram;

/// <summary>
/// Integrity of the native <c>tdjson</c> runtime, checked against an embedded
/// SHA-256 manifest.
/// </summary>
public static class TdlibNativeBinaries
{
    private const string ManifestResourceName = "tdlib-native.sha256";

    /// <summary>Resource-relative path → lower-case SHA-256.</summary>
    public static IReadOnlyDictionary<string, string> Manifest => LazyManifest.Value;

    /// <summary>
    /// Files under <paramref name="baseDirectory"/> whose present bytes do not
    /// match the manifest, considering only manifest entries under
    /// <paramref name="requiredPrefixes"/> (when supplied). Every considered
    /// entry must be present and match; a file not found at its relative path
    /// is also looked for directly in <paramref name="baseDirectory"/>.
    /// </summary>
    public static IReadOnlyList<string> FindMismatches(
        string baseDirectory,
        IEnumerable<string>? requiredPrefixes = null)
    {
        ArgumentNullException.ThrowIfNull(baseDirectory);

        // Materialised once so each entry's check does not re-enumerate the caller's sequence.
        // Null means no filtering at all, while an empty sequence filters out every entry and
        // yields no mismatches.
        var required = requiredPrefixes?.ToArray();
        var mismatches = new List<string>();
        foreach (var (relativePath, expected) in Manifest)
        {
            if (required is not null &&
                !required.Any(p => relativePath.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Manifest keys use '/', so it is swapped for the platform separator before the key is
            // joined to the base directory.
            var full = Path.Combine(baseDirectory, relativePath.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(full))
            {
                // Falls back to a flat layout, so "runtimes/win-x64/native/tdjson.dll" is also
                // looked for as "tdjson.dll" directly in the base directory.
                full = Path.Combine(baseDirectory, Path.GetFileName(relativePath));
            }

            if (!File.Exists(full))
            {
                mismatches.Add(relativePath + ": missing");
                continue;
            }

            var actual = HashFile(full);
            // Both sides are lower-case hex, because HashFile emits lower case and ReadManifest
            // lowers each hash, so an ordinal comparison is enough.
            if (!string.Equals(actual, expected, StringComparison.Ordinal))
            {
                mismatches.Add($"{relativePath}: expected {expected}, found {actual}");
            }
        }

        return mismatches;
    }

    private static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }

    private static IReadOnlyDictionary<string, string> ReadManifest()
    {
        using var stream = typeof(TdlibNativeBinaries).GetTypeInfo().Assembly
            .GetManifestResourceStream(ManifestResourceName)
            ?? throw new InvalidOperationException(
                $"Embedded resource '{ManifestResourceName}' is missing from Galvabex.Telegram.");
        using var reader = new StreamReader(stream);
        var manifest = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        while (reader.ReadLine() is { } line)
        {
            var trimmed = line.Trim();
            // Blank lines and lines starting with '#' are comments; every other line must be a
            // hash, a space, then a path.
            if (trimmed.Length == 0 || trimmed[0] == '#')
            {
                continue;
            }

            var space = trimmed.IndexOf(' ');
            if (space < 0)
            {
                throw new InvalidOperationException("Malformed line in " + ManifestResourceName + ": " + line);
            }

            var hash = trimmed[..space].ToLowerInvariant();
            // Strips extra spaces and a leading '*' marker and turns backslashes into '/', so
            // "*runtimes\win-x64\native\tdjson.dll" becomes "runtimes/win-x64/native/tdjson.dll".
            var path = trimmed[(space + 1)..].TrimStart(' ', '*').Replace('\\', '/');
            // A path listed twice keeps the hash from its later line.
            manifest[path] = hash;
        }

        // An empty manifest would make every check pass with nothing verified, so it is rejected.
        if (manifest.Count == 0)
        {
            throw new InvalidOperationException(ManifestResourceName + " lists no files.");
        }

        return manifest;
    }

    /// <summary>NuGet asset prefix for the running process.</summary>
    public static string CurrentRuntimePrefix => string.Create(
        System.Globalization.CultureInfo.InvariantCulture,
        $"runtimes/win-{(RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64")}/native/");

    /// <summary>
    /// Lazy's default thread-safe mode parses the manifest only once, and it also caches a parse
    /// failure, so later reads rethrow that same failure.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, string>> LazyManifest = new(ReadManifest);
}
