/*
 * Checks file sizes and day headings as said in each language, switching the process-wide chosen
 * language with Strings.Use and reading the results in the order of Languages.All.
 */
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;

namespace Galvabex.Tests.App.Gallery;

/// <summary>Tests that switch the chosen language run alone, so no other test reads a language it did not ask for.</summary>
[CollectionDefinition("ChosenLanguage", DisableParallelization = true)]
public sealed class ChosenLanguageCollection;

[Collection("ChosenLanguage")]
public sealed class WordsTests
{
    /// <summary>
    /// Resets to English in finally, so a failing lambda cannot leave another language chosen for
    /// later tests.
    /// </summary>
    private static string[] InEach(Func<string> say)
    {
        try
        {
            return [.. Languages.All.Select(language => { Strings.Use(language); return say(); })];
        }
        finally
        {
            Strings.Use(Language.English);
        }
    }

    [Fact]
    public void SizesAreSaidInTheChosenLanguage()
    {
        // 1536 bytes is 1.5 KB, and the other two languages use a decimal comma.
        Assert.Equal(["1.5 KB", "1,5 КБ", "1,5 КБ"], InEach(() => FileSizes.Say(1536)));
        Assert.Equal(["512 B", "512 Б", "512 Б"], InEach(() => FileSizes.Say(512)));
        // This is 45 × 1024³ bytes, so the whole gigabytes show no fraction.
        Assert.Equal(["45 GB", "45 ГБ", "45 ГБ"], InEach(() => FileSizes.Say(48_318_382_080)));
        Assert.Equal(["5 MB", "5 МБ", "5 МБ"], InEach(() => FileSizes.Say(5 * 1024 * 1024)));
        Assert.Equal(string.Empty, FileSizes.Say(null));
    }

    [Fact]
    public void DayHeadingsSayTodayYesterdayOrTheDate()
    {
        var today = new DateOnly(2026, 3, 14);

        Assert.Equal(["Today", "Сегодня", "Сьогодні"], InEach(() => DateHeadings.Label(today, today)));
        Assert.Equal(["Yesterday", "Вчера", "Вчора"], InEach(() => DateHeadings.Label(today.AddDays(-1), today)));
        Assert.Equal(["10 March", "10 марта", "10 березня"], InEach(() => DateHeadings.Label(new DateOnly(2026, 3, 10), today)));
        // A date in a different year from today's carries the year.
        Assert.Equal(["31 December 2025", "31 декабря 2025", "31 грудня 2025"], InEach(() => DateHeadings.Label(new DateOnly(2025, 12, 31), today)));
        Assert.Equal(["March 2026", "Март 2026", "Березень 2026"], InEach(() => DateHeadings.Bubble(new DateOnly(2026, 3, 10))));
    }
}
