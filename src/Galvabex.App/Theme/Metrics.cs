namespace Galvabex.App.Theme;

/// <summary>The fixed sizes the surfaces are laid out and decoded at.</summary>
internal static class Metrics
{
    /// <summary>The gallery grid's sizes.</summary>
    public static class Grid
    {
        /// <summary>The sizes, in pixels, a tile's picture is decoded at, smallest first.</summary>
        public static IReadOnlyList<int> SizeLadder { get; } = [128, 256, 384, 512, 768, 1024];
    }
}
