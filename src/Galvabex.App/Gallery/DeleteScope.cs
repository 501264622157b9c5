namespace Galvabex.App.Gallery;

/// <summary>
/// The three scopes a deletion can run over, each of which the backend panel offers a button for.
/// <para>
/// "Remove from device" never removes from the channel, and "Remove everywhere" removes both.
/// </para>
/// </summary>
public enum DeleteScope
{
    /// <summary>
    /// Removes only this device's copies.
    /// </summary>
    Device,
    Cloud,
    Everywhere
}
