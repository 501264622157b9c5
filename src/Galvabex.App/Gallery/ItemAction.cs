namespace Galvabex.App.Gallery;

/// <summary>
/// The names a menu is built from: the right-click menu's rows, the bottom panel's cells, the viewer's overlay.
/// </summary>
/// <remarks>
/// A label is an imperative ("Save a copy", "Delete"), and the <em>size</em> of an action is what its label cannot show — saving two and saving
/// fifty are different deeds under one noun.
/// </remarks>
public enum ItemAction
{
    /// <summary>Puts the image on the clipboard. A single copy's image.</summary>
    CopyImage,

    /// <summary>Copies the selection's copies to the mirror folder on the device.</summary>
    CopyToFolder,

    /// <summary>Saves a copy somewhere the reader picks.</summary>
    SaveACopy,

    /// <summary>Reveals the copy in the OS file manager, selecting the file. A single copy on this device.</summary>
    ShowInExplorer,

    /// <summary>A single copy, opened in the app's own viewer. Gesture: double click.</summary>
    Open,

    /// <summary>
    /// Flips one copy's selection. Not a plural action.
    /// </summary>
    Select,

    /// <summary>Deletes the selection — the scopes the backend panel offers.</summary>
    Delete
}
