using Galvabex.Data.Model;

namespace Galvabex.App.Gallery;

/// <summary>
/// Where each day of the spine starts. The spine runs newest first, so a day is one unbroken run of items taken on the
/// same local date, and the days come newest first too.
/// </summary>
public sealed class DayIndex
{
    private readonly int[] _first;
    private readonly DateOnly[] _day;
    private readonly int _count;

    private DayIndex(int[] first, DateOnly[] day, int count)
    {
        _first = first;
        _day = day;
        _count = count;
    }

    /// <summary>How many days the spine covers.</summary>
    public int Days => _first.Length;

    /// <summary>Groups the spine's items by the local date they were taken on.</summary>
    public static DayIndex Build(MediaSpine spine)
    {
        ArgumentNullException.ThrowIfNull(spine);
        var first = new List<int>();
        var day = new List<DateOnly>();
        for (var index = 0; index < spine.Count; index++)
        {
            // Created times are UTC milliseconds; the day is the machine's local date, as the
            // viewer's caption shows it.
            var on = DateOnly.FromDateTime(DateTimeOffset.FromUnixTimeMilliseconds(spine.CreatedAt[index]).LocalDateTime);
            // A new day starts wherever the date differs from the item before.
            if (day.Count == 0 || day[^1] != on)
            {
                first.Add(index);
                day.Add(on);
            }
        }

        return new DayIndex([.. first], [.. day], spine.Count);
    }

    /// <summary>The first item of a day, and the day.</summary>
    public (int First, DateOnly Day) BoundaryAt(int day)
        => (_first[day], _day[day]);

    /// <summary>How many items a day holds: up to the next day's first, or the end for the last day.</summary>
    public int CountOn(int day)
        => (day + 1 < _first.Length ? _first[day + 1] : _count) - _first[day];
}
