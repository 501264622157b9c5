namespace Galvabex.App.Sync;

/// <summary>
/// <para>
/// What to do about a change in whether there is anything to sync: start a
/// run, let a running one carry on, or do nothing.
/// </para>
/// <para>
/// Paused ranks above on: turning automatic sync on while a pause is held
/// does not start a run.
/// </para>
/// </summary>
public static class AutoSync
{
    /// <summary>
    /// A short wait, long enough to be sure a run will still mean what it
    /// was started for.
    /// </summary>
    public static readonly TimeSpan Settle = TimeSpan.FromSeconds(3);

    /// <summary>Whether to start a run now, after the running one, or not at all.</summary>
    public static AutoSyncStep Decide(bool on, bool folder, bool channel, bool running, bool paused)
    {
        // A pause is checked with the rest, so it stops a start whatever else holds.
        if (!on || !folder || !channel || paused) return AutoSyncStep.Nothing;
        // A run already going is never started over; the change is kept for after it ends.
        return running ? AutoSyncStep.Later : AutoSyncStep.Start;
    }
}

/// <summary>What <see cref="AutoSync.Decide"/> says to do.</summary>
public enum AutoSyncStep
{
    /// <summary>No run now, and none owed.</summary>
    Nothing,

    /// <summary>Start a run now.</summary>
    Start,

    /// <summary>Let the running one finish, then run again.</summary>
    Later,
}
