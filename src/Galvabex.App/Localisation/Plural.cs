namespace Galvabex.App.Localisation;

/// <summary>
/// Where a count falls in a language's plural rules.
/// </summary>
public enum PluralForm
{
    One,
    Few,
    Many,
}

/// <summary>
/// Which form of a sentence a count asks for, in each language the part
/// speaks.
/// </summary>
/// <remarks>
/// English takes <c>One</c> for a count of one or minus one and
/// <c>Many</c> for everything else. Russian and Ukrainian go by the last
/// one and two digits of the count's magnitude.
/// </remarks>
public static class Plural
{
    /// <summary>
    /// The form <paramref name="count"/> asks for in <paramref name="language"/>.
    /// </summary>
    public static PluralForm Of(Language language, int count)
    {
        // Math.Abs throws on int.MinValue, so that one is taken as
        // int.MaxValue.
        var magnitude = count == int.MinValue ? int.MaxValue : Math.Abs(count);
        // Zero and 2 both give Many, so English reads "0 files" and "2 files".
        if (language == Language.English)
        {
            return magnitude == 1 ? PluralForm.One : PluralForm.Many;
        }

        // Only the magnitude is used, so -21 picks the same form as 21.
        var lastDigit = magnitude % 10;
        var lastTwoDigits = magnitude % 100;

        // one: ends in 1, but not in 11.
        if (lastDigit == 1 && lastTwoDigits != 11)
        {
            // 1, 21 and 101 give One, while 11 and 111 fall through and end at Many.
            return PluralForm.One;
        }

        // few: ends in 2 to 4, but not in 12 to 14.
        if (lastDigit is >= 2 and <= 4 && lastTwoDigits is < 12 or > 14)
        {
            // 2, 23 and 104 give Few, while 12, 13, 14 and 112 end at Many. The `or` binds only
            // inside the second pattern, so the test reads "last two digits outside 12 to 14".
            return PluralForm.Few;
        }

        // This covers anything ending in 0 or 5 to 9, plus 11 to 14. For example, 0, 5, 11 and 25
        // all give Many.
        return PluralForm.Many;
    }

    /// <summary>
    /// The one of three sentences that <paramref name="count"/> asks for.
    /// </summary>
    public static Text Pick(Language language, int count, Text one, Text few, Text many) =>
        Of(language, count) switch
        {
            PluralForm.One => one,
            PluralForm.Few => few,
            _ => many,
        };
}
