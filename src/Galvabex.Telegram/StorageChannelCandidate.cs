namespace Galvabex.Telegram;

/// <summary>
/// A supergroup the <see cref="StorageChannelFinder"/> examined: how many of its recent messages
/// it sampled, how many of those it recognised as Galvabex uploads, and whether this account
/// created it.
/// </summary>
public sealed record StorageChannelCandidate(long ChatId, string Title, int Sampled, int Recognised, bool IsOwnedByThisAccount)
{
    /// <summary>The share of the sample that was recognised, from 0 to 1.</summary>
    public double Confidence => Sampled > 0 ? (double)Recognised / Sampled : 0;

    /// <summary>
    /// A channel of this account's own in which every sampled message is ours: one that can be
    /// taken without asking.
    /// </summary>
    public bool IsUnmistakable => IsOwnedByThisAccount && Recognised > 0 && Recognised == Sampled;
}
