namespace Galvabex.App.Gallery;

/// <summary>
/// What the app can do right now, which gates what the menu offers and the delete panel holds in reserve.
/// <para>
/// Offering what is not built yet produced a panel's worth of dead ends, so each is absent until it exists.
/// </para>
/// <para>No local copy to remove, and no channel copy that could be removed, offers no deletion of its own rather than an offer that can do nothing.</para>
/// </summary>
public readonly record struct SelectionAbilities(bool MirrorFolderChosen, bool ChannelDeletable, bool DeletionBuilt);
