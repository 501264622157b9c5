namespace Galvabex.App.Gallery;

/// <summary>
/// Which state a day heading's checkbox shows, counted against what the gallery currently holds for the day.
/// <para>
/// The copies a day has are counted <i>individually</i> rather than as one row at a time, so that the box is an answer about a day rather than
/// about what happens to be on screen.
/// </para>
/// </summary>
public static class DaySelection
{
    /// <summary>
    /// What the box shows: none when nothing of the day is selected, all when every copy is, some otherwise.
    /// </summary>
    public static DayFill Fill(IReadOnlyList<string> ids, Selection selection)
    {
        ArgumentNullException.ThrowIfNull(ids);
        ArgumentNullException.ThrowIfNull(selection);
        // A day with no copies shows unchecked, never checked.
        if (ids.Count is 0)
        {
            return DayFill.None;
        }

        var chosen = 0;
        foreach (var id in ids)
        {
            if (selection.Contains(id))
            {
                chosen++;
            }
        }

        if (chosen is 0)
        {
            return DayFill.None;
        }

        // Checked only when every listed copy is selected; ids repeated in the list each count.
        return chosen == ids.Count ? DayFill.All : DayFill.Some;
    }

    /// <summary>
    /// Whether a click on the heading should take its day into the selection (<see cref="DayFill.None"/> or <see cref="DayFill.Some"/>) rather
    /// than let it go (<see cref="DayFill.All"/>).
    /// </summary>
    public static bool TakesTheDay(DayFill fill) => fill is not DayFill.All;
}
