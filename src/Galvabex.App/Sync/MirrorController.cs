using System.Data.Common;
using Galvabex.App.Localisation;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Mirror;

namespace Galvabex.App.Sync;

/// <summary>
/// Owns the local mirror: where it lives, whether the catalogue says anything,
/// and the pass that brings the two together.
/// </summary>
/// <remarks>
/// <para>
/// <b>Concurrency.</b> <see cref="FillAsync"/> may be called many times — the
/// settings page's button, account switch, login or unlock — and a second pass
/// overlapping the first would plan from the same copy of the index and then
/// double its bookkeeping. It is made
/// single-flight here, where the pass is driven, rather than in the engine.
/// </para>
/// </remarks>
public sealed class MirrorController : IDisposable
{
    /// <summary>Settings key for the chosen folder.</summary>
    public const string RootKey = "mirror_root";

    /// <summary>Settings key for whether new media arrives on its own.</summary>
    public const string AutoSyncKey = "mirror_auto_sync";

    /// <summary>
    /// Milliseconds between two <see cref="Progressed"/> beats for one entry.
    /// </summary>
    public const long ProgressInterval = 100L;

    private readonly GalvabexDatabase _db;
    private readonly string _indexPath;
    private readonly Func<IChannelReader?> _channel;
    private readonly CancellationTokenSource _stopping = new();

    // How to say what we last said, and whether a pass was running — so that it
    // can be said again to a view that was not listening.
    private Func<string?>? _saying;
    private bool _working;

    private MirrorDatabase? _index;
    private string? _root;
    private bool _running;
    private bool _disposed;

    // Reset at the start of each fill and incremented per run, so a busy start
    // announces itself as first only once.
    private int _announced;

    /// <summary>
    ///  Initialises a new instance, which will begin with the default attributes.
    /// </summary>
    /// <param name="db">The account database, naming what the catalogue says.</param>
    /// <param name="indexPath">Where the mirror keeps its own database.</param>
    /// <param name="channel">Who is talking to Telegram, now — absent when signed out.</param>
    /// <exception cref="ArgumentException">When a string is wrong.</exception>
    /// <exception cref="ArgumentNullException">When a value is missing.</exception>
    public MirrorController(GalvabexDatabase db, string indexPath, Func<IChannelReader?> channel)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(indexPath);
        ArgumentNullException.ThrowIfNull(db);
        ArgumentNullException.ThrowIfNull(channel);

        _db = db;
        _indexPath = indexPath;
        _channel = channel;
    }

    /// <summary>
    /// Tells the page what the mirror is doing, and whether a pass is running.
    /// </summary>
    public event EventHandler<MirrorStatus>? StatusChanged;

    /// <summary>
    /// Carries the announcement of a run beginning, so that a busy start announces itself.
    /// </summary>
    public event EventHandler<MirrorPassStart>? PassBeginning;

    /// <summary>
    /// Carries each transfer step, raised on the pass's thread.
    /// </summary>
    public event EventHandler<TransferStep>? Transferred;

    /// <summary>
    /// Carries the bytes downloaded so far for an entry, at most one beat per
    /// entry per <see cref="ProgressInterval"/>.
    /// </summary>
    public event EventHandler<TransferProgress>? Progressed;

    /// <summary>
    /// The entries the last fill held back, there for the next window's opening.
    /// </summary>
    public IReadOnlyList<string> HeldBack { get; private set; } = Array.Empty<string>();

    /// <summary>The chosen folder, or <see langword="null"/> when there is none.</summary>
    /// <value>The full path of the folder, or <see langword="null"/>.</value>
    public string? Root { get => _root; }

    /// <summary>Whether new media arrives on its own.</summary>
    /// <value>A <see cref="bool" /> value.</value>
    public bool AutoSync { get; private set; }

    /// <summary>
    /// What cloud service, if any, manages the mirror folder. Detected from the
    /// folder's path alone — it never reads the folder's contents, so evicted
    /// files are not recalled.
    /// </summary>
    /// <value>What was detected for the current folder; unset until a folder is used.</value>
    public CloudSyncRoot Cloud { get; private set; }

    /// <summary>
    /// Reads the auto-sync choice and the chosen folder from the account database.
    /// </summary>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>A task representing the result.</returns>
    public async Task RestoreAsync(CancellationToken cancellationToken = default)
    {
        // A missing setting and a stored zero both mean off; any other number means on.
        AutoSync = (await _db.Settings.GetInt64Async(AutoSyncKey, cancellationToken).ConfigureAwait(false)) is not (null or 0L);

        string? root = await _db.Settings.GetAsync(RootKey, cancellationToken).ConfigureAwait(false);

        // A blank stored folder is ignored, leaving the mirror without a root rather than
        // resolving the working directory.
        if (!string.IsNullOrWhiteSpace(root))
        {
            await UseAsync(root!, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Applies a consented auto-sync choice.
    /// </summary>
    /// <param name="on">When new media should arrive on its own.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>A task representing the result.</returns>
    public async Task SetAutoSyncAsync(bool on, CancellationToken cancellationToken = default)
    {
        if (_disposed)
        {
            return;
        }

        AutoSync = on;
        await _db.Settings.SetInt64Async(AutoSyncKey, on ? 1L : 0L, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Makes this folder the mirror, opening its database.
    /// </summary>
    /// <param name="root">The folder the grid will open.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>A task representing the result.</returns>
    /// <exception cref="ArgumentException">When a string is wrong.</exception>
    public async Task UseAsync(string root, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        if (_disposed)
        {
            return;
        }

        // The full path is the key in every placement, so a folder is
        // always stored as it is spelled now.
        string full = Path.GetFullPath(root);

        MirrorDatabase opened;

        try
        {
            opened = await MirrorDatabase.OpenAsync(_indexPath, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is InvalidOperationException or IOException or DbException)
        {
            // On a failed open the root, index and stored setting are left unchanged.
            Report(() => Strings.Of(Text.MirrorIndexWillNotOpen), working: false);
            return;
        }

        // The old index is swapped out only after the new one opened, so a failed open leaves the
        // previous folder and index in use.
        _root = full;
        Cloud = new CloudRootDetector().Detect(_root);
        _index?.Dispose();
        _index = opened;

        await _db.Settings.SetAsync(RootKey, _root, cancellationToken).ConfigureAwait(false);

        // When the folder is inside a cloud root, the status says so.
        CloudSyncRoot cloud = Cloud;
        Report(() => cloud.IsInsideSyncRoot
            ? Strings.Format(Text.MirrorInsideCloudStatus, cloud.Provider ?? Strings.Of(Text.ACloudFolder))
            : Strings.Of(Text.MirrorReady),
            working: false);
    }

    /// <summary>How many entries are in each state — the settings page's counts.</summary>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>A dictionary keyed on <see cref="MirrorState"/>.</returns>
    public async Task<IReadOnlyDictionary<MirrorState, int>> CountsAsync(CancellationToken cancellationToken = default)
        => _index is null ? new Dictionary<MirrorState, int>() : await _index.Entries.CountByStateAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// All placements, for the grid's caption and each cell's.
    /// </summary>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>The placements in finding order.</returns>
    public async Task<IReadOnlyList<MirrorPlacement>> PlacementsAsync(CancellationToken cancellationToken = default)
        => _index is null ? Array.Empty<MirrorPlacement>() : await _index.Entries.AllPlacementsAsync(cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The mirror state of each of these entries, without a file to hand.
    /// </summary>
    /// <param name="ids">The grid's page.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>The states of those the index holds; empty when there is no index.</returns>
    public async Task<IReadOnlyDictionary<string, MirrorState>> StatesAsync(IReadOnlyCollection<string> ids, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);
        var states = new Dictionary<string, MirrorState>(StringComparer.Ordinal);

        // An empty selection or no index gives an empty map rather than a query.
        if (_index is null || ids.Count == 0)
        {
            return states;
        }

        var wanted = new HashSet<string>(ids, StringComparer.Ordinal);

        // Every placement is read and filtered in memory, so the cost grows with the whole index,
        // not with the size of the page asked for.
        foreach (MirrorPlacement placement in await _index.Entries.AllPlacementsAsync(cancellationToken).ConfigureAwait(false))
        {
            if (wanted.Contains(placement.Id))
            {
                states[placement.Id] = placement.State;
            }
        }

        return states;
    }

    /// <summary>
    /// The Gallery's copy of an entry, when the mirror has one and the mirror is
    /// open — absolute, and known to lie inside the mirror.
    /// </summary>
    /// <remarks>
    /// This is the only road from an id to a path in either direction, so the
    /// check that a path derived from the catalogue has not crossed the mirror's
    /// edge lives here and nowhere else.
    /// </remarks>
    /// <param name="id">The catalogue's identity.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>The path, or <see langword="null"/> — never a path that is not there.</returns>
    public async Task<string?> FileOfAsync(string id, CancellationToken cancellationToken = default)
    {
        if (_index is null || _root is null)
        {
            return null;
        }

        MirrorEntry? entry = await _index.Entries.FindByIdAsync(id, cancellationToken).ConfigureAwait(false);

        // Only Mirrored entries with a non-empty relative path can map to a file; every other state
        // returns null.
        if (entry is not { State: MirrorState.Mirrored, RelativePath.Length: > 0 })
        {
            return null;
        }

        // Normalised, then tested, so that `..` cannot carry the path out of the mirror.
        string resolved = Path.GetFullPath(Path.Combine(_root, entry.RelativePath!));

        if (!IsUnder(_root, resolved))
        {
            return null;
        }

        // A row can say Present while the file is gone; checking the disk keeps the promise that
        // the returned path exists.
        return File.Exists(resolved) ? resolved : null;
    }

    /// <summary>Whether a file lies inside a folder — the tested question, not the string one.</summary>
    internal static bool IsUnder(string folder, string path)
    {
        // The separator is appended so that a sibling sharing a prefix, such as "C:\Photos2"
        // against "C:\Photos", is not taken as inside; the comparison ignores case, as Windows
        // paths do.
        string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;

        // The length test rejects the folder itself, so only something strictly inside it counts.
        return path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && path.Length > root.Length;
    }

    /// <summary>
    /// Takes back every refusal that the last fill held back, in one
    /// call for the whole list.
    /// </summary>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>Those whose entry was back on its way.</returns>
    public async Task<int> RewantHeldBackAsync(CancellationToken cancellationToken = default)
    {
        // Nothing to take back when the last fill held nothing back, or when no fill has run since
        // the list was last cleared.
        if (_disposed || _index is null || HeldBack is not { Count: > 0 })
        {
            return 0;
        }

        int taken = await _index.Entries.RewantAtUserRequestAsync(HeldBack, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), cancellationToken).ConfigureAwait(false);

        // The next fill will declare them again if the limit still holds.
        HeldBack = [];

        return taken;
    }

    /// <summary>
    /// Ends an automatic refusal: one call for the whole list,
    /// which stops the next fill declaring it again while the limit still
    /// excludes it.
    /// </summary>
    /// <param name="ids">Those the limit excludes.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>Those whose entry was refused.</returns>
    public async Task<int> WantAsync(IReadOnlyList<string> ids, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        if (_disposed || _index is null || ids.Count == 0)
        {
            return 0;
        }

        // The whole list goes to the index in one call, stamped with a single time in Unix
        // milliseconds.
        return await _index.Entries.UndeclineAtUserRequestAsync(ids, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Moves the local copies of the selected entries to the recycle bin and marks
    /// them declined, so the next fill does not fetch them again.
    /// </summary>
    /// <remarks>
    /// Nothing without a folder and an index — which a window whose mirror never
    /// succeeded does not have, so a stale id cannot cost a database that was never opened.
    /// </remarks>
    /// <param name="ids">An ordered, deduplicated selection.</param>
    /// <param name="progress">Cells reported finished, as ticks.</param>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>How many were asked for, how many went, and how many were left in place.</returns>
    public async Task<FolderRemoval> RemoveFromFolderAsync(IReadOnlyList<string> ids, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        if (_disposed || _index is null || _root is null || ids.Count == 0)
        {
            // The returned totals still report how many were asked for, even when nothing could be
            // done.
            return new FolderRemoval(ids.Count, 0, 0);
        }

        IReadOnlyDictionary<string, MirrorState> states = await StatesAsync(ids, cancellationToken).ConfigureAwait(false);

        // Only where the index holds it — never only where one clone believes it.
        string[] present = [.. ids.Where(id => states.TryGetValue(id, out MirrorState state) && state == MirrorState.Mirrored)];

        var recycled = new RecycleBin();
        var gone = new List<string>(present.Length);
        int left = 0;
        int done = 0;

        foreach (string id in present)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Progress is ticked before the work, so each cell reports once whether it was
            // recycled, missing or left.
            progress?.Report(++done);

            string? path = await FileOfAsync(id, cancellationToken).ConfigureAwait(false);
            if (path is null)
            {
                // Counting a missing file as gone lets it be marked declined, so the next fill
                // does not fetch it back.
                gone.Add(id); // row says so, disk does not — nothing to do, nothing to lose

                continue;
            }

            if ((await recycled.RecycleAtUserRequestAsync(path).ConfigureAwait(false)).IsGone)
            {
                gone.Add(id);
            }
            else
            {
                left++;
            }
        }

        // Declining happens once, after the loop, for all that went; a cancellation part way
        // through throws before this, leaving those already recycled still marked Present.
        if (gone.Count > 0)
        {
            // Declined rather than forgotten, so the next fill does not fetch them again.
            await _index.Entries.MarkDeclinedAsync(gone, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), cancellationToken).ConfigureAwait(false);
        }

        return new FolderRemoval(ids.Count, gone.Count, left);
    }

    /// <summary>
    /// Fills the mirror towards the pool's limit, then reports what it did.
    /// </summary>
    /// <remarks>
    /// <para>Does nothing when there is no folder, no index, no channel, or a pass
    /// is already running. The settings page calls this on open; account switch,
    /// login and unlock call it too, because each fills the pool the policy measures.</para>
    /// </remarks>
    /// <param name="cancellationToken">A signal that this should be aborted.</param>
    /// <returns>The report, or <see langword="null"/> when it did not run.</returns>
    public async Task<MirrorPassReport?> FillAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed || _root is null || _running)
        {
            return null;
        }

        if (_index is null)
        {
            Report(() => Strings.Of(Text.MirrorHasNoIndex), working: false);
            return null;
        }

        IChannelReader? channel = _channel();

        if (channel is null)
        {
            Report(() => Strings.Of(Text.NotConnectedToTelegram), working: false);
            return null;
        }

        _running = true;
        _announced = 0;

        try
        {
            using CancellationTokenSource pass = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stopping.Token);

            var engine = new MirrorEngine(_root, _index, _db.Media, channel);

            MirrorPassReport? report;
            do
            {
                pass.Token.ThrowIfCancellationRequested();

                // A fresh Relay per run gives each run its own throttle, so an entry that was
                // throttled at the end of one run is reported at once in the next.
                report = await engine.RunAsync(progress: new Relay(this), cancellationToken: pass.Token).ConfigureAwait(false);

                // There for the next window's opening.
                HeldBack = report.HeldBack;
                // The status is marked working only when entries remain, so a view that asks again
                // between runs learns a pass is still going.
                Report(() => Describe(report), report.Remaining > 0);
            }
            while (report.Remaining > 0 && report.Published + report.Adopted > 0);

            // Said once more as not working, so that the last word always clears the working flag
            // even when the final run left entries behind.
            Report(() => Describe(report), working: false);

            return report;
        }
        catch (OperationCanceledException)
        {
            Report(() => Strings.Of(Text.MirrorStopped), working: false);
            return null;
        }
        catch (ObjectDisposedException)
        {
            Report(() => Strings.Of(Text.MirrorStopped), working: false);
            return null;
        }
        catch (Exception e)
        {
            // The message is captured now so that saying it again later repeats the same words,
            // not a re-read of the exception.
            string reason = e.Message;
            Report(() => Strings.Format(Text.MirrorFailed, reason), working: false);
            return null;
        }
        finally
        {
            _running = false;
        }
    }

    // The words for what a pass found and did.
    private static string Describe(MirrorPassReport report)
    {
        // The first matching condition wins: an incomplete scan outranks the decline brake, which
        // outranks lack of room, before the counts are described.
        return report.ScanOutcome == ScanOutcome.Incomplete
                 ? Strings.Of(Text.MirrorScanIncomplete)
                 : report.DeclineBrakeTripped
                 ? Strings.Format(Text.MirrorDeclineBrake, report.WouldDecline)
                 : report.FreeSpace == FreeSpaceVerdict.Insufficient
                 ? Strings.Of(Text.MirrorNotEnoughRoom)
                 : report.Remaining > 0
                 ? Strings.Format(Text.MirrorProgress, report.Published, report.Remaining)
                 : Strings.Format(Text.MirrorUpToDate, report.Found);
    }

    // Said once: a view that asks again is not told this.
    private void Report(string text, bool working) => Publish(text, working, null);

    // Remember how to say it, so that a view that asks again can be answered
    // in the words of the moment.
    private void Report(Func<string?> say, bool working) => Publish(say(), working, say);

    /// <summary>
    /// Says again what was last said, for a view that was not listening then.
    /// Does nothing when there is nothing that can be said again.
    /// </summary>
    public void SayAgain()
    {
        if (_saying is { } say)
        {
            Publish(say(), _working, say);
        }
    }

    private void Publish(string? text, bool working, Func<string?>? again)
    {
        // After disposal nothing is published and the remembered words are left unchanged.
        if (_disposed)
        {
            return;
        }
        // A plain string report stores a null way of saying it, so a later SayAgain stays silent
        // rather than repeating stale words.
        _saying = again;
        _working = working;
        StatusChanged?.Invoke(this, new MirrorStatus(text, working));
    }

    /// <summary>
    ///  Releases the resources held by this.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // Cancelling before disposing lets a running pass observe the stop; the index is disposed
        // after, and a pass still using it ends in the ObjectDisposedException branch.
        _stopping.Cancel();
        _stopping.Dispose();
        _index?.Dispose();
        _index = null;
    }

    /// <summary>
    /// Turns the engine's transfer log into the controller's events, raised on
    /// the pass's thread.
    /// </summary>
    private sealed class Relay(MirrorController owner) : ITransferLog
    {
        private readonly MirrorController _owner = owner;

        // One per run, so each run starts with a fresh throttle.
        private readonly ProgressThrottle _throttle = new(ProgressInterval);

        public void Note(TransferStep step)
        {
            if (!_owner._disposed)
            {
                _owner.Transferred?.Invoke(_owner, step);
            }
        }

        public void Beginning(int wanted)
        {
            if (!_owner._disposed)
            {
                // Only the first run of a fill is announced as the first.
                bool first = _owner._announced++ == 0;

                _owner.PassBeginning?.Invoke(_owner, new MirrorPassStart(wanted, first));
            }
        }

        // From the pass's thread; at most one beat per entry per interval.
        public void Progress(string id, long downloaded)
        {
            // The clock is Environment.TickCount64, in milliseconds, matching the interval's unit.
            if (!_owner._disposed && _throttle.Admit(id, Environment.TickCount64))
            {
                _owner.Progressed?.Invoke(_owner, new TransferProgress(id, downloaded));
            }
        }
    }
}

/// <summary>
/// Decides whether a progress beat should be said: only when the entry changes
/// hands, or when at least an interval has passed since the word was given.
/// Extracted so the rule is testable apart from its raising.
/// </summary>
public sealed class ProgressThrottle(long interval)
{
    private readonly long _interval = interval;
    private readonly Lock _gate = new();

    private string? _id;
    private long _at;

    /// <summary>
    /// Whether this beat should be raised — and remembers it when so, which is
    /// the rule: a beat that was not raised does not reset the clock.
    /// </summary>
    /// <param name="id">The entry whose transfer this is.</param>
    /// <param name="now">The current time, in milliseconds.</param>
    /// <returns>A <see cref="bool" /> value.</returns>
    /// <exception cref="ArgumentNullException">When a value is missing.</exception>
    public bool Admit(string id, long now)
    {
        ArgumentNullException.ThrowIfNull(id);

        using (_gate.EnterScope())
        {
            // An entry that differs from the last admitted one is always admitted, so interleaved
            // transfers each get a beat; for example, with an interval of 100, beats for one id at
            // 0, 60 and 120 admit 0 and 120 only, because 60 did not move the clock.
            if (string.Equals(id, _id, StringComparison.Ordinal) && now - _at < _interval)
            {
                return false;
            }

            // Only an admitted beat records its id and time; a refused beat leaves both as they
            // were.
            _id = id;
            _at = now;

            return true;
        }
    }
}

/// <summary>What views say where <see cref="MirrorController"/> is announced.</summary>
/// <param name="Text">What to say in the bar, or <see langword="null"/> for what to remove.</param>
/// <param name="Working">Whether a pass is running now — so that an asking view learns it, not only hears it.</param>
public readonly record struct SyncStatus(string? Text, bool Working);

/// <summary>What a grid page declares so that it can draw placements.</summary>
public sealed record AccountLibrary(GalvabexDatabase Database, string Previews);
