using System.Reflection;
using System.Runtime.InteropServices;
namespace Galvabex.Telegram;

/// <summary>
/// The local half of a TDLib <c>setTdlibParameters</c> request: where TDLib keeps its state and
/// which device it reports to Telegram. The network half — <c>api_id</c> and <c>api_hash</c>, which
/// identify this application build — comes from <see cref="TelegramCredentials"/>.
/// </summary>
public sealed record TelegramAuthOptions
{
    /// <summary>
    /// Where TDLib keeps its database. It holds the session, so it has to survive between runs or
    /// every start needs a fresh sign-in.
    /// </summary>
    public string DatabaseDirectory { get; init; } = GalvabexDirectories.TdlibDatabase;

    /// <summary>Where TDLib leaves the files it downloads.</summary>
    public string FilesDirectory { get; init; } = GalvabexDirectories.Cache;

    /// <summary>The file the database-encryption key lives in, which is not the database itself.</summary>
    public string EncryptionKeyFile { get; init; } = GalvabexDirectories.TdlibEncryptionKeyFile;

    /// <summary>The Telegram credentials sent along with <c>setTdlibParameters</c>.</summary>
    public TelegramCredentials Credentials { get; init; } = TelegramCredentials.Resolve();

    /// <summary>The language code reported to Telegram.</summary>
    public string SystemLanguageCode { get; init; } = "en";

    /// <summary>What a device reports when it signs in; this one appears among the account's sessions like any other.</summary>
    public string DeviceModel { get; init; } = Environment.MachineName;

    /// <summary>What a device reports about its operating system, when it signs in.</summary>
    public string SystemVersion { get; init; } = RuntimeInformation.OSDescription;

    /// <summary>The client version reported when it signs in.</summary>
    public string ApplicationVersion { get; init; } = AssemblyVersion();

    /// <summary>
    /// Turns the informational version into the string reported to Telegram, for example
    /// "1.4.2+abc123" becomes "1.4.2".
    /// </summary>
    private static string AssemblyVersion()
    {
        var informational = typeof(TelegramAuthOptions).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // A build with no informational version still needs a non-empty version to report, so it
        // falls back to "0.0.0".
        if (string.IsNullOrEmpty(informational))
        {
            return "0.0.0";
        }

        // The build metadata after the "+" marker is not part of the version.
        var plus = informational.IndexOf('+', StringComparison.Ordinal);
        // Only the first "+" counts; a version with no "+" at all is returned unchanged.
        return plus >= 0 ? informational[..plus] : informational;
    }
}
