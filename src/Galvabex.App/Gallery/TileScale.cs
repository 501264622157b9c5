namespace Galvabex.App.Gallery;

/// <summary>
/// The gallery's tile size, stored by name under <see cref="TileScales.Key"/>; Small, the first, is the default.
/// </summary>
public enum TileScale
{
    Small,
    Medium,
    Large
}
