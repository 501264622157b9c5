namespace Galvabex.Telegram;

/// <summary>How a resilient history walk ended.</summary>
public enum WalkOutcome
{
    /// <summary>The walk ran out of history to read.</summary>
    Exhausted = 0,
    /// <summary>The walk reached the caller's cursor.</summary>
    ReachedCursor = 1,
    /// <summary>The walk stopped short on a failure; completeness is not claimed.</summary>
    Failed = 2,
}
