namespace Galvabex.App.Gallery;

/// <summary>
/// The setting behind the gallery grid's columns, and the number each one is worth.
/// </summary>
/// <remarks>
/// <para>
/// The setting is a size rather than a count, because a *count* means a different thing once
/// the window is narrower than the one it was chosen in, where a size holds and the count is
/// whatever fits.
/// </para>
/// <para>
/// The minimum tile width is what a tile *cannot usefully be smaller than*, a floor on
/// columns, not a tile that is kept this wide, the layout still grows tiles to share what
/// is left.
/// </para>
/// </remarks>
public static class TileScales
{
	/// <summary>
	/// The key the chosen size is stored under.
	/// </summary>
	public const string Key = "tile_size";

	/// <summary>Small is the default.</summary>
	public const TileScale Default = TileScale.Small;

	public static double MinTileFor(TileScale scale)
	{
		return scale switch
		{
			TileScale.Small => 96,
			TileScale.Medium => 192,
			TileScale.Large => 256,
			_ => 96
		};
	}

	/// <summary>
	/// The stored name, or nothing worth recognising, each of which resolves to the default.
	/// A bare number or a signed value is refused outright instead of being read as the enum's
	/// underlying value.
	/// </summary>
	public static TileScale Parse(string? stored)
	{
		var text = stored?.Trim();
		// Enum.TryParse accepts numeric text such as "7" or "-1" as an enum value, so a leading
		// digit or sign is turned away before it gets there.
		if (string.IsNullOrEmpty(text) || char.IsAsciiDigit(text[0]) || text[0] is '+' or '-')
		{
			return Default;
		}

		// IsKnown still filters what TryParse lets through, such as comma-joined names, which
		// would otherwise parse to combined values.
		return Enum.TryParse<TileScale>(text, ignoreCase: true, out var scale) && IsKnown(scale)
			? scale
			: Default;
	}

	/// <summary>The stored name, which <see cref="Parse"/> reads back.</summary>
	public static string Store(TileScale scale)
	{
		// The name, not the number, is stored, so reordering the enum does not change what a saved
		// setting means.
		return scale.ToString();
	}

	private static bool IsKnown(TileScale scale)
	{
		return scale is TileScale.Small or TileScale.Medium or TileScale.Large;
	}
}
