using System.Text;

namespace Galvabex.App.Shell;

/// <summary>The initials for an avatar: the first letter or digit of each of the first up to two
/// whitespace-separated words that hold one, uppercased in the current culture. A word with no letter or digit
/// contributes nothing; the whole thing is empty when no word has a letter or a digit.</summary>
public static class Initials
{
    public const int Max = 2;

    public static string Of(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return string.Empty;

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var initials = new StringBuilder(4);
        var taken = 0;
        // Null separators split on any whitespace. Dropping empty entries means a run of spaces
        // counts as a single break.
        foreach (var word in name.Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries))
        {
            if (FirstLetterOrDigit(word) is not { } character) continue;
            // Working in runes keeps a letter outside the basic plane whole. For example, "  ada
            // LOVE lace" gives "AL".
            initials.Append(Rune.ToUpper(character, culture).ToString());
            // Only words that contributed an initial count toward Max.
            if (++taken == Max) break;
        }
        return initials.ToString();
    }

    private static Rune? FirstLetterOrDigit(string word)
    {
        foreach (var rune in word.EnumerateRunes()) if (Rune.IsLetterOrDigit(rune)) return rune;
        return null;
    }
}
