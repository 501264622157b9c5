namespace Galvabex.App.Gallery;

/// <summary>
/// Which menu entries the selection offers, and in what order — the question every external shell asks, asserted here once because all
/// three ask it through here. Which go ACTIVE depends on the build and the selection; every menu's command strip is built from
/// <see cref="For"/>'s return.
/// </summary>
public static partial class SelectionActions
{
    /// <summary>
    /// The group an action's entry falls in.
    /// </summary>
    public static ActionGroup GroupOf(ItemAction action) => action switch
    {
        ItemAction.CopyImage or ItemAction.CopyToFolder => ActionGroup.Item,
        ItemAction.Delete => ActionGroup.Deletion,
        _ => ActionGroup.File,
    };

    /// <summary>
    /// Whether the action's entry is the <em>end</em> of its group — what the line the bottom panel draws beneath an entry asserts. Only Delete.
    /// </summary>
    public static bool Ends(ItemAction action) => GroupOf(action) is ActionGroup.Deletion;

    /// <summary>
    /// Whether a line stands above the entry at an index — what the bottom panel draws a row top border for. A boundary between two actions of
    /// DIFFERENT groups.
    /// </summary>
    public static bool LineAbove(IReadOnlyList<ItemAction> entries, int index)
    {
        ArgumentNullException.ThrowIfNull(entries);
        // Index 0 and out-of-range indices never get a line, so the caller need not bounds-check.
        return index > 0 && index < entries.Count && GroupOf(entries[index]) != GroupOf(entries[index - 1]);
    }

    /// <summary>
    /// The one-per-action icons the viewer's top-right cluster carries: those of the viewer's icons that are offered, in the viewer's own order.
    /// </summary>
    public static IReadOnlyList<ItemAction> IconsInTheViewer(IReadOnlyList<ItemAction> offered)
    {
        ArgumentNullException.ThrowIfNull(offered);
        var icons = new List<ItemAction>(ViewerIcons.Length);
        foreach (var action in ViewerIcons)
        {
            // The loop runs over ViewerIcons, so the viewer's order wins over the order of
            // offered.
            if (offered.Contains(action))
            {
                icons.Add(action);
            }
        }

        return icons;
    }

    /// <summary>Whether the action in the viewer acts on the selection rather than on the one picture shown: true when that picture is selected.</summary>
    public static bool ActsOnTheSelection(Selection selection, string id)
    {
        ArgumentNullException.ThrowIfNull(selection);
        return selection.Contains(id);
    }

    /// <summary>Whether an action is offered for the selection, given what the app's build can do.</summary>
    public static bool Offers(ItemAction action, SelectionFacts facts, SelectionAbilities can) => action switch
    {
        ItemAction.Open => facts.Total == 1,
        ItemAction.CopyImage => facts.Total == 1,
        ItemAction.CopyToFolder => can.MirrorFolderChosen && facts.Mirrored < facts.Total,
        ItemAction.Delete => ScopesFor(facts, can).Count > 0,
        ItemAction.SaveACopy => facts.Total == 1 || (facts.Total > 0 && facts.Mirrored == facts.Total),
        ItemAction.ShowInExplorer => facts.Total == 1 && facts.Mirrored == 1,
        ItemAction.Select => !facts.WholeSelection,
        _ => false,
    };

    /// <summary>
    /// What the viewer's menu offers: everything offered except <b>copy image</b>, which stays in the mouse context menu and the key grammar.
    /// </summary>
    public static IReadOnlyList<ItemAction> InTheViewer(IReadOnlyList<ItemAction> offered)
    {
        ArgumentNullException.ThrowIfNull(offered);
        var narrow = new List<ItemAction>();
        // Keeps the offered order, only dropping CopyImage.
        narrow.AddRange(offered.Where(action => action is not ItemAction.CopyImage));
        return narrow;
    }

    /// <summary>The entries offered for the selection, in the menus' order.</summary>
    public static IReadOnlyList<ItemAction> For(SelectionFacts facts, SelectionAbilities can)
    {
        var offered = new List<ItemAction>(Order.Length);
        // Iterating Order, not the enum, fixes the menus' order regardless of the enum's
        // declaration order.
        foreach (var action in Order)
        {
            if (Offers(action, facts, can))
            {
                offered.Add(action);
            }
        }

        return offered;
    }

    /// <summary>The names to offer for a count of the device's copies and a count of the channel's, in the order the panel prints them.</summary>
    public static IReadOnlyList<DeleteScope> ScopesFor(SelectionFacts facts, SelectionAbilities can)
    {
        // Device deletion needs a mirrored copy and a chosen mirror folder.
        var deviceOffered = can.DeletionBuilt && can.MirrorFolderChosen && facts.Mirrored > 0;
        var cloudOffered = can.DeletionBuilt && can.ChannelDeletable && facts.Total > 0;
        if (deviceOffered && cloudOffered)
        {
            // Everywhere is offered only when both single scopes are.
            return [DeleteScope.Device, DeleteScope.Cloud, DeleteScope.Everywhere];
        }

        if (deviceOffered)
        {
            return [DeleteScope.Device];
        }

        return cloudOffered ? [DeleteScope.Cloud] : [];
    }

    /// <summary>
    /// The number a scope puts on its button — how many copies it removes for ever.
    /// </summary>
    public static int EndsForEver(DeleteScope scope, SelectionFacts facts) => scope switch
    {
        DeleteScope.Device => 0,
        DeleteScope.Cloud => facts.OnlyInTheChannel,
        DeleteScope.Everywhere => facts.Total,
        _ => 0,
    };
}
