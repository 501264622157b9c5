/*
 * Holds three arrays read by one index. Count takes CreatedAt's length, and IdAt returns null for
 * negative or too-large indexes.
 */
namespace Galvabex.Data.Model;

public sealed record MediaSpine(long[] CreatedAt, long[] RowId, string[] Id)
{
    public static MediaSpine Empty { get; } = new(Array.Empty<long>(), Array.Empty<long>(), Array.Empty<string>());

    public int Count => CreatedAt.Length;

    public string? IdAt(int index) => index < 0 || index >= Id.Length ? null : Id[index];
}
