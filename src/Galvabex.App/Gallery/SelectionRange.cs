namespace Galvabex.App.Gallery;

/// <summary>
/// What shift+click selects between the anchor and the item named. The windowing shells' standing behaviour, transplanted.
/// </summary>
public static class SelectionRange
{
    /// <summary>The clicked item included; an anchor that has since left the gallery gives a range of the clicked item alone.</summary>
    public static ItemRange Between(int anchor, int target, int itemCount)
    {
        if (itemCount <= 0)
        {
            return new ItemRange(0, 0);
        }

        var to = Math.Clamp(target, 0, itemCount - 1);
        // An anchor outside the gallery falls back to the clicked item, giving a range of one.
        var from = anchor >= 0 && anchor < itemCount ? anchor : to;
        // The end is exclusive, so +1 includes the later item; the order of anchor and target does
        // not matter.
        return new ItemRange(Math.Min(from, to), Math.Max(from, to) + 1);
    }
}
