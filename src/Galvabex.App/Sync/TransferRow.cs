using Galvabex.Mirror;

namespace Galvabex.App.Sync;

/// <summary>
/// One transfer, ready to show: its stage, its size, and - where the figures
/// can be read - how far it has got as a fraction.
/// </summary>
/// <remarks>
/// <para>
/// The window binds these straight from its XAML, so the fraction is worked
/// out here, where the arithmetic can be tested.
/// </para>
/// <para>
/// <b>What the fraction means</b>: what has been downloaded over the file's
/// size, clamped between nothing and all of it, and only while the file is
/// downloading and both figures are known.
/// </para>
/// </remarks>
public sealed record TransferRow(string Id, string FileName, long? Size, TransferState State, long? Downloaded = null)
{
    /// <summary>
    /// Why a transfer has failed, in words for the person who has to deal
    /// with it; <c>null</c> when there is nothing to say.
    /// </summary>
    public string? Reason { get; init; }

    /// <summary>What is in over the file's size, clamped and defined only mid-download.</summary>
    public double? Fraction =>
        State == TransferState.Downloading && Downloaded is { } wrote && Size is { } full && full > 0
            ? Math.Clamp((double)wrote / full, 0d, 1d)
            : null;
}
