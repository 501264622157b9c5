namespace Galvabex.App.Diagnostics;

/// <summary>The boxes a window capture can pose, named by <c>--box</c>.</summary>
public enum PosedBox
{
    /// <summary>Where a removal reaches.</summary>
    Delete,

    /// <summary>Whether to sign out.</summary>
    LogOut,

    /// <summary>Which channel is the storage.</summary>
    Channel,

    /// <summary>A sign-out that did not go through.</summary>
    StillSignedIn,
}
