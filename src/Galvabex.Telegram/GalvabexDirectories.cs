namespace Galvabex.Telegram;

/// <summary>
/// Where Galvabex keeps its files by default: one root in the user's local application data, with
/// TDLib's database, its key and its downloads beside the app's own databases.
/// </summary>
public static class GalvabexDirectories
{
    public static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galvabex");

    /// <summary>Where TDLib leaves the files it downloads.</summary>
    public static string Cache => Path.Combine(Root, "cache");

    public static string TdlibDatabase => Path.Combine(Root, "tdlib");

    public static string TdlibEncryptionKeyFile => Path.Combine(Root, "tdlib.key");

    /// <summary>The database that belongs to the installation rather than to one account.</summary>
    public static string AppDatabaseIn(string root) => Path.Combine(root, "app.db");

    /// <summary>The folder that holds one folder per account.</summary>
    public static string AccountsIn(string root) => Path.Combine(root, "accounts");
}
