namespace Galvabex.App.Theme;

/// <summary>The theme the user chose, stored by name; <see cref="MatchWindows"/> follows the Windows setting.</summary>
public enum ThemeChoice
{
    Night,
    Day,
    MatchWindows,
}
