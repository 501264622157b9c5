namespace Galvabex.App.Gallery;

/// <summary>
/// How many photos and videos one place holds, and how many bytes all of it comes to. A struct, so a page that has
/// counted nothing yet reads zeros.
/// </summary>
public readonly record struct LibraryTally(long Photos, long Videos, long Bytes);
