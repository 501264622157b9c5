namespace Galvabex.App.Gallery;

/// <summary>
/// One button on the question, and the words that say which ends it takes.
/// </summary>
public readonly record struct DeleteOption(DeleteScope Scope, string Label, string Detail, bool Warns);
