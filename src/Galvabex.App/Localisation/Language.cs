namespace Galvabex.App.Localisation;

/// <summary>
/// The languages the part speaks; English is the default and the fallback.
/// </summary>
public enum Language
{
    English,
    Russian,
    Ukrainian,
}
