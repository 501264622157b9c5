namespace Galvabex.App.Gallery;

/// <summary>Which item the viewer ought to show after the collection it steps through has changed.</summary>
/// <remarks>
/// The item being shown is followed to where it was found again, and where it was not, the
/// viewer stays at the position it was at, as far as the collection still reaches.
/// </remarks>
public static class ViewerFollow
{
	/// <summary>No target, the viewer is closed.</summary>
	public const int Closed = -1;

	/// <summary>
	/// Where the shown item was found again, when it was; otherwise the index it was at,
	/// clamped where the collection no longer extends that far, which is what a deletion
	/// leaves; and <see cref="Closed"/> where there is nothing to show at all.
	/// </summary>
	public static int After(int index, int foundAt, int count)
	{
		// An empty collection or a viewer that showed nothing leaves nothing to follow.
		if (count <= 0 || index < 0)
		{
			return Closed;
		}

		// A found index is used only when still in range, otherwise the old position is kept and
		// clamped to the last item.
		return foundAt is >= 0 && foundAt < count ? foundAt : Math.Min(index, count - 1);
	}
}
