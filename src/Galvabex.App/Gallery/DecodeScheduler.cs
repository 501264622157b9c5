namespace Galvabex.App.Gallery;

/// <summary>One tile's picture to fetch: the tile's index, the item's id and the size wanted.</summary>
public sealed record DecodeRequest(int Index, string Key, int Size);

/// <summary>
/// The tiles waiting for a sharper picture, served nearest the middle of the screen first. A request taken is held as in
/// flight until <see cref="Complete"/>, and the same item is not asked for twice meanwhile.
/// </summary>
public sealed class DecodeScheduler
{
    private readonly int _capacity;
    private readonly Dictionary<string, DecodeRequest> _pending = new(StringComparer.Ordinal);
    private readonly HashSet<string> _inFlight = new(StringComparer.Ordinal);
    private int _centre;

    /// <param name="capacity">The most requests kept waiting; past it the one farthest from the middle goes.</param>
    public DecodeScheduler(int capacity)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(capacity);
        _capacity = capacity;
    }

    /// <summary>Requests waiting to be taken.</summary>
    public int PendingCount => _pending.Count;

    /// <summary>Sets the index requests are served nearest to.</summary>
    public void Recentre(int centre) => _centre = centre;

    /// <summary>Drops every waiting request outside the range; an empty range drops them all.</summary>
    public void Trim(ItemRange keep)
    {
        foreach (var request in _pending.Values.Where(request => !keep.Contains(request.Index)).ToList())
        {
            _pending.Remove(request.Key);
        }
    }

    /// <summary>
    /// Queues a request; one for an item already in flight is not taken, and a newer one for an item already waiting
    /// replaces it.
    /// </summary>
    public void Submit(DecodeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (_inFlight.Contains(request.Key))
        {
            return;
        }

        _pending[request.Key] = request;
        if (_pending.Count > _capacity)
        {
            // Over capacity the farthest from the middle is dropped, which may be the one just
            // submitted.
            _pending.Remove(_pending.Values.MaxBy(Distance)!.Key);
        }
    }

    /// <summary>The waiting request nearest the middle, now in flight; null when none waits.</summary>
    public DecodeRequest? Take()
    {
        if (_pending.Count == 0)
        {
            return null;
        }

        var nearest = _pending.Values.MinBy(Distance)!;
        _pending.Remove(nearest.Key);
        _inFlight.Add(nearest.Key);
        return nearest;
    }

    /// <summary>Ends a request taken, so its item may be asked for again.</summary>
    public void Complete(string key) => _inFlight.Remove(key);

    private int Distance(DecodeRequest request) => Math.Abs(request.Index - _centre);
}
