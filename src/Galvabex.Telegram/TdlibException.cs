namespace Galvabex.Telegram;

/// <summary>
/// A negative response from TDLib.
/// </summary>
public sealed partial class TdlibException : Exception
{
    /// <summary>
    /// When this constructor is used, Code stays 0, so a `Code == 404` filter never matches an
    /// exception built this way.
    /// </summary>
    public TdlibException()
        : this(0, string.Empty)
    {
    }

    public TdlibException(string message)
        : this(0, message)
    {
    }

    public TdlibException(int code, string message)
        : base(message)
    {
        Code = code;
        ErrorMessage = message;
    }

    /// <summary>The TDLib error text.</summary>
    public string ErrorMessage { get; } = string.Empty;

    public TdlibException(string message, Exception innerException)
        : base(message, innerException)
    {
        // ErrorMessage mirrors the exception message, and Code keeps its default of 0.
        ErrorMessage = message;
    }

    /// <summary>TDLib error code (may be zero when unavailable).</summary>
    public int Code { get; }
}
