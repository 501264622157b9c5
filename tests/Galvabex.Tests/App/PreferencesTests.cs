/*
 * Checks that preference switches written to a new app database survive a reopen, and that
 * Preferences.Parse fills any key that was never written with its default. Each switch is written
 * as an Int64 under Preferences.KeyOf, and a lookup reads it back, returning null for a missing
 * key.
 */
using System.Globalization;
using Galvabex.App.Shell;
using Galvabex.Data;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.App;

public sealed class PreferencesTests
{
    [Fact]
    public async Task SwitchesWrittenToTheAppDatabaseReadBackAndUnwrittenOnesKeepTheirDefault()
    {
        using var temp = new TempFolder();
        var path = temp.File("app.db");
        using (var db = await AppDatabase.OpenAsync(path))
        {
            // A new file reports schema version 0 at open, and the reopen reports 1, the version
            // this first open left in the file.
            Assert.Equal(0, db.SchemaVersionAtOpen);
            foreach (var (kind, on) in new[] { (Preference.CloseToTray, false), (Preference.VideoLoop, true) })
                await db.Settings.SetInt64Async(Preferences.KeyOf(kind), Preferences.Store(on));
        }

        using (var db = await AppDatabase.OpenAsync(path))
        {
            Assert.Equal(1, db.SchemaVersionAtOpen);
            var stored = await db.Settings.GetManyAsync(Preferences.Keys);
            // A key that was never stored gives null here, which Parse takes as unwritten, so that
            // preference keeps its default.
            var read = Preferences.Parse(key => stored.TryGetValue(key, out var value)
                ? long.Parse(value, CultureInfo.InvariantCulture) : null);
            Assert.Equal(Preferences.Default.With(Preference.CloseToTray, false).With(Preference.VideoLoop, true), read);
        }
    }
}
