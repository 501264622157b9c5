/*
 * Pairs an item's Id and Type with its optional size and CloudGone flag.
 */
namespace Galvabex.Data.Model;

public readonly record struct MediaSize(string Id, string Type, long? Size, bool CloudGone);
