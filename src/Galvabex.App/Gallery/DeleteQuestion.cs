using System.Collections.Generic;
using Galvabex.App.Localisation;

namespace Galvabex.App.Gallery;

/// <summary>
/// What one Delete asks: a title that leads with the count, one option per
/// place the selection can be deleted from, and the words for cancelling.
/// </summary>
public readonly record struct DeleteQuestion(
    string Title, IReadOnlyList<DeleteOption> Options, string Cancel);
