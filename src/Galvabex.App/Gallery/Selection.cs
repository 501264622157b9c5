namespace Galvabex.App.Gallery;

/// <summary>
/// Which photos are selected — by id.
/// <para>
/// This is the whole of the model asserted on in tests, for the same reason the grid keeps one.
/// </para>
/// </summary>
public sealed class Selection
{
    /// <summary>
    /// Ordinal comparison: ids match only when their characters match exactly.
    /// </summary>
    private readonly HashSet<string> _ids = new(StringComparer.Ordinal);

    public int Count => _ids.Count;
    public bool IsEmpty => _ids.Count is 0;

    /// <summary>
    /// A null id answers false here, unlike Toggle, which throws.
    /// </summary>
    public bool Contains(string id) => id is not null && _ids.Contains(id);

    /// The raw names, for a thumb asking which of its copies are chosen.
    public IReadOnlyCollection<string> Keys => _ids;

    /// Adds or removes, and remembers the one worked on. True when the result is one to act on.
    public bool Toggle(string id)
    {
        ArgumentNullException.ThrowIfNull(id);
        // The anchor moves even when the toggle removes the id.
        Anchor = id;
        if (_ids.Add(id))
        {
            return true;
        }

        _ids.Remove(id);
        return false;
    }

    /// Selects a run as one: true when the run was not already wholly selected, i.e. when something just changed.
    public bool Add(IEnumerable<string> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        var changed = false;
        foreach (var id in ids)
        {
            // Add runs for every id, so none is skipped once something has changed; the anchor is
            // left alone.
            changed |= _ids.Add(id);
        }

        return changed;
    }

    /// <summary>
    /// Drops a run as one: true when any of it was selected, i.e. when something just changed.
    /// </summary>
    public bool Remove(IEnumerable<string> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        var changed = false;
        foreach (var id in ids)
        {
            changed |= _ids.Remove(id);
        }

        return changed;
    }

    /// <summary>What shift+click extends from. Deliberately not part of whether there is a selection.</summary>
    public string? Anchor { get; private set; }

    /// Chosen on purpose — selecting and extending is what the gesture exists for, where clicking for a larger preview is not.
    public void AnchorAt(string id) => Anchor = id;

    /// <summary>Empties it. True when there was anything to clear; the anchor goes too unless <paramref name="forgetAnchor"/> says to keep it.</summary>
    public bool Clear(bool forgetAnchor = true)
    {
        var had = _ids.Count > 0;
        _ids.Clear();
        if (forgetAnchor)
        {
            Anchor = null;
        }

        return had;
    }

    /// <summary>
    /// Drops what the new state no longer holds, and reports whether that changed anything, so the caller knows whether the
    /// delete bar has to go.
    /// </summary>
    public bool Keep(IReadOnlyCollection<string> alive)
    {
        ArgumentNullException.ThrowIfNull(alive);
        // Nothing selected and no anchor means nothing can be dropped, so the set is not built.
        if (_ids.Count is 0 && Anchor is null)
        {
            return false;
        }

        var living = new HashSet<string>(alive, StringComparer.Ordinal);
        var dropped = _ids.RemoveWhere(id => !living.Contains(id));
        // An anchor whose item has gone is forgotten, so shift+click does not extend from it.
        if (Anchor is { } anchor && !living.Contains(anchor))
        {
            Anchor = null;
        }

        // Only dropped ids count as a change; losing the anchor alone reports false.
        return dropped > 0;
    }
}
