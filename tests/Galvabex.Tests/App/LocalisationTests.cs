/*
 * Checks the string tables: every key has a non-blank sentence in each language with the same
 * placeholders as English, Russian and Ukrainian plurals choose forms by the last digits, the
 * first-run language follows the system culture, and unknown languages or keys fall back.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Galvabex.App.Localisation;

namespace Galvabex.Tests.App;

public sealed class LocalisationTests
{
    /// <summary>
    /// Escaped braces are removed first, then each opening {n is collected, so "{0:N0} of {1}"
    /// gives {0, 1}; as a set, repeats and order do not matter.
    /// </summary>
    private static SortedSet<string> Slots(string sentence) =>
        new(Regex.Matches(sentence.Replace("{{", "").Replace("}}", ""), @"\{(\d+)").Select(m => m.Groups[1].Value));

    [Fact]
    public void EveryKeyHasASentenceInEachLanguageWithTheEnglishPlaceholders()
    {
        // Faults are gathered before asserting, so one run lists every missing or mismatched
        // sentence.
        var faults = new List<string>();
        var english = Strings.Table(Language.English);
        foreach (var key in Enum.GetValues<Text>())
        {
            foreach (var language in Languages.All)
            {
                if (!Strings.Table(language).TryGetValue(key, out var sentence) || string.IsNullOrWhiteSpace(sentence))
                    faults.Add($"{language} {key}: missing");
                else if (english.TryGetValue(key, out var first) && !Slots(first).SetEquals(Slots(sentence)))
                    faults.Add($"{language} {key}: placeholders differ");
            }
        }
        Assert.Empty(faults);
        // The English table holds one entry per key and nothing more.
        Assert.Equal(Enum.GetValues<Text>().Length, english.Count);
    }

    [Fact]
    public void RussianAndUkrainianPickOneFewOrManyByTheLastDigits()
    {
        int[] counts = [1, 2, 5, 11, 21, 22, 25];
        // 11 takes Many as a teen, while 21 and 22 follow their last digit.
        Text[] forms = [Text.SelectionCountOne, Text.SelectionCountFew, Text.SelectionCountMany, Text.SelectionCountMany,
            Text.SelectionCountOne, Text.SelectionCountFew, Text.SelectionCountMany];
        foreach (var language in new[] { Language.Russian, Language.Ukrainian })
        {
            for (var i = 0; i < counts.Length; i++)
            {
                var expected = string.Format(Languages.CultureOf(language), Strings.Of(language, forms[i]), counts[i]);
                Assert.Equal(expected, Strings.Plural(language, counts[i], Text.SelectionCountOne, Text.SelectionCountFew, Text.SelectionCountMany));
            }
        }
        Assert.Equal("Выбрано 22 файла", Strings.Plural(Language.Russian, 22, Text.SelectionCountOne, Text.SelectionCountFew, Text.SelectionCountMany));
    }

    [Fact]
    public void TheFirstRunLanguageFollowsTheWindowsCultureAndElseIsEnglish()
    {
        Assert.Equal(Language.Russian, Languages.Default(CultureInfo.GetCultureInfo("ru-RU")));
        // Russian as used in Ukraine is still Russian, because the language decides and not the
        // region.
        Assert.Equal(Language.Russian, Languages.Default(CultureInfo.GetCultureInfo("ru-UA")));
        Assert.Equal(Language.Ukrainian, Languages.Default(CultureInfo.GetCultureInfo("uk-UA")));
        Assert.Equal(Language.English, Languages.Default(CultureInfo.GetCultureInfo("de-DE")));
        Assert.Equal(Language.English, Languages.Default(CultureInfo.InvariantCulture));
    }

    [Fact]
    public void StringsFallBackToEnglishAndAnUnknownKeyIsBlank()
    {
        var unknown = (Language)7;
        Assert.Equal(Strings.Of(Language.English, Text.LogOut), Strings.Of(unknown, Text.LogOut));
        // The unknown language gets the English table itself, not a copy.
        Assert.Same(Strings.Table(Language.English), Strings.Table(unknown));
        Assert.NotEqual(Strings.Of(Language.English, Text.LogOut), Strings.Of(Language.Russian, Text.LogOut));
        // A key outside the enum reads as empty rather than throwing.
        Assert.Equal(string.Empty, Strings.Of(Language.Russian, (Text)int.MaxValue));
    }
}
