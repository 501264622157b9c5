namespace Galvabex.App.Theme;

/// <summary>The palette a surface paints with; night is the default.</summary>
public enum ThemeMode
{
    Night,
    Day,
}
