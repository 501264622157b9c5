using System.Globalization;

namespace Galvabex.App.Localisation;

/// <summary>
/// The languages the part knows, and their rules.
/// </summary>
public static class Languages
{
    /// <summary>
    /// How <see cref="Settings"/> records the choice.
    /// </summary>
    public const string Key = "language";

    /// <summary>
    /// The first-run language, from the operating system.
    /// </summary>
    /// <remarks>
    /// Ukrainian and Russian when that is what Windows speaks, English for
    /// everything else.
    /// </remarks>
    public static Language Default(CultureInfo uiCulture)
    {
        ArgumentNullException.ThrowIfNull(uiCulture);

        // The two-letter name ignores the region, so ru-RU, ru-UA and ru-KZ all give "ru", and
        // uk-UA gives "uk".
        var code = uiCulture.TwoLetterISOLanguageName;
        // The comparison is ordinal and ignores case, so the result never depends on the current
        // culture's casing rules.
        if (string.Equals(code, "ru", StringComparison.OrdinalIgnoreCase))
        {
            return Language.Russian;
        }

        if (string.Equals(code, "uk", StringComparison.OrdinalIgnoreCase))
        {
            return Language.Ukrainian;
        }

        // Not Russian nor Ukrainian: the language the sentences were
        // written in.
        return Language.English;
    }

    /// <summary>What <see cref="Settings"/> is asked to store for this language.</summary>
    public static string Store(Language language) => language.ToString();

    /// <summary>
    /// The language a stored choice means, or <paramref name="fallback"/>
    /// when there is none to mean.
    /// </summary>
    public static Language Parse(string? stored, Language fallback) =>
        Find(stored) ?? fallback;

    /// <summary>
    /// The language <paramref name="name"/> means, or nothing at all when it
    /// means none.
    /// </summary>
    /// <remarks>
    /// Accepts the codes "en", "ru" and "uk" and the language's name as the
    /// enum spells it, in any case.
    /// </remarks>
    public static Language? Find(string? name)
    {
        // Trimming first means " en " is accepted, and the digit check below sees the first real
        // character rather than a leading space.
        var spelling = name?.Trim();
        if (string.IsNullOrEmpty(spelling))
        {
            return null;
        }

        // Enum.TryParse would take a number for a member, so anything that
        // starts like a number is refused first.
        if (char.IsAsciiDigit(spelling[0]) || spelling[0] is '+' or '-')
        {
            // The check stops "1", "+2" and "-0" from becoming enum values by number.
            // Enum.TryParse would also accept a number with no matching member.
            return null;
        }

        // The short codes are checked before the enum names because the enum would not recognise
        // them. "uk" here means the language, not a country.
        if (string.Equals(spelling, "en", StringComparison.OrdinalIgnoreCase))
        {
            return Language.English;
        }

        if (string.Equals(spelling, "ru", StringComparison.OrdinalIgnoreCase))
        {
            return Language.Russian;
        }

        if (string.Equals(spelling, "uk", StringComparison.OrdinalIgnoreCase))
        {
            return Language.Ukrainian;
        }

        // Enum.TryParse also accepts a comma list such as "English, Russian" and combines the
        // values. IsKnown rejects any result that is not exactly one of the three languages, so
        // only a single, real language gets through.
        return Enum.TryParse(spelling, ignoreCase: true, out Language language)
            && IsKnown(language)
                ? language
                : null;
    }

    /// <summary>
    /// The culture that goes with a language: en-GB for English.
    /// </summary>
    public static CultureInfo CultureOf(Language language) => language switch
    {
        Language.Russian => Russian,
        Language.Ukrainian => Ukrainian,
        _ => British,
    };

    /// <summary>
    /// The language's own name for itself.
    /// </summary>
    public static Text NameOf(Language language) => language switch
    {
        Language.Russian => Text.LanguageRussian,
        Language.Ukrainian => Text.LanguageUkrainian,
        _ => Text.LanguageEnglish,
    };

    /// <summary>
    /// This must list the same members as All and the switches, or a newly added language would be
    /// parsed but never offered, or offered but never parsed.
    /// </summary>
    private static bool IsKnown(Language language) => language is
        Language.English or Language.Russian or Language.Ukrainian;

    /// <summary>In the order they are offered.</summary>
    public static IReadOnlyList<Language> All { get; } =
        [Language.English, Language.Russian, Language.Ukrainian];

    /// <summary>
    /// These are built once and shared. Any language that is not Russian or Ukrainian formats with
    /// British conventions, such as day-month dates.
    /// </summary>
    private static readonly CultureInfo British = CultureInfo.GetCultureInfo("en-GB");
    private static readonly CultureInfo Russian = CultureInfo.GetCultureInfo("ru-RU");
    private static readonly CultureInfo Ukrainian = CultureInfo.GetCultureInfo("uk-UA");
}
