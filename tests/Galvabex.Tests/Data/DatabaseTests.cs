/*
 * Checks the SQLite schema handling behind GalvabexDatabase, MirrorDatabase and MigrationLadder. A
 * new file is created at the latest version and reopens with its rows, a version-one file climbs
 * the ladder keeping its data, and a file whose user_version is above the ladder is refused
 * untouched. A failing step rolls back every step of its run, and a ladder with a gap fails
 * validation. SchemaVersionAtOpen gives the version found before any migration, so a new file
 * reads 0 and a reopen reads the latest.
 */
using System.Collections.Immutable;
using Galvabex.Data;
using Galvabex.Data.Migrations;
using Galvabex.Data.Model;

namespace Galvabex.Tests.Data;

public sealed class DatabaseTests
{
    [Fact]
    public async Task GalvabexDatabaseIsCreatedAtTheLatestVersionAndReopensWithItsRows()
    {
        using var temp = new TempFolder();
        var file = temp.File("account/galvabex.db");

        using (var db = await GalvabexDatabase.OpenAsync(file))
        {
            Assert.Equal(0, db.SchemaVersionAtOpen);
            await db.Media.ApplyCloudBatchAsync([], [MediaRepositoryTests.Row("a", 1_000, 7)]);
            await db.Settings.SetAsync("chat", "42");
            await db.Deletions.RecordAsync([new ChannelLink("b", 8)], 5_000);
        }

        using (var db = await GalvabexDatabase.OpenAsync(file))
        {
            Assert.Equal(MigrationLadder.LatestVersion, db.SchemaVersionAtOpen);
            Assert.Equal("a", (await db.Media.FindByIdAsync("a"))!.Id);
            Assert.Equal("42", await db.Settings.GetAsync("chat"));
            Assert.Equal(1, await db.Deletions.CountAsync());
        }
        Assert.Equal(3L, TempFolder.Scalar(file, "PRAGMA user_version;"));
    }

    [Fact]
    public async Task AVersionOneLibraryClimbsTheLadderKeepingItsRows()
    {
        using var temp = new TempFolder();
        var file = temp.File("galvabex.db");
        using (var connection = TempFolder.Open(file))
        {
            // Applying only the first step builds a version-one schema, and raw SQL then inserts
            // rows using only the columns that version has.
            MigrationLadder.Apply(connection, ImmutableArray.Create(MigrationLadder.Steps[0]), "galvabex.db");
            using var command = connection.CreateCommand();
            command.CommandText = """
                INSERT INTO media (id, filename, created_at, type, message_id, message_kind) VALUES ($id, $filename, $created_at, $type, $message_id, $message_kind);
                INSERT INTO settings (key, value) VALUES ($key, $value);
                """;
            command.Parameters.AddWithValue("$id", "old");
            command.Parameters.AddWithValue("$filename", "old.mp4");
            command.Parameters.AddWithValue("$created_at", 9);
            command.Parameters.AddWithValue("$type", "Video");
            command.Parameters.AddWithValue("$message_id", 3);
            command.Parameters.AddWithValue("$message_kind", "VIDEO");
            command.Parameters.AddWithValue("$key", "k");
            command.Parameters.AddWithValue("$value", "v");
            command.ExecuteNonQuery();
        }

        using var db = await GalvabexDatabase.OpenAsync(file);

        // At open the file reports version 1, and the rest of the ladder then runs on it.
        Assert.Equal(1, db.SchemaVersionAtOpen);
        var row = await db.Media.FindByIdAsync("old");
        // The stored "VIDEO" text reads back as MessageKind.Video, and fields added by later steps
        // come back empty or false.
        Assert.Equal(MessageKind.Video, row!.MessageKind);
        Assert.Null(row.CaptionDate);
        Assert.False(row.CloudGone);
        Assert.Equal("v", await db.Settings.GetAsync("k"));
        // The deletions table from a later step exists and takes a record, returning 1.
        Assert.Equal(1, await db.Deletions.RecordAsync([new ChannelLink("old", 3)], 10));
    }

    [Fact]
    public async Task MirrorDatabaseIsCreatedAndReopensWithItsRowsAndSettings()
    {
        using var temp = new TempFolder();
        var file = temp.File(MirrorDatabase.DatabaseName);

        using (var db = await MirrorDatabase.OpenAsync(file))
        {
            Assert.Equal(0, db.SchemaVersionAtOpen);
            await db.Entries.UpsertAsync([new MirrorEntry { Id = "a", State = MirrorState.Wanted, FirstWantedMillis = 1 }]);
            await db.Settings.SetAsync("root", @"D:\Mirror");
        }

        using (var db = await MirrorDatabase.OpenAsync(file))
        {
            Assert.Equal(1, db.SchemaVersionAtOpen);
            Assert.Equal(MirrorState.Wanted, (await db.Entries.FindByIdAsync("a"))!.State);
            Assert.Equal(@"D:\Mirror", await db.Settings.GetAsync("root"));
            // A value that is not a number reads back as null through GetInt64Async.
            Assert.Null(await db.Settings.GetInt64Async("root"));
        }
    }

    [Fact]
    public async Task AFileFromANewerBuildIsRefusedAndLeftAsItWas()
    {
        using var temp = new TempFolder();
        var file = temp.File("galvabex.db");
        // Setting user_version to 9 on an empty file makes it look newer than any step on the
        // ladder.
        TempFolder.Scalar(file, "PRAGMA user_version = 9;");

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => GalvabexDatabase.OpenAsync(file));

        Assert.Contains("schema version 9", error.Message);
        Assert.Equal(9L, TempFolder.Scalar(file, "PRAGMA user_version;"));
        // No tables are created, because the file is refused before any migration runs.
        Assert.Equal(0L, TempFolder.Scalar(file, "SELECT COUNT(*) FROM sqlite_master;"));
    }

    [Fact]
    public void AFailingStepRollsBackEveryStepBeforeIt()
    {
        using var temp = new TempFolder();
        var file = temp.File("x.db");
        using var connection = TempFolder.Open(file);
        // The same script twice: step 2 fails because step 1 already made its tables.
        var ladder = ImmutableArray.Create(new Migration(1, "one", "schema.sql"), new Migration(2, "again", "schema.sql"));

        var error = Assert.Throws<InvalidOperationException>(() => MigrationLadder.Apply(connection, ladder, "x.db"));

        Assert.StartsWith("Schema migration 2 (again) of x.db failed", error.Message);
        // The version is back to 0 with no tables, so step 1's work was rolled back along with
        // step 2.
        Assert.Equal(0L, TempFolder.Scalar(file, "PRAGMA user_version;"));
        Assert.Equal(0L, TempFolder.Scalar(file, "SELECT COUNT(*) FROM sqlite_master;"));
    }

    [Fact]
    public void ALadderWithAGapIsRefused()
    {
        // Versions 1 and then 3 leave out 2, which is the gap.
        var ladder = ImmutableArray.Create(new Migration(1, "one", "schema.sql"), new Migration(3, "three", "003_channel_deletions.sql"));

        Assert.Throws<InvalidOperationException>(() => MigrationLadder.Validate(ladder));
        // The built-in ladder passes validation.
        MigrationLadder.Validate();
    }
}
