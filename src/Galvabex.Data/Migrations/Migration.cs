using System.Collections.Immutable;
using System.Globalization;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace Galvabex.Data.Migrations;

/// <summary>
/// One step of the migration ladder: the schema moves from the previous
/// version to <see cref="Version"/>.
/// </summary>
/// <param name="Version">The <c>PRAGMA user_version</c> the database is at once this step has run.</param>
/// <param name="Description">Human-readable, shown in the error that names a failing step.</param>
/// <param name="ResourceName">
/// The step's <c>.sql</c> file, read as an embedded resource by its manifest
/// logical name and run as one command inside the migration transaction.
/// </param>
internal sealed record Migration(
    int Version,
    string Description,
    string ResourceName);

/// <summary>
/// Opens <c>galvabex.db</c> at its current schema version, migrating forward
/// when the file is older.
/// </summary>
/// <remarks>
/// <c>PRAGMA user_version</c> is read inside the <em>same</em> transaction that
/// runs the steps, and the version bump, the last thing written, commits or
/// rolls back with them. Steps at or below the stored version are skipped. A
/// failing upgrade rolls back cleanly (a half-applied step never becomes the
/// new version) and throws, rather than shipping a managed-but-broken database.
/// </remarks>
internal static class MigrationLadder
{
    /// <summary>
    /// The file name that appears in every diagnostic out of this phase. The
    /// directory is deliberately never shown.
    /// </summary>
    private const string GalvabexDatabaseName = "galvabex.db";

    /// <summary>
    /// Shared by LatestVersionOf and Validate so both refusals of an empty or default array read
    /// the same.
    /// </summary>
    private const string EmptyLadder =
        "A migration ladder has to have at least one step; an empty one would " +
        "leave a database at version 0 with none of the tables its queries name.";

    internal static int LatestVersion => LatestVersionOf(Steps);

    /// <summary>
    /// The highest version of <paramref name="steps"/>: the version of its
    /// last step.
    /// </summary>
    internal static int LatestVersionOf(ImmutableArray<Migration> steps)
    {
        if (steps.IsDefaultOrEmpty)
            throw new InvalidOperationException(EmptyLadder);

        // The last step's version is the latest only because Validate has already required
        // versions 1..N in order; an unvalidated ladder such as 1, 3, 2 would report 2.
        return steps[^1].Version;
    }

    /// <summary>
    /// Brings the database to the latest schema version and returns the
    /// version the file was at before this call.
    /// </summary>
    /// <returns>
    /// The version the file was *at before this call* (0 for a brand-new,
    /// empty database).
    /// </returns>
    /// <remarks>
    /// Uses the shared static <see cref="Steps"/> ladder.
    /// </remarks>
    internal static int Apply(SqliteConnection connection)
        => Apply(connection, Steps, GalvabexDatabaseName);

    /// <summary>
    /// The runner proper — the given ladder applied to an open connection,
    /// with the diagnostic’s database label passed in so the phase’s
    /// no-directory guarantee still holds. Taking the ladder rather than
    /// assuming <see cref="Steps"/> lets a test drive the runner with a ladder
    /// of its own.
    /// </summary>
    internal static int Apply(
        SqliteConnection connection,
        ImmutableArray<Migration> steps,
        string databaseName)
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentException.ThrowIfNullOrEmpty(databaseName);

        // Validation runs before the transaction opens, so a malformed ladder fails without
        // touching the database.
        Validate(steps);
        var latest = LatestVersionOf(steps);

        using var transaction = connection.BeginTransaction();
        // Reading the version inside the transaction means the steps chosen below and the version
        // written at the end are judged against the same state.
        var previous = ReadUserVersion(connection, transaction);

        // A newer file is refused before any step runs; the transaction is disposed uncommitted,
        // so nothing changes.
        if (previous > latest)
        {
            throw new InvalidOperationException(
                $"{databaseName} is at schema version {previous.ToString(CultureInfo.InvariantCulture)}, " +
                $"which is newer than this build understands " +
                $"({latest.ToString(CultureInfo.InvariantCulture)}). It was written by a " +
                "later version of Galvabex. Downgrading is not supported.");
        }

        foreach (var step in steps)
        {
            // With a file at version 2 and a ladder of 1..3, only step 3 runs.
            if (step.Version <= previous)
            {
                continue; // already applied in this file
            }

            try
            {
                Execute(connection, transaction, ReadResource(step.ResourceName));
            }
            catch (SqliteException ex)
            {
                // Disposing the uncommitted transaction rolls back every step run so far, which is
                // what makes "unchanged" in this message true.
                throw new InvalidOperationException(
                    $"Schema migration {step.Version.ToString(CultureInfo.InvariantCulture)} " +
                    $"({step.Description}) of {databaseName} failed; the database is unchanged.",
                    ex);
            }
        }

        // When the file is already at the latest version nothing is written, and the commit below
        // ends a transaction that changed nothing.
        if (latest > previous)
        {
            // PRAGMA cannot take a bound parameter; latest is an int we own.
            WriteUserVersion(connection, transaction, latest);
        }

        transaction.Commit();
        // Returns the version before this call, so 0 means the whole ladder ran on a new file.
        return previous;
    }

    /// <summary>
    /// Refuses a ladder that could not be appended to safely: versions 1..N
    /// with no gaps and no renumbering (append only; never edit a released
    /// step).
    /// </summary>
    internal static void Validate()
    {
        Validate(Steps);
    }

    /// <inheritdoc cref="Validate()"/>
    internal static void Validate(ImmutableArray<Migration> steps)
    {
        if (steps.IsDefaultOrEmpty)
        {
            throw new InvalidOperationException(EmptyLadder);
        }

        // Index i must hold version i + 1; a ladder of 1, 2, 4 fails at index 2.
        for (var expected = 1; expected <= steps.Length; expected++)
        {
            if (steps[expected - 1].Version != expected)
            {
                throw new InvalidOperationException(
                    $"The migration ladder is not contiguous: step at index " +
                    $"{(expected - 1).ToString(CultureInfo.InvariantCulture)} claims version " +
                    $"{steps[expected - 1].Version.ToString(CultureInfo.InvariantCulture)}, expected " +
                    $"{expected.ToString(CultureInfo.InvariantCulture)}. Versions are 1..N with no " +
                    "gaps and no renumbering.");
            }
        }
    }

    /// <summary>
    /// Reads a SQL resource by its manifest logical name.
    ///
    /// GetManifestResourceStream returns null when the logical name is unknown,
    /// and StreamReader(null) throws at a distance, so a missing resource is
    /// reported here, with the names that are present.
    /// </summary>
    internal static string ReadResource(string logicalName)
    {
        var assembly = typeof(MigrationLadder).GetTypeInfo().Assembly;
        // The null check has to come before the reader is built, so the error can list the names
        // that are present.
        using var stream = assembly.GetManifestResourceStream(logicalName)
            ?? throw new InvalidOperationException(
                $"Embedded SQL resource '{logicalName}' is missing. Add it to Galvabex.Data.csproj " +
                $"with an explicit LogicalName. Present: {string.Join(", ", assembly.GetManifestResourceNames())}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    private static int ReadUserVersion(SqliteConnection connection, SqliteTransaction? transaction)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "PRAGMA user_version;";
        return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
    }

    private static void WriteUserVersion(SqliteConnection connection, SqliteTransaction? transaction, int version)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "PRAGMA user_version = " + version.ToString(CultureInfo.InvariantCulture) + ";";
        command.ExecuteNonQuery();
    }

    private static void Execute(SqliteConnection connection, SqliteTransaction? transaction, string sql)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// The whole ladder, in the order a database climbs: 1 → 2 → 3. A fresh
    /// database climbs it all in order; an existing one runs only the steps
    /// above its <c>user_version</c>. Append the next step the same way —
    /// adding a step is appending a file plus one entry here.
    /// </summary>
    internal static readonly ImmutableArray<Migration> Steps = ImmutableArray.Create(
        new Migration(1, "initial schema: media, settings", "schema.sql"),
        new Migration(2, "media.caption_date: the day the caption named", "002_caption_date.sql"),
        new Migration(3, "channel_deletions: what this app deleted from the channel", "003_channel_deletions.sql"));
}
