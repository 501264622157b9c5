namespace Galvabex.App.Gallery;

/// <summary>
/// What a selection amounts to, counted against the model, for the words around it and the actions that need to decide what a target means.
/// <para>
/// The count is not exhaustive and has to be read as the floor: what nothing on this device can vouch for yet shows as unmirrored here.
/// </para>
/// </summary>
public readonly record struct SelectionFacts(int Total, int Mirrored, int Declined, bool WholeSelection)
{
    /// <summary>
    /// Left only in the channel — the selected copies that have no mirrored copy on this device.
    /// </summary>
    public int OnlyInTheChannel => Math.Max(0, Total - Mirrored);
}
