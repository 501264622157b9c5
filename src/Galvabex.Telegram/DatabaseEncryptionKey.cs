using System.Security.Cryptography;

namespace Galvabex.Telegram;

/// <summary>The key TDLib encrypts its database with, kept in a file of its own beside it.</summary>
internal static class DatabaseEncryptionKey
{
    private const int Length = 32;

    /// <summary>The key in <paramref name="path"/>, made and written there the first time.</summary>
    public static byte[] LoadOrCreate(string path)
    {
        if (File.Exists(path))
        {
            var key = File.ReadAllBytes(path);
            // A key of another length is not the one the database was made with.
            return key.Length == Length
                ? key
                : throw new InvalidOperationException(
                    $"The database key {path} holds {key.Length} bytes, not {Length}. Delete it and the tdlib folder beside it to sign in afresh.");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var created = RandomNumberGenerator.GetBytes(Length);
        File.WriteAllBytes(path, created);
        return created;
    }
}
