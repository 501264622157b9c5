namespace Galvabex.App.Gallery;

/// <summary>
/// What one click on a photograph does: with nothing held down and nothing selected it opens the viewer, while a plain click with something
/// already selected selects more.
/// </summary>
public enum ClickAction
{
    /// Opens the viewer.
    Open,

    /// Adds or removes — clicking one of a selection being worked on extends it rather than replacing it.
    Toggle,

    /// Selects every item between the anchor and here — what shift gives the windowing shells.
    Extend,
}
