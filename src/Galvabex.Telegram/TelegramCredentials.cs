using System.Reflection;
using System.Globalization;
using System.Text;

namespace Galvabex.Telegram;

/// <summary>
/// The Telegram <c>api_id</c> and <c>api_hash</c> that identify this application during
/// <c>setTdlibParameters</c>, resolved from the environment, which wins over the pair this assembly
/// was built with.
/// </summary>
/// <remarks>
/// A build stores its pair masked in the assembly's metadata. <c>GALVABEX_TELEGRAM_API_ID</c> and
/// <c>GALVABEX_TELEGRAM_API_HASH</c> supply a different pair without a rebuild.
/// </remarks>
public sealed class TelegramCredentials
{
    /// <summary>The numeric half of the pair, exactly as it is handed to TDLib.</summary>
    public int ApiId { get; }

    /// <summary>The string half of the pair.</summary>
    public string ApiHash { get; }

    /// <summary>Whether either half is absent — in which case TDLib cannot start a session.</summary>
    public bool IsMissing => ApiId == 0 || ApiHash.Length == 0;

    /// <summary>What to tell the user when <see cref="IsMissing"/>, rather than surfacing a TDLib error.</summary>
    public static string MissingMessage =>
        $"Telegram api_id/api_hash are missing. Put them in secrets.properties at the repository root " +
        $"(copy secrets.properties.example) and rebuild, or set the {ApiIdVariable} and " +
        $"{ApiHashVariable} environment variables. A pair comes from https://my.telegram.org.";

    /// <summary>The credentials in effect: the environment when it supplies a pair, otherwise the build's.</summary>
    /// <remarks>Resolved once for the process.</remarks>
    public static TelegramCredentials Resolve() => LazyResolved.Value;

    /// <summary>Credentials given explicitly, for a caller that already holds a pair and does not want resolution at all.</summary>
    public static TelegramCredentials Of(int apiId, string apiHash) =>
        new(apiId, apiHash ?? throw new ArgumentNullException(nameof(apiHash)));

    /// <summary>
    /// ExecutionAndPublication runs ResolveCore only once, even when first used from several
    /// threads at the same time.
    /// </summary>
    private static readonly Lazy<TelegramCredentials> LazyResolved = new(ResolveCore, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>The environment variable that supplies the api_id.</summary>
    public const string ApiIdVariable = "GALVABEX_TELEGRAM_API_ID";

    /// <summary>See <see cref="ApiIdVariable"/>.</summary>
    public const string ApiHashVariable = "GALVABEX_TELEGRAM_API_HASH";

    // The UTF-8 bytes of this value are XORed, cycling by length, with the base64-decoded stored values.
    internal const string MaskKey = "com.evsalio.galvabex";

    // A fixed sentinel, masked exactly like a credential and never an account secret.
    internal const string ProbePlaintext = "galvabex-mask-probe";

    /// <summary>Assembly metadata names read by <see cref="Metadata"/> for <see cref="Resolve"/>.</summary>
    internal const string ApiIdMetadataKey = "TelegramApiIdMasked";

    internal const string ApiHashMetadataKey = "TelegramApiHashMasked";

    internal const string ProbeMetadataKey = "TelegramMaskProbe";

    private TelegramCredentials(int apiId, string apiHash)
    {
        ApiId = apiId;
        ApiHash = apiHash;
    }

    /// <summary>Recovers one masked value. An empty stored string means "not built with one", and not an error.</summary>
    internal static string Reveal(string? masked)
    {
        // Null and empty both mean the build stored no value, which makes IsMissing true further
        // on.
        if (string.IsNullOrEmpty(masked))
        {
            return string.Empty;
        }

        byte[] maskedBytes;
        try
        {
            maskedBytes = Convert.FromBase64String(masked);
        }
        catch (FormatException exception)
        {
            // A malformed stored value is a build error, not a missing value, so it throws instead
            // of returning empty.
            throw new InvalidOperationException(
                "The masked Telegram credentials in this assembly are not valid base64; the MaskTelegramCredentials task in Galvabex.Telegram.csproj is what wrote them.",
                exception);
        }

        var keyBytes = Encoding.UTF8.GetBytes(MaskKey);
        var recovered = new byte[maskedBytes.Length];
        for (var i = 0; i < maskedBytes.Length; i++)
        {
            // The key repeats for values longer than itself: byte i uses key byte i modulo the
            // key's length.
            recovered[i] = (byte)(maskedBytes[i] ^ keyBytes[i % keyBytes.Length]);
        }

        return Encoding.UTF8.GetString(recovered);
    }

    /// <summary>One metadata attribute of this assembly, or null when none was emitted.</summary>
    internal static string? Metadata(string key) =>
        typeof(TelegramCredentials).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => string.Equals(a.Key, key, StringComparison.Ordinal))?.Value;

    /// <summary>
    /// The environment is read first; the stored pair is used only when the environment does not
    /// supply both halves.
    /// </summary>
    private static TelegramCredentials ResolveCore() =>
        FromEnvironment(Environment.GetEnvironmentVariable) ?? new TelegramCredentials(
            ParseApiId(Reveal(Metadata(ApiIdMetadataKey))),
            Reveal(Metadata(ApiHashMetadataKey)));

    /// <summary>The environment's pair, or null when either half is absent.</summary>
    /// <remarks>
    /// Half a pair is treated as no pair at all, so the two halves never come from two different
    /// sources.
    /// </remarks>
    internal static TelegramCredentials? FromEnvironment(Func<string, string?> readVariable)
    {
        ArgumentNullException.ThrowIfNull(readVariable);

        var hash = readVariable(ApiHashVariable);
        // Both halves are required; one without the other falls back to the whole stored pair.
        var idText = readVariable(ApiIdVariable);
        return string.IsNullOrWhiteSpace(hash) || string.IsNullOrWhiteSpace(idText)
            ? null
            : new TelegramCredentials(ParseApiId(idText.Trim()), hash.Trim());
    }

    /// <summary>
    /// NumberStyles.None rejects signs, spaces and separators, so "-5" or "1,000" give 0, which
    /// makes IsMissing true; values above int.MaxValue also give 0.
    /// </summary>
    private static int ParseApiId(string? text) =>
        // Anything that is not a plain non-negative number is treated as absent.
        int.TryParse(text, NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : 0;
}
