/*
 * Checks that AccountStorage.LiftInstallationSettingsAsync moves the window settings an account
 * library holds (theme, tile size, volume and language) into the app database, keeps a value the
 * app database already had, and leaves none of those keys in the account. The lifted values are
 * then read back through the same parsers the window's restore uses.
 */
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.App.Main;

public sealed class RestoreTests
{
    [Fact]
    public async Task A_librarys_old_window_settings_are_lifted_where_the_next_start_reads_them_and_the_installations_own_stay()
    {
        using var temp = new TempFolder();
        using var account = await GalvabexDatabase.OpenAsync(temp.File("galvabex.db"));
        using var app = await AppDatabase.OpenAsync(temp.File("app.db"));
        // The account holds all four keys but the app database holds only a theme, so the theme
        // shows whether the installation's own value wins over the lifted one.
        await account.Settings.SetManyAsync([new("theme", "Day"), new("tile_size", "Large"), new("volume", "40"), new("language", "Ukrainian")]);
        await app.Settings.SetAsync("theme", nameof(ThemeChoice.MatchWindows));

        await AccountStorage.LiftInstallationSettingsAsync(account, app);

        // Read as MainWindow.RestoreAsync reads them.
        var settings = await app.Settings.GetManyAsync(AccountStorage.AppDatabaseKeys);
        Assert.True(Enum.TryParse(settings["theme"], ignoreCase: true, out ThemeChoice theme) && theme == ThemeChoice.MatchWindows);
        Assert.Equal(TileScale.Large, TileScales.Parse(settings.GetValueOrDefault("tile_size")));
        // The volume is stored as the text "40" and parses to a level of 0.4.
        Assert.Equal(0.4, SoundSettings.Parse(long.Parse(settings["volume"]), null).Level);
        Assert.Equal(Language.Ukrainian, Languages.Parse(settings.GetValueOrDefault("language"), Language.English));
        // After the lift, the account library keeps none of the installation keys.
        Assert.Empty(await account.Settings.GetManyAsync(AccountStorage.InstallationKeys));
    }
}
