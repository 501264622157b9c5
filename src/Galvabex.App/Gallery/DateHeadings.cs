using Galvabex.App.Localisation;

namespace Galvabex.App.Gallery;

/// <summary>
/// The words over a day in the grid and in the scroller's bubble, in the chosen language.
/// </summary>
public static class DateHeadings
{
    /// <summary>Today, yesterday, the day and month this year, and the year as well before it.</summary>
    public static string Label(DateOnly day, DateOnly today)
    {
        if (day == today)
        {
            return Strings.Of(Text.Today);
        }

        if (day == today.AddDays(-1))
        {
            return Strings.Of(Text.Yesterday);
        }

        // With the day in the pattern, Russian and Ukrainian take the month in the genitive.
        return day.ToString(day.Year == today.Year ? "d MMMM" : "d MMMM yyyy", Strings.Culture);
    }

    /// <summary>The month and year beside the scroller's thumb, led by a capital.</summary>
    public static string Bubble(DateOnly day)
    {
        var culture = Strings.Culture;
        // Without the day, Russian and Ukrainian take the month in the nominative.
        var text = day.ToString("MMMM yyyy", culture);
        return char.ToUpper(text[0], culture) + text[1..];
    }
}
