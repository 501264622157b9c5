using System;
using System.Collections.Generic;
using Galvabex.Mirror;

namespace Galvabex.App.Sync;

/// <summary>
/// The read-side journal of the current download pass, fed by the mirror's own reports.
/// </summary>
public sealed class DownloadJournal
{
    private readonly List<TransferRow> _log = [];
    private readonly Dictionary<string, int> _where = new(StringComparer.Ordinal);
    private readonly Dictionary<string, TransferState> _fill = new(StringComparer.Ordinal);
    private readonly HashSet<string> _inFlight = new(StringComparer.Ordinal);
    private int _total, _done, _skipped, _failed, _working;
    private DownloadHalt _halt = DownloadHalt.None;
    private bool _running;

    public event EventHandler? Changed;

    /// <summary>
    /// Raised when the byte count on one row moves and nothing else has changed.
    /// </summary>
    public event EventHandler<TransferRow>? Progressed;

    public IReadOnlyList<TransferRow> Rows { get; }

    public DownloadSummary Summary => new(_total, _done, _skipped, _failed, _working, _halt, _running);

    public DownloadJournal()
    {
        Rows = new NewestFirst(_log);
    }

    /// <summary>Starts a pass over a list of this size, resetting the columns.</summary>
    public void Begin(int wanted)
    {
        _halt = DownloadHalt.None;
        _running = true;
        _fill.Clear();

        _total = Math.Max(0, wanted);
        _done = _skipped = _failed = _working = 0;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Asks the standing pass to stand aside, keeping everything it was standing on.</summary>
    public void Pause() => Halt(DownloadHalt.Paused);

    /// <summary>Asks the standing pass to stop for good.</summary>
    public void Stop() => Halt(DownloadHalt.Stopped);

    private void Halt(DownloadHalt how)
    {
        _halt = how;
        _running = false;

        // The file mid-fetch goes back to waiting rather than being recorded as finished.
        Settle(TransferState.Waiting);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Carries on with the pass already on the walk — over whatever is still waiting.</summary>
    public void Continue(int wanted)
    {
        _halt = DownloadHalt.None;
        _running = true;

        // What is already done still counts toward the carried-on pass. A skipped or failed file
        // leaves its column: one still wanted is in this count, and settles again when reached.
        foreach (var (id, state) in _fill)
        {
            if (state is TransferState.Skipped or TransferState.Failed)
            {
                _fill.Remove(id);
            }
        }

        _skipped = _failed = 0;
        _total = _done + Math.Max(0, wanted);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Finish()
    {
        // Whatever is still in flight failed on a clean finish, and is waiting again after a halt.
        Settle(_halt == DownloadHalt.None ? TransferState.Failed : TransferState.Waiting);
        _running = false;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Folds one report into the pass's bookkeeping and puts its file's row on top.
    /// </summary>
    public void Note(TransferStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        // A file reported again leaves the column it was counted in.
        if (_fill.TryGetValue(step.Id, out var previous))
        {
            Count(previous, -1);
        }

        _fill[step.Id] = step.State;
        Count(step.State, +1);

        if (step.State == TransferState.Downloading)
        {
            _inFlight.Add(step.Id);
        }
        else
        {
            _inFlight.Remove(step.Id);
        }

        // A fresh report carries no byte count yet.
        Lift(new TransferRow(step.Id, step.FileName, step.Size, step.State)
        {
            Reason = step.Reason,
        });

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Folds one streaming tick into the row of a file that is in flight.
    /// </summary>
    public void Progress(string id, long downloaded)
    {
        ArgumentNullException.ThrowIfNull(id);

        // A file with no row, or one no longer in flight, is left as it is.
        if (!_where.TryGetValue(id, out var at) || _log[at] is not { State: TransferState.Downloading } walking)
        {
            return;
        }

        var updated = walking with { Downloaded = Math.Max(0, downloaded) };
        if (updated == walking)
        {
            return;
        }

        _log[at] = updated;
        Progressed?.Invoke(this, updated);
    }

    public void Clear()
    {
        _halt = DownloadHalt.None;
        _running = false;
        _log.Clear();
        _where.Clear();
        _fill.Clear();
        _inFlight.Clear();
        _total = _done = _skipped = _failed = _working = 0;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Moves every file still in flight into the given state, both in the columns
    /// and in its row, dropping its byte count.
    /// </summary>
    private void Settle(TransferState into)
    {
        foreach (var id in _inFlight)
        {
            if (_fill.TryGetValue(id, out var left))
            {
                Count(left, -1);
                _fill[id] = into;
                Count(into, +1);
            }

            var at = _where[id];
            _log[at] = _log[at] with { State = into, Downloaded = null };
        }

        _inFlight.Clear();
    }

    /// <summary>
    /// Puts this file's row on top of the log — where a file already in it is lifted
    /// from rather than given a second row.
    /// </summary>
    private void Lift(TransferRow row)
    {
        if (_where.TryGetValue(row.Id, out var at))
        {
            if (at == _log.Count - 1)
            {
                _log[at] = row;
                return;
            }

            // Drop it where it stands and renumber what followed it.
            _log.RemoveAt(at);
            for (var i = at; i < _log.Count; i++)
            {
                _where[_log[i].Id] = i;
            }
        }

        _where[row.Id] = _log.Count;
        _log.Add(row);
    }

    private void Count(TransferState state, int by)
    {
        switch (state)
        {
            case TransferState.Downloading:
                _working += by;
                break;
            case TransferState.Done:
                _done += by;
                break;
            case TransferState.Skipped:
                _skipped += by;
                break;
            case TransferState.Failed:
                _failed += by;
                break;
        }
    }

    /// <summary>The log itself is oldest first — this reads it backwards under the same live count.</summary>
    private sealed class NewestFirst(List<TransferRow> log) : IReadOnlyList<TransferRow>
    {
        public int Count => log.Count;

        public TransferRow this[int index] => log[log.Count - 1 - index];

        public IEnumerator<TransferRow> GetEnumerator()
        {
            for (var i = log.Count - 1; i >= 0; i--)
            {
                yield return log[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
