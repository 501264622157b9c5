namespace Galvabex.App.Gallery;

/// <summary>
/// What escape does in the grid: a selection is cleared; with none, the key is passed on to whoever is listening above.
/// </summary>
public enum EscapeInGrid
{
    ClearSelection,
    PassItOn
}
