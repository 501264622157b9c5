using System.Linq;
using Galvabex.App.Localisation;

namespace Galvabex.App.Sync;

using Galvabex.Data;
using Microsoft.Data.Sqlite;
using Galvabex.Telegram;
using System.Globalization;

/// <summary>
/// <para>
/// The folder an account keeps, the name it keeps under, and how a library
/// written before each account had one is moved to where it belongs. No
/// window work and no network here, so the whole of the layout can be
/// tested without either.
/// </para>
/// <para>
/// Each account has one folder of its own, named for it - a user id is a
/// number, so there is nothing for the name to get wrong - with its library,
/// mirror and previews inside. They cannot be shared between accounts any
/// more: telegram-messages and the stores keyed by chat both assume the
/// library is one account's alone, and a second account in the same folder
/// cannot be switched out from under an open window.
/// </para>
/// </summary>
public static class AccountStorage
{
    /// <summary>The last account open, which a new installation starts with.</summary>
    public const string LastAccountKey = "last_account";

    /// <summary>
    /// The theme. There is nothing per-account about how the window looks,
    /// so this is the one choice that stays in the shared database: two
    /// accounts with different themes would switch the whole interface
    /// around every time the other one was opened.
    /// </summary>
    public const string ThemeKey = "theme";

    /// <summary>
    /// Where <see cref="MigrateAsync"/> puts a library while moving it, so
    /// the folder that holds accounts is never anything but one whole
    /// account - there is no moment when it holds half of one.
    /// </summary>
    public const string StagingFolder = "accounts.migrating";

    /// <summary>
    /// Settings that are about the installation rather than about a
    /// library: where the window sits, whether the player starts with sound
    /// on, what to do when the window closes. A library written before each
    /// account had its own folder kept them in the database that travelled
    /// with the account. Lifted into the shared database when that library
    /// is moved.
    /// </summary>
    public static IReadOnlyList<string> InstallationKeys { get; } =
    [
        ThemeKey,
        "language",
        "tile_size",
        "volume", "muted",
        "start_minimised", "close_to_tray",
        "video_autoplay", "video_loop",
        "check_updates",
        "window_x", "window_y",
        "window_width", "window_height",
        "window_maximised"
    ];

    /// <summary>
    /// Everything that must survive between launches, in the database that
    /// is not one account's: the account to open, plus the installation's
    /// own choices. What stays in an account database is state that belongs
    /// to the account - media, categories, the sync cursor.
    /// </summary>
    public static IReadOnlyList<string> AppDatabaseKeys { get; } =
    [
        .. InstallationKeys,
        LastAccountKey
    ];

    /// <summary>
    /// Where the whole library is kept: the given folder, made absolute, or
    /// the user's default when there is no folder.
    /// </summary>
    public static string RootFor(string? sessionDirectory) =>
        string.IsNullOrWhiteSpace(sessionDirectory)
            ? GalvabexDirectories.Root
            : Path.GetFullPath(sessionDirectory);

    /// <summary>The folder of one account, under a whole-library root.</summary>
    public static AccountPaths For(string root, long userId) =>
        Under(Path.Combine(root ?? throw new ArgumentNullException(nameof(root)),
            "accounts", Name(userId)));

    /// <summary>
    /// The paths of a library whose database is the given file, with the
    /// mirror and the previews beside it in the same folder.
    /// </summary>
    public static AccountPaths Beside(string databasePath)
    {
        // A blank path is refused here, since GetFullPath would otherwise resolve it against the
        // working folder and hand back a library nobody asked for.
        ArgumentException.ThrowIfNullOrWhiteSpace(databasePath);
        string database = Path.GetFullPath(databasePath);
        // A database at a drive's root has no parent folder, so the root itself, or failing that
        // the current folder, stands in for it.
        string directory = Path.GetDirectoryName(database)
                           ?? Path.GetPathRoot(database) ?? ".";
        return new AccountPaths(directory, database,
            Path.Combine(directory, "mirror.db"),
            Path.Combine(directory, "previews"));
    }

    /// <summary>Where <see cref="MigrateAsync"/> writes an account's files until all are there.</summary>
    public static AccountPaths Staged(string root, string account)
    {
        // The root may be relative here; only the account name is checked for blank, because an
        // empty name would stage straight into the staging folder itself.
        ArgumentNullException.ThrowIfNull(root);
        ArgumentException.ThrowIfNullOrWhiteSpace(account);
        return Under(Path.Combine(root, StagingFolder, account));
    }

    /// <summary>The folder name of an account - just the id, so nothing to escape.</summary>
    public static string Name(long userId) => userId.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Whether anything still sits in the old layout that needs moving: a
    /// library left at the root, or a staging folder an interrupted move
    /// left behind. An accounts folder already there means the move is
    /// finished.
    /// </summary>
    public static bool NeedsMigration(bool accountsExists, bool legacyDatabaseExists,
        bool stagingExists) =>
        !accountsExists && (legacyDatabaseExists || stagingExists);

    /// <summary>
    /// Whether a moved piece may land in this slot. Never over one that is
    /// already there: putting a library's database over a different
    /// account's would hand that account somebody else's cursor, and
    /// nothing in the file would say it had happened.
    /// </summary>
    public static bool ShouldMove(bool sourceExists, bool destinationExists) =>
        sourceExists && !destinationExists;

    /// <summary>
    /// Which folder a library being lifted into the account scheme keeps.
    /// When an interrupted move left exactly one account folder in staging,
    /// the move carries on into that one; otherwise the library goes to the
    /// account that is signed in.
    /// </summary>
    public static string MigrationTarget(IReadOnlyList<string> stagedAccounts, long userId)
    {
        // Two or more staged folders give no single move to carry on, and none gives nothing to
        // carry on, so both fall to the signed-in account.
        ArgumentNullException.ThrowIfNull(stagedAccounts);
        // With one folder staged, the move keeps it even when another account is signed in now, so
        // an interrupted move is never split across two folders.
        return stagedAccounts.Count == 1 ? stagedAccounts[0] : Name(userId);
    }

    /// <summary>
    /// The database of the last account open, when there is one and its
    /// file exists - else <c>null</c>.
    /// </summary>
    public static string? LibraryToOpen(string root, long? lastAccount, bool databaseExists)
    {
        ArgumentNullException.ThrowIfNull(root);
        // A null last account gives null whatever databaseExists says; the flag is only read when
        // there is an account to ask about.
        return lastAccount is { } account && databaseExists
            ? For(root, account).Database : null;
    }

    /// <summary>
    /// The database of the account the last one points at, when a library
    /// is there - else <c>null</c>.
    /// </summary>
    public static string? ExistingLibraryFor(string root, long? lastAccount)
    {
        ArgumentNullException.ThrowIfNull(root);
        // The file check runs only when there is an account, so a fresh installation never touches
        // the disk here.
        return lastAccount is { } account
            ? LibraryToOpen(root, account, File.Exists(For(root, account).Database))
            : null;
    }

    /// <summary>
    /// Whether signing into an account means opening another library: when
    /// no account is open, or the open one is not the one signed in.
    /// </summary>
    public static bool MustSwitch(long? openAccount, long signedInAccount) =>
        openAccount != signedInAccount;

    /// <summary>
    /// Whether an account may open: not while a move of the old library has
    /// been made but has not finished, since its files are not yet where
    /// the account's paths point.
    /// </summary>
    public static bool MayOpenAccount(LegacyMove? move) =>
        move is not { Completed: false };

    /// <summary>
    /// Moves a library written before each account had its own folder into
    /// one. Every file it is made of is handled: the previews, the mirror
    /// and the database.
    /// </summary>
    /// <returns>
    /// What was moved, or <c>null</c> when there was nothing to move.
    /// </returns>
    public static async Task<LegacyMove?> MigrateAsync(
        string root, long userId, CancellationToken cancellationToken = default)
    {
        // The root is not made absolute here; callers pass what RootFor gives, and a relative root
        // would move files relative to the working folder.
        ArgumentException.ThrowIfNullOrWhiteSpace(root);

        string accounts = Path.Combine(root, "accounts");
        string staging = Path.Combine(root, StagingFolder);
        AccountPaths legacy = Legacy(root);
        // Once the accounts folder exists this returns null, even if a legacy database is still
        // lying at the root.
        if (!NeedsMigration(Directory.Exists(accounts), File.Exists(legacy.Database),
                Directory.Exists(staging)))
            return null;

        // Opening and closing each database writes what is still in its
        // log into the file before the files are moved.
        await CheckpointAsync(legacy, cancellationToken).ConfigureAwait(false);

        // An interrupted move is carried on into the folder it started.
        string account = MigrationTarget(StagedAccounts(staging), userId);
        // Staging goes under the root rather than straight into accounts, so the accounts folder
        // appears only whole, by the one rename below.
        AccountPaths destination = Staged(root, account);
        Directory.CreateDirectory(destination.Directory);

        // Previews go first and the database last, so a database found in staging means every
        // piece before it has already been tried.
        bool previews = MoveDirectory(legacy.Previews, destination.Previews);
        // Each move skips a piece already at its destination, so running this again after a crash
        // moves only what is still left.
        bool mirrorIndex = MoveDatabase(legacy.MirrorIndex, destination.MirrorIndex);
        bool database = MoveDatabase(legacy.Database, destination.Database);

        // The staging folder becomes the accounts folder only once every
        // piece is in it: a crash before this leaves the staging folder,
        // which says the move is not finished.
        bool completed = false;
        // The check is repeated because the accounts folder may have appeared since the first one;
        // a move over it would throw, so completed stays false instead.
        if (!Directory.Exists(accounts))
        {
            // This rename is the one step that makes the move finished; NeedsMigration reads the
            // accounts folder it creates as done.
            Directory.Move(staging, accounts);
            completed = true;
        }

        return new LegacyMove(account, previews, mirrorIndex, database, completed);
    }

    /// <summary>
    /// Moves the installation's settings off a library being folded into an
    /// account's, into the shared database that outlives it.
    ///
    /// Never over one already there: what is there now is newer.
    /// </summary>
    public static async Task LiftInstallationSettingsAsync(
        GalvabexDatabase account, AppDatabase app, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(account);
        ArgumentNullException.ThrowIfNull(app);

        IReadOnlyDictionary<string, string> fromAccount = await account.Settings
            .GetManyAsync(InstallationKeys, cancellationToken).ConfigureAwait(false);
        // With nothing to lift, the account database is left untouched, not even the remove below.
        if (fromAccount.Count == 0)
            return;

        IReadOnlyDictionary<string, string> alreadyThere = await app.Settings
            .GetManyAsync(InstallationKeys, cancellationToken).ConfigureAwait(false);
        // Keys are walked in InstallationKeys order, not the dictionary's, so what is written does
        // not depend on how either store lists them.
        List<KeyValuePair<string, string>> moved = new(fromAccount.Count);
        foreach (string key in InstallationKeys)
        {
            if (!alreadyThere.ContainsKey(key)
                && fromAccount.TryGetValue(key, out string? value))
                moved.Add(new KeyValuePair<string, string>(key, value));
        }
        // The app database is written before the account one is cleared, so a failure between the
        // two leaves the settings in both places and never in neither.
        await app.Settings.SetManyAsync(moved, cancellationToken).ConfigureAwait(false);

        // Every installation key is removed, including those the app database already had and that
        // were not copied, so the account keeps no stale copy.
        await account.Settings.RemoveManyAsync(InstallationKeys, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>Where a library written before the scheme is, under one root.</summary>
    public static AccountPaths Legacy(string root) => new(
        root,
        Path.Combine(root, "galvabex.db"),
        Path.Combine(root, "mirror.db"),
        Path.Combine(root, "previews"));

    /// <summary>The account folders a staging folder holds.</summary>
    private static IReadOnlyList<string> StagedAccounts(string staging) =>
        !Directory.Exists(staging)
            ? Array.Empty<string>()
            : new List<string>(Directory.EnumerateDirectories(staging).Select(Path.GetFileName).OfType<string>());

    /// <summary>A library's three files in one folder, under its fixed names.</summary>
    private static AccountPaths Under(string directory) => new(
        directory,
        Path.Combine(directory, "galvabex.db"),
        Path.Combine(directory, "mirror.db"),
        Path.Combine(directory, "previews"));

    /// <summary>
    /// Opens the library and the mirror beside it and closes them again, so
    /// the move below sees where the data actually sits. A missing file is
    /// skipped.
    /// </summary>
    private static async Task CheckpointAsync(AccountPaths legacy, CancellationToken cancellationToken)
    {
        await CheckpointOneAsync(legacy.Database,
            path => GalvabexDatabase.OpenAsync(path, cancellationToken)).ConfigureAwait(false);
        await CheckpointOneAsync(legacy.MirrorIndex,
            path => MirrorDatabase.OpenAsync(path, cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// The open-and-close for one file. A file that cannot be opened - held
    /// by another process, or unreadable - surfaces as an
    /// <see cref="InvalidOperationException"/> carrying a message for the user.
    /// </summary>
    private static async Task CheckpointOneAsync<T>(string path, Func<string, Task<T>> open)
        where T : IDisposable
    {
        // A missing file is no error: a legacy library may have no mirror, or nothing at all when
        // only staging is left.
        if (!File.Exists(path)) return;
        try
        {
            using T database = await open(path).ConfigureAwait(false);
        }
        catch (Exception exception) when (
            exception is InvalidOperationException
                or IOException
                or UnauthorizedAccessException
                or SqliteException)
        {
            // The path goes into the message so the user can see which file is held; the original
            // error is kept as the inner one.
            string message = Strings.Format(Text.LibraryCheckpointFailed, path);
            throw new InvalidOperationException(message, exception);
        }
    }

    /// <summary>
    /// Moves a database file together with its WAL, shared-memory and
    /// journal files, so none of them is left behind in the old folder.
    /// </summary>
    private static bool MoveDatabase(string source, string destination)
    {
        // The sidecars move before the main file, so a crash partway leaves the database still at
        // its source, where a rerun will find it and move it.
        foreach (string sidecar in DatabaseSidecars)
            MoveFile(source + sidecar, destination + sidecar);
        return MoveFile(source, destination);
    }

    /// <summary>Moves one file, where there is one to move and nothing there.</summary>
    private static bool MoveFile(string source, string destination)
    {
        if (!ShouldMove(File.Exists(source), File.Exists(destination)))
            return false;
        File.Move(source, destination);
        return true;
    }

    /// <summary>Moves one folder, where there is one to move and nothing there.</summary>
    private static bool MoveDirectory(string source, string destination)
    {
        if (!ShouldMove(Directory.Exists(source), Directory.Exists(destination)))
            return false;
        Directory.Move(source, destination);
        return true;
    }

    /// <summary>
    /// SQLite names these files by appending the suffix to the database's own name, so source plus
    /// suffix finds them.
    /// </summary>
    private static readonly string[] DatabaseSidecars = ["-wal", "-shm", "-journal"];
}

/// <summary>
/// Where one library's files are: its folder, its database, the mirror's
/// index and the previews. Each account has one, under
/// <c>accounts\{user id}\</c> of the root the settings name.
/// </summary>
public readonly record struct AccountPaths(string Directory, string Database, string MirrorIndex, string Previews);

/// <summary>
/// What <see cref="AccountStorage.MigrateAsync"/> did: the account folder the
/// library went to, which of its pieces were moved, and whether the staging
/// folder became the accounts folder.
/// </summary>
public readonly record struct LegacyMove(
    string Account, bool Previews, bool MirrorIndex, bool Database, bool Completed);
