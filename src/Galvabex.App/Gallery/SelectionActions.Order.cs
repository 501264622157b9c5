namespace Galvabex.App.Gallery;

public static partial class SelectionActions
{
    /// <summary>
    /// Every action in the menus' order, each group together: the item's own (copy image, copy to folder), then the
    /// file's, then deletion last.
    /// </summary>
    public static readonly ItemAction[] Order =
    [
        ItemAction.CopyImage,
        ItemAction.CopyToFolder,
        ItemAction.SaveACopy,
        ItemAction.ShowInExplorer,
        ItemAction.Open,
        ItemAction.Select,
        ItemAction.Delete,
    ];

    /// <summary>The actions the viewer carries as icons, in its own order; copy image stays in the context menu.</summary>
    public static readonly ItemAction[] ViewerIcons =
    [
        ItemAction.CopyToFolder,
        ItemAction.SaveACopy,
        ItemAction.ShowInExplorer,
        ItemAction.Delete,
    ];

    /// <summary>The actions the selection bar carries a button for, in the menus' order: those with a glyph.</summary>
    public static readonly ItemAction[] OnTheBar =
    [
        ItemAction.CopyImage,
        ItemAction.CopyToFolder,
        ItemAction.SaveACopy,
        ItemAction.ShowInExplorer,
        ItemAction.Delete,
    ];
}
