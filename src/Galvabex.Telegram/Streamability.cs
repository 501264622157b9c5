namespace Galvabex.Telegram;

/// <summary>TDLib's full streamability answer.</summary>
public enum Streamability
{
    /// <summary>TDLib has not yet resolved the remote document.</summary>
    Unknown,
    /// <summary>TDLib reported the document as streamable.</summary>
    Yes,
    /// <summary>TDLib reported the document as not streamable.</summary>
    No,
}
