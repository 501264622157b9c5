namespace Galvabex.App.Gallery;

/// <summary>
/// What escape does in the viewer: full screen is left first, and only then is the viewer closed.
/// </summary>
public enum EscapeAction
{
    CloseViewer,
    LeaveFullScreen
}
