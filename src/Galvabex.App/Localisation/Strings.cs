using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;

namespace Galvabex.App.Localisation;

/// <summary>All interface strings, and which language they are in.</summary>
public static class Strings
{
    /// <summary>The language chosen right now.</summary>
    public static Language Current => _chosen.Language;

    /// <summary>Culture the strings are formatted with: decimal separators, number grouping.</summary>
    public static CultureInfo Culture => _chosen.Culture;

    /// <summary>Switches the language, and reports whether it actually changed.</summary>
    public static bool Use(Language language)
    {
        // Returning false on a repeat lets callers skip redrawing the interface when nothing
        // changed.
        if (_chosen.Language == language)
            return false;
        // The whole record is replaced in one assignment, so a reader never sees a language paired
        // with another language's culture or table.
        _chosen = For(language);
        return true;
    }

    /// <summary>A string that carries no plural form, in the chosen language.</summary>
    public static string Of(Text key) => Of(_chosen, key);

    /// <summary>A string in an explicit language, which need not be the chosen one.</summary>
    public static string Of(Language language, Text key) =>
        Of(language == _chosen.Language ? _chosen : For(language), key);

    /// <summary>A string with "{0}" placeholders, formatted with the language's culture.
    /// Keys with a fixed, inflection-free argument.</summary>
    public static string Format(Text key, params object[] arguments) =>
        string.Format(Culture, Of(key), arguments);

    /// <summary>An English-shaped sentence, inflected by <paramref name="count"/> in the chosen
    /// language.</summary>
    public static string Plural(int count, Text one, Text few, Text many) =>
        Plural(Current, count, one, few, many);

    /// <summary>An English-shaped sentence inflected in an explicit language.</summary>
    public static string Plural(Language language, int count, Text one, Text few, Text many) =>
        string.Format(Languages.CultureOf(language),
            Of(language, Galvabex.App.Localisation.Plural.Pick(language, count, one, few, many)), count);

    /// <summary>An English-shaped sentence, inflected by <paramref name="count"/> and formatted
    /// with its language's culture. For the one string that needs both.</summary>
    public static string PluralFormat(int count, Text one, Text few, Text many, params object[] arguments) =>
        string.Format(Culture, Of(Galvabex.App.Localisation.Plural.Pick(Current, count, one, few, many)), arguments);

    /// <summary>One language's whole string table, read-only. Lookups fall a missing entry back to
    /// English, so only the table itself shows that a language lacks one.</summary>
    public static IReadOnlyDictionary<Text, string> Table(Language language) => For(language).Table;

    /// <summary>
    /// A present but empty entry counts as missing, so a blank translation falls back to English; a
    /// key absent from English too yields an empty string, never null.
    /// </summary>
    private static string Of(Chosen chosen, Text key) =>
        chosen.Table.TryGetValue(key, out var value) && value.Length > 0
            ? value
            : EnglishText.Table.GetValueOrDefault(key, string.Empty) ?? string.Empty;

    /// <summary>
    /// Any language without its own table, including an unknown enum value, becomes English, and
    /// the record then reports English rather than the requested language.
    /// </summary>
    private static Chosen For(Language language) => language switch
    {
        Language.Russian => new Chosen(language, Languages.CultureOf(language), RussianText.Table),
        Language.Ukrainian => new Chosen(language, Languages.CultureOf(language), UkrainianText.Table),
        _ => new Chosen(Language.English, Languages.CultureOf(Language.English), EnglishText.Table),
    };

    /// <summary>
    /// Starts in English, so lookups before any call to Use read the English table.
    /// </summary>
    private static Chosen _chosen = For(Language.English);

    /// <summary>Every user-facing string in one language, keyed, with the culture it is formatted in.</summary>
    private sealed record Chosen(Language Language, CultureInfo Culture, FrozenDictionary<Text, string> Table);
}
