using System;

namespace Galvabex.App.Sync;

/// <summary>
/// A read-out of how the current download pass has gone so far. Settled is the
/// columns that no longer move — downloaded, already there, or given up on — and
/// Total is the whole pass. The difference is what is somewhere between the two.
/// </summary>
/// <param name="Halt">
/// How the walk came to be standing still, so the read-out can show a chosen pause as one.
/// </param>
/// <param name="Running">The pass has begun and is not yet over.</param>
public readonly record struct DownloadSummary(int Total, int Done, int Skipped, int Failed, int Working, DownloadHalt Halt = DownloadHalt.None, bool Running = false)
{
    /// <summary>
    /// The columns the walk has settled on, whatever it has settled into — not
    /// only what it has downloaded.
    /// </summary>
    public int Settled => Done + Skipped + Failed;

    /// <summary>The walk is on its feet and something remains for it to settle.</summary>
    public bool IsBusy => Running && Halt == DownloadHalt.None && Total > 0 && Settled < Total;

    /// <summary>Standing still on the user's word, with everything it was left standing on.</summary>
    public bool IsPaused => Halt == DownloadHalt.Paused && Total > 0 && Settled < Total;

    /// <summary>
    /// The pass is not running and was not halted, yet not everything it was
    /// given has been settled.
    /// </summary>
    public bool EndedShort => !Running && Halt == DownloadHalt.None && Total > 0 && Settled < Total;

    /// <summary>How far along, 0 to 1, for whatever is filling it.</summary>
    public double Fraction => Total > 0 ? Math.Clamp((double)Settled / Total, 0, 1) : 0;
}

/// <summary>How a download pass came to stand still, when the user stood it still.</summary>
public enum DownloadHalt
{
    /// <summary>Not halted: running, or ended on its own.</summary>
    None,

    /// <summary>Paused, to be carried on.</summary>
    Paused,

    /// <summary>Stopped for good.</summary>
    Stopped,
}
