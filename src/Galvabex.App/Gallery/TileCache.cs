namespace Galvabex.App.Gallery;

/// <summary>
/// A budget-bounded cache that keeps the most recently used tiles, besides the weight of
/// each one of them.
/// </summary>
/// <remarks>
/// <para>
/// Walking into a folder of 200 photos at 4 columns builds 200 tiles, and an unbounded store
/// keeps them all. This cache is a store with a ceiling added: once the weights it was asked
/// for exceed the budget, it drops the least recently used entries until it fits, so a folder
/// can be as large as it likes and the memory is not. The weight is whatever the caller says
/// it costs, the tile grid asks <see cref="TileDecode.CostOf"/>, and the number is the bytes
/// the decoded bitmap really takes, because the thing a budget controls is memory use.
/// </para>
/// <para>
/// The budget must be at least one.
/// </para>
/// <para>
/// Not thread safe, it is touched from the UI thread only.
/// </para>
/// </remarks>
public sealed class TileCache<TValue>
{
	private readonly long _budget;
	private long _spent;
	private readonly Dictionary<TileKey, LinkedListNode<Entry>> _byKey = new();
	private readonly LinkedList<Entry> _order = new();

	public TileCache(long budget)
	{
		// A zero budget would evict every entry but the newest on each insert.
		ArgumentOutOfRangeException.ThrowIfLessThan(budget, 1);
		_budget = budget;
	}

	public int Count => _byKey.Count;
	public long Budget => _budget;

	/// <summary>What the entries being kept are worth, by the weight each was stored with.</summary>
	public long Spent => _spent;

	[return: System.Diagnostics.CodeAnalysis.MaybeNull]
	public TValue Get(string id, int size)
	{
		ArgumentNullException.ThrowIfNull(id);

		var key = new TileKey(id, size);
		if (!_byKey.TryGetValue(key, out var node))
		{
			return default;
		}

		// A hit moves the entry to the front, so the list runs from most to least recently used
		// and eviction takes from the back.
		_order.Remove(node);
		_order.AddFirst(node);
		return node.Value.Value;
	}

	public void Put(string id, int size, TValue value, long cost = 1)
	{
		ArgumentNullException.ThrowIfNull(id);
		ArgumentOutOfRangeException.ThrowIfNegative(cost);

		var key = new TileKey(id, size);
		if (_byKey.TryGetValue(key, out var existing))
		{
            // A replaced entry's old weight comes off first, so storing the same key twice never
            // counts it twice.
            _spent -= existing.Value.Cost;
            _order.Remove(existing);
			// The node is reused rather than recreated, so the dictionary keeps pointing at the
			// same node.
			existing.Value = new Entry(key, value, cost);
            _order.AddFirst(existing);
        }
		else
		{
            // A new entry goes in front, which is what keeps it out of reach of the eviction
            // below.
            _byKey[key] = _order.AddFirst(new Entry(key, value, cost));
        }

        _spent += cost;

        // The least recent go until what is left fits, but the one just stored is never
        // dropped by its own insert, so an entry bigger than the whole budget is still kept
        // until the next insert pushes it out.
        while (_spent > _budget && _order.Count > 1)
		{
			var last = _order.Last;
			if (last is null)
			{
                break;
            }

			// The list and the dictionary are kept in step, each key in one exactly when it is in
			// the other.
			_order.RemoveLast();
            _byKey.Remove(last.Value.Key);
            _spent -= last.Value.Cost;
        }
	}

	public bool Remove(string id, int size)
	{
		ArgumentNullException.ThrowIfNull(id);

		var key = new TileKey(id, size);
		if (!_byKey.Remove(key, out var node))
		{
			return false;
		}

		_order.Remove(node);
        // The weight leaves with the entry, so Spent stays the sum of what is kept.
        _spent -= node.Value.Cost;
        return true;
	}

	public void Clear()
	{
		_byKey.Clear();
        _order.Clear();
        // Spent is reset along with the entries, since nothing is left to weigh.
        _spent = 0;
    }

	private readonly record struct TileKey(string Id, int Size);

	private sealed record Entry(TileKey Key, TValue Value, long Cost);
}
