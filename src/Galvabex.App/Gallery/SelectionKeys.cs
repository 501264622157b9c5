namespace Galvabex.App.Gallery;

/// <summary>
/// The window's own half of the selection's keys — the pieces a grid <i>view</i> owns: click's meaning, and escape.
/// </summary>
public static class SelectionKeys
{
    /// <summary>
    /// What a click does. Shift extends; ctrl toggles, and so does a plain click while a selection is being worked on; otherwise the click
    /// opens. <c>shift</c> wins over <c>control</c>: shift+ctrl is shift's range extension.
    /// </summary>
    public static ClickAction Click(bool control, bool shift, bool selecting)
    {
        // Shift is checked first, so shift+ctrl extends rather than toggles.
        if (shift)
        {
            return ClickAction.Extend;
        }

        return control || selecting ? ClickAction.Toggle : ClickAction.Open;
    }

    /// <summary>
    /// Escape, when the grid has keyboard focus. Nothing selected declines the escape so the reader's standing ability to leave is still there.
    /// </summary>
    public static EscapeInGrid Escape(bool hasSelection)
        => hasSelection ? EscapeInGrid.ClearSelection : EscapeInGrid.PassItOn;
}
