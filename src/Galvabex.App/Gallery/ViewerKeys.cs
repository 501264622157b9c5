namespace Galvabex.App.Gallery;

/// <summary>
/// Escape, which closes the picture screen — and, while it is full screen, leaves full screen
/// first.
/// </summary>
public static class ViewerKeys
{
    /// <summary>What the key does.</summary>
    public static EscapeAction Escape(bool fullScreen)
        => fullScreen ? EscapeAction.LeaveFullScreen : EscapeAction.CloseViewer;
}
