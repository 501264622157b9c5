namespace Galvabex.App.Gallery;

/// <summary>
/// How to draw a video at the size it gets, which it does not choose.
/// </summary>
/// <remarks>
/// <para>
/// The surface gets the size its parent gives it, never the frame's size, so without this a
/// landscape take on a narrow window is drawn right across the screen and its bottom is cut
/// off. Where both the available space and the frame's size are known, the frame is the
/// largest it can be inside that space, with the aspect kept, and where the frame's size is
/// unknown the space is given back whole. Where the space itself is unusable, nothing is.
/// </para>
/// </remarks>
public static class VideoLayout
{
	/// <summary>
	/// The size a frame of the given size is drawn at to fit in the space, kept to its aspect.
	/// </summary>
	public static MediaBox Fit(double availableWidth, double availableHeight, int? videoWidth, int? videoHeight)
	{
		// NaN, infinite, zero or negative space, which can come before layout has measured, yields
		// an empty box.
		if (!double.IsFinite(availableWidth) || !double.IsFinite(availableHeight)
			|| availableWidth <= 0 || availableHeight <= 0)
		{
			return new MediaBox(0, 0);
		}

		if (videoWidth is not > 0 || videoHeight is not > 0)
		{
			// With no known frame size there is no aspect to keep, so the whole space is used.
			return new MediaBox(availableWidth, availableHeight);
		}

		// The smaller ratio is the binding side, a 1920 by 1080 frame in 400 by 800 scales by
		// 0.2083 to 400 by 225.
		var scale = Math.Min(availableWidth / videoWidth.Value, availableHeight / videoHeight.Value);
		return new MediaBox(videoWidth.Value * scale, videoHeight.Value * scale);
	}
}

/// <summary>A media's width and height, kept to one another's aspect.</summary>
public readonly record struct MediaBox(double Width, double Height);
