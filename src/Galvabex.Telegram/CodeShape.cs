namespace Galvabex.Telegram;

/// <summary>The shape of a verification code.</summary>
public enum CodeShape
{
    /// <summary>Numeric code such as 12345.</summary>
    Digits,
    /// <summary>A single token such as godfish.</summary>
    Word,
    /// <summary>More than one token.</summary>
    Phrase,
}
