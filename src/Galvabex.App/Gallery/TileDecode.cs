namespace Galvabex.App.Gallery;

/// <summary>
/// How large a tile's bitmap is decoded to be, and what the cost of holding one is, two
/// views of the same number.
/// </summary>
/// <remarks>
/// <para>
/// Decoding the full image is right for the one image a viewer shows at a time and ruinous
/// for a grid, a 20 megapixel photo among 200 costs 80 MB of texture and a full decode each.
/// The rung is the size the bitmap is decoded at: the shorter side of the image is decoded at
/// the rung and the longer side follows the aspect, so a square tile asks the OS to decode
/// only what its crop will keep.
/// </para>
/// <para>
/// When a size is missing the image is costed as a usual 4:3 photo, and no image is taken
/// to be longer than 8:1.
/// </para>
/// </remarks>
public static class TileDecode
{
	/// <summary>
	/// The cost charged for holding a mini thumbnail, in bytes like every other cost.
	/// </summary>
	public const long MiniThumbCost = 80L * 80 * BytesPerPixel;

	/// <summary>
	/// The cost of a decoded pixel, an upper estimate is what a budget wants.
	/// </summary>
	private const long BytesPerPixel = 4;

	/// <summary>The longer side of the aspect assumed when a size is unknown.</summary>
	private const long UsualLong = 4;

	/// <summary>The shorter side of the aspect assumed when a size is unknown.</summary>
	private const long UsualShort = 3;

	/// <summary>No aspect is taken as more extreme, so it caps the longer side.</summary>
	private const long LongestAspect = 8;

	/// <summary>
	/// The box the bitmap for this rung is decoded to: the height is the rung for a landscape
	/// image, otherwise, also when a size is unknown, the width is.
	/// </summary>
	public static DecodeBox For(int rung, int? width, int? height)
	{
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(rung);

		// Only a landscape image is bound by its height, a portrait, square or unsized one is
		// bound by its width.
		return width is > 0 and var w && height is > 0 and var h && w > h
			? new DecodeBox(0, rung)
			: new DecodeBox(rung, 0);
	}

	/// <summary>
	/// What the bitmap decoded at this rung is worth, in bytes.
	/// </summary>
	/// <remarks>
	/// Where both the size and the rung are known this is exact, the shorter side at the rung
	/// and the longer side scaled to match, rounded up. Where the size is not, the usual 4:3
	/// aspect is assumed, and the longer side is never taken beyond eight times the shorter.
	/// </remarks>
	public static long CostOf(int rung, int? width, int? height)
	{
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(rung);

		// These stand for an unknown size, replaced only when both sides are positive.
		long longest = UsualLong;
		long shortest = UsualShort;
		if (width is > 0 and var w && height is > 0 and var h)
		{
			longest = Math.Max(w, h);
			shortest = Math.Min(w, h);
		}

		// An 8000 by 100 strip is costed as 800 by 100, so a freak aspect cannot blow up a tile's
		// cost.
		longest = Math.Min(longest, shortest * LongestAspect);
		// Integer ceiling division, at rung 200 with 4000 by 3000 the edge is 200 × 4000 / 3000 =
		// 266.67, taken as 267.
		var edge = (rung * longest + shortest - 1) / shortest;
		// At rung 200 with 4:3 that is 200 × 267 × 4 = 213,600 bytes.
		return rung * edge * BytesPerPixel;
	}
}

/// <summary>A decoded size, in pixels, of zero for an unbounded side.</summary>
public readonly record struct DecodeBox(int Width, int Height);
