namespace Galvabex.Telegram;

/// <summary>
/// A chat just opened may answer with an empty page while TDLib is still fetching its history;
/// this is how long it is given before an empty page is believed.
/// </summary>
public static class ColdCache
{
    /// <summary>Settable by tests, whose stand-in has no cold cache to wait out.</summary>
    public static TimeSpan Settle { get; internal set; } = TimeSpan.FromMilliseconds(500);
}
