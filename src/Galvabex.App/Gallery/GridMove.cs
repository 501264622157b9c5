namespace Galvabex.App.Gallery;

/// <summary>
/// One keyboard move across the grid: an item either way, a row up or down, a page of rows, or to either end.
/// </summary>
public enum GridMove
{
    Left,
    Right,
    Up,
    Down,
    PageUp,
    PageDown,
    First,
    Last
}
