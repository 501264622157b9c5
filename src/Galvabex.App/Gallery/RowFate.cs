using System.Collections.Generic;

namespace Galvabex.App.Gallery;

/// <summary>
/// Who does what to a tile when the library changes.
/// </summary>
public readonly record struct RowFate(
    IReadOnlyList<string> Unlink, IReadOnlyList<string> Drop);
