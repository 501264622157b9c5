using System;
using System.Collections.Generic;
using Galvabex.Data.Model;

namespace Galvabex.App.Gallery;

public static class DeletedRows
{
    /// <summary>
    /// Every deleted id lands in exactly one list. Only an id whose state is Mirrored is unlinked; a
    /// missing state or any other state means the row is dropped.
    /// </summary>
    public static RowFate Split(
        IReadOnlyList<string> deleted,
        IReadOnlyDictionary<string, MirrorState> states)
    {
        ArgumentNullException.ThrowIfNull(deleted);
        ArgumentNullException.ThrowIfNull(states);

        var unlink = new List<string>(deleted.Count);
        var drop = new List<string>(deleted.Count);

        foreach (string id in deleted)
        {
            if (states.TryGetValue(id, out MirrorState state) && state == MirrorState.Mirrored)
                unlink.Add(id);
            else
                drop.Add(id);
        }

        return new RowFate(unlink, drop);
    }
}
