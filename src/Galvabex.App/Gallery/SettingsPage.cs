/*
 * Builds the Settings pane as one scrolling column and keeps it in step with what its owner tells
 * it. The constructor creates every control, wires each press or choice to a page event, and
 * stacks the controls into _body in display order. After that, the owner pushes state in through
 * ShowPreferences, ShowCache, Describe, Say and Updating, restyles the page through UseTheme and
 * rewrites its words through Retext. Switch rows are kept by preference kind, and section headings
 * carry their text key in Tag, so both can be repainted and retexted later.
 */
using Galvabex.App.Auth;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;

namespace Galvabex.App.Gallery;

/// <summary>
/// Sidebar → Settings. The page lays out, it decides nothing: it shows what it
/// is given and reports what was pressed.
/// </summary>
public sealed class SettingsPage : Grid
{
    /// <summary>
    /// The website line's leading words, kept apart from the link so Retext can rewrite them
    /// without rebuilding the link.
    /// </summary>
    private readonly Run _websiteLabel = new();
    /// <summary>
    /// Shared ink for the website link. UseTheme recolours this brush in place, so the link made
    /// once in the constructor follows the theme.
    /// </summary>
    private readonly SolidColorBrush _linkInk = new();
    /// <summary>
    /// The scrolled column that every control is added to, in the order the constructor calls Add.
    /// </summary>
    private readonly StackPanel _body = new();
    private readonly TextBlock _heading;
    /// <summary>
    /// Section headings, kept so Retext and UseTheme can reach them; each holds its Text key in
    /// Tag.
    /// </summary>
    private readonly List<TextBlock> _sections = [];
    /// <summary>
    /// One row per preference kind, walked by ShowPreferences, Retext and UseTheme. Dictionary.Add
    /// throws on a repeated key, so Switch cannot register a kind twice.
    /// </summary>
    private readonly Dictionary<Preference, SwitchRow> _switches = [];
    private readonly TextBlock _themeLabel;
    private readonly ThemeChooser _theme;
    private readonly TextBlock _languageLabel;
    private readonly LanguageChooser _language;
    private readonly TextBlock _account;
    private readonly TextBlock _channel;
    private readonly TextBlock _version;
    private readonly HandButton _update;
    private readonly TextBlock _website;
    private readonly HandButton _chooseChannel;
    private readonly HandButton _logOut;
    private readonly TextBlock _cache;
    private readonly HandButton _clearCache;
    /// <summary>
    /// The last palette UseTheme applied, reused by ShowPreferences so that freshly set rows take
    /// the current colours. It stays Night until a theme is applied.
    /// </summary>
    private Palette _palette = Palette.Night;

    /// One brush per role for the dressed button, repainted when the theme
    /// changes rather than replaced.
    private readonly SolidColorBrush _clear = new(Colors.Transparent);
    private readonly SolidColorBrush _attentionInk = new();
    private readonly SolidColorBrush _hoverFill = new();
    private readonly SolidColorBrush _pressFill = new();
    private readonly SolidColorBrush _subInk = new();

    /// A switch was turned — the parent persists it and acts on it where it
    /// matters.
    public event EventHandler<PreferenceChange>? PreferenceChanged;

    /// Settings → Storage's "Clear cached images" was pressed.
    public event EventHandler? ClearCacheRequested;

    /// Settings → About's Update button was pressed.
    public event EventHandler? UpdateRequested;

    /// Shows the switches as given; the autostart entry is passed apart from
    /// <see cref="Preferences"/> because its truth lives outside them.
    public void ShowPreferences(Preferences preferences, bool launchAtStartup)
    {
        // Throws before any row is touched, so a null leaves every switch as it was.
        ArgumentNullException.ThrowIfNull(preferences);

        foreach (var (kind, row) in _switches)
        {
            // Maps each row's kind to its value. A kind without an arm here is shown as off.
            var on = kind switch
            {
                Preference.LaunchAtStartup => launchAtStartup,
                Preference.StartMinimised => preferences.StartMinimised,
                Preference.CloseToTray => preferences.CloseToTray,
                Preference.VideoAutoplay => preferences.VideoAutoplay,
                Preference.VideoLoop => preferences.VideoLoop,
                Preference.CheckForUpdates => preferences.CheckForUpdates,
                _ => false,
            };
            row.Set(on, false);
            // Painted with the stored palette right after the state is set, so the row's new state
            // takes the current theme's colours.
            row.Paint(_palette);
        }
    }

    /// The line under Storage: the total read from the app's own cache folder,
    /// or that it could not be read. <paramref name="canClear"/> turns the
    /// button on: there is someone to belong to and something to empty.
    public void ShowCache(long? bytes, bool canClear)
    {
        // For example, 2048 bytes gives the CacheSize text filled with FileSizes.Say(2048), and
        // null gives the CacheUnknown text.
        _cache.Text = bytes is { } size
            ? Strings.Format(Text.CacheSize, FileSizes.Say(size))
            : Strings.Of(Text.CacheUnknown);
        // The button is on only when the owner allows it and the size is known and above zero. A
        // null, 0 or negative total leaves it off even when canClear is true.
        _clearCache.IsEnabled = canClear && bytes is > 0;
    }

    public event EventHandler<ThemeChoice>? ThemeChosen;

    public event EventHandler<Language>? LanguageChosen;

    public event EventHandler? LogOutRequested;

    public event EventHandler? ChooseChannelRequested;

    /// <summary>
    /// The order of the Add, Section and Switch calls at the end of this constructor is the order
    /// the controls appear on screen.
    /// </summary>
    public SettingsPage()
    {
        // Horizontal scrolling is disabled, which holds the column to the page's width so the
        // cache line wraps instead of scrolling sideways.
        Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = _body,
        });

        // Starts empty until ShowCache fills it. The 440 width cap makes a long cache message
        // wrap.
        _cache = Label(string.Empty, 13);
        _cache.TextWrapping = TextWrapping.Wrap;
        _cache.MaxWidth = 440;
        _cache.HorizontalAlignment = HorizontalAlignment.Left;

        // Stays off until ShowCache enables it.
        _clearCache = new HandButton { Content = Strings.Of(Text.ClearCache), HorizontalAlignment = HorizontalAlignment.Left, IsEnabled = false };
        _clearCache.Click += (_, _) => ClearCacheRequested?.Invoke(this, EventArgs.Empty);

        // Stays hidden until Say reports an offer.
        _update = new HandButton { Content = Strings.Of(Text.UpdateNow), HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
        _update.Click += (_, _) => UpdateRequested?.Invoke(this, EventArgs.Empty);


        _heading = Label(Strings.Of(Text.PaneSettings), 17);
        _themeLabel = Label(Strings.Of(Text.ThemeLabel), 13);
        _languageLabel = Label(Strings.Of(Text.LanguageLabel), 13);
        _account = Label(string.Empty, 13);
        _channel = Label(string.Empty, 13);
        _version = Label(string.Empty, 13);
        // The trailing space separates the label from the link inline that follows it.
        _websiteLabel.Text = Strings.Of(Text.WebsiteLabel) + " ";
        _website = Label(string.Empty, 13);
        _website.Inlines.Add(_websiteLabel);
        // The link is given _linkInk, so recolouring that brush in UseTheme also recolours the
        // link.
        _website.Inlines.Add(Website.Link(_linkInk));

        // The chooser's margin is set here and passed back to Add below, which assigns it
        // unchanged.
        _theme = new ThemeChooser { Margin = new Thickness(24, 6, 0, 0) };
        _theme.Chosen += (_, choice) => ThemeChosen?.Invoke(this, choice);

        _language = new LanguageChooser { Margin = new Thickness(24, 6, 0, 0) };
        _language.Chosen += (_, language) => LanguageChosen?.Invoke(this, language);

        // Stays hidden until Describe allows a channel to be chosen.
        _chooseChannel = new HandButton { Content = Strings.Of(Text.ChooseAChannel), HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
        _chooseChannel.Click += (_, _) => ChooseChannelRequested?.Invoke(this, EventArgs.Empty);

        // The only button here given a border and rounded corners. Dress then points its button
        // resources at the page's shared brushes.
        _logOut = new HandButton
        {
            Content = Strings.Of(Text.LogOut),
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(12, 6, 12, 6),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Visibility = Visibility.Collapsed,
        };
        // Field initialisers run before this constructor body, so the shared brushes already exist
        // when Dress stores them.
        Dress(_logOut);
        _logOut.Click += (_, _) => LogOutRequested?.Invoke(this, EventArgs.Empty);

        Add(_heading, new Thickness(24, 24, 0, 12));
        Add(_themeLabel, new Thickness(24, 0, 0, 0));
        Add(_theme, _theme.Margin);
        Add(_languageLabel, new Thickness(24, 12, 0, 0));
        Add(_language, _language.Margin);
        Section(Text.SettingsStartupSection);
        Switch(Text.LaunchAtStartup, Preference.LaunchAtStartup);
        Switch(Text.StartMinimised, Preference.StartMinimised);
        Switch(Text.CloseToTray, Preference.CloseToTray);
        Section(Text.SettingsVideoSection);
        Switch(Text.VideoAutoplay, Preference.VideoAutoplay);
        Switch(Text.VideoLoop, Preference.VideoLoop);
        Section(Text.SettingsStorageSection);
        Add(_cache, new Thickness(24, 6, 24, 0));
        Add(_clearCache, new Thickness(24, 8, 0, 0));
        Section(Text.SettingsAccountSection);
        Add(_account, new Thickness(24, 0, 0, 0));
        Add(_channel, new Thickness(24, 6, 0, 0));
        Add(_chooseChannel, new Thickness(24, 8, 0, 0));
        Add(_logOut, new Thickness(24, 12, 0, 0));
        Section(Text.SettingsAboutSection);
        // The update-check switch sits under About rather than under Startup or Video.
        Switch(Text.CheckForUpdates, Preference.CheckForUpdates);
        Add(_version, new Thickness(24, 6, 0, 0));
        Add(_update, new Thickness(24, 8, 0, 0));
        Add(_website, new Thickness(24, 6, 0, 24));
    }

    /// <summary>
    /// The theme the chooser shows as chosen.
    /// </summary>
    public ThemeChoice Chosen => _theme.Selected;

    /// <summary>
    /// Selects within the theme chooser; this overload and the Language one differ only by argument
    /// type.
    /// </summary>
    public void Select(ThemeChoice choice) => _theme.Select(choice);

    /// Picks the language the control shows as chosen.
    public void Select(Language language) => _language.Select(language);

    /// Rewrites every visible word in the current language.
    public void Retext()
    {
        // Each word is read again from Strings.Of, so this must run after the language in Strings
        // has changed for the new words to appear.
        _heading.Text = Strings.Of(Text.PaneSettings);
        _themeLabel.Text = Strings.Of(Text.ThemeLabel);
        _languageLabel.Text = Strings.Of(Text.LanguageLabel);
        _chooseChannel.Content = Strings.Of(Text.ChooseAChannel);
        _logOut.Content = Strings.Of(Text.LogOut);
        _clearCache.Content = Strings.Of(Text.ClearCache);
        _update.Content = Strings.Of(Text.UpdateNow);
        _websiteLabel.Text = Strings.Of(Text.WebsiteLabel) + " ";
        foreach (var section in _sections)
        {
            // Only headings whose Tag holds a Text key are rewritten, and Section sets that key on
            // each heading it makes.
            if (section.Tag is Text key)
            {
                section.Text = Strings.Of(key);
            }
        }

        foreach (var row in _switches.Values)
        {
            row.Retext();
        }

        // Both choosers rewrite their own options after the page's labels and rows are done.
        _theme.Retext();
        _language.Retext();
    }

    /// <summary>
    /// Shows whose account the channel is being read with, which channel is
    /// read, and — for the one that did the signing in — that it may be signed
    /// out of.
    /// </summary>
    public void Describe(string? account, long? chatId, bool canLogOut, bool canChooseChannel)
    {
        // The account line's wording comes from SignInGate.AccountLine, which receives canLogOut
        // and the account name.
        _account.Text = SignInGate.AccountLine(canLogOut, account);
        // For example, chatId 12345 gives ReadingChannelNumbered filled with 12345, and null gives
        // NoStorageChannelChosen.
        _channel.Text = chatId is null
            ? Strings.Of(Text.NoStorageChannelChosen)
            : Strings.Format(Text.ReadingChannelNumbered, chatId);
        _logOut.Visibility = canLogOut ? Visibility.Visible : Visibility.Collapsed;
        _chooseChannel.Visibility = canChooseChannel ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>About said what happened; Update is shown only while an offer
    /// stands.</summary>
    public void Say(UpdateStatus status)
    {
        // The version and the status text share a single line.
        _version.Text = Strings.Format(Text.SettingsVersionLine, status.Version, status.Text);
        _update.Visibility = status.Offer is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Turns Update off while an update runs (on is true) and back on when on is false. Whether the
    /// button is shown is left to Say.
    /// </summary>
    public void Updating(bool on) => _update.IsEnabled = !on;

    public void UseTheme(ThemeMode mode)
    {
        // The text blocks get new brushes on each call. The shared brushes further down are
        // recoloured in place instead, because buttons and the link already hold references to
        // them.
        var p = Palette.For(mode);
        Background = new SolidColorBrush(p.WindowBg);
        _heading.Foreground = new SolidColorBrush(p.WindowFg);
        foreach (var block in new[] { _themeLabel, _languageLabel, _account, _channel, _version, _website, _cache })
        {
            block.Foreground = new SolidColorBrush(p.WindowSubTextFg);
        }

        _linkInk.Color = p.WindowActiveTextFg;
        foreach (var section in _sections)
        {
            section.Foreground = new SolidColorBrush(p.WindowActiveTextFg);
        }

        // Stored before the rows are painted, so later ShowPreferences calls paint with this same
        // palette.
        _palette = p;
        foreach (var row in _switches.Values)
        {
            row.Paint(p);
        }

        _attentionInk.Color = p.AttentionFg;
        _hoverFill.Color = p.WindowBgOver;
        _pressFill.Color = p.WindowBgRipple;
        // The resting fill is Palette.Clear of the hover colour rather than plain transparent.
        _clear.Color = Palette.Clear(p.WindowBgOver);
        _subInk.Color = p.WindowSubTextFg;

        _theme.UseTheme(mode);
        _language.UseTheme(mode);
        // Day maps to the light element theme and every other mode to dark, so the controls'
        // built-in parts follow the chosen mode.
        RequestedTheme = mode == ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark;
    }

    /// <summary>
    /// Points the button's own resource keys at the shared brushes, so UseTheme can recolour the
    /// button without touching it. Disabled states use the clear fill and the sub-text ink.
    /// </summary>
    private void Dress(Control button)
    {
        var resources = button.Resources;
        resources["ButtonBackground"] = _clear;
        resources["ButtonBackgroundPointerOver"] = _hoverFill;
        resources["ButtonBackgroundPressed"] = _pressFill;
        resources["ButtonBackgroundDisabled"] = _clear;
        resources["ButtonForeground"] = _attentionInk;
        resources["ButtonForegroundPointerOver"] = _attentionInk;
        resources["ButtonForegroundPressed"] = _attentionInk;
        resources["ButtonForegroundDisabled"] = _subInk;
        resources["ButtonBorderBrush"] = _attentionInk;
        resources["ButtonBorderBrushPointerOver"] = _attentionInk;
        resources["ButtonBorderBrushPressed"] = _attentionInk;
        resources["ButtonBorderBrushDisabled"] = _subInk;
    }

    /// <summary>
    /// Sets the margin and then appends, so the order of calls decides the order on screen.
    /// </summary>
    private void Add(FrameworkElement element, Thickness margin)
    {
        element.Margin = margin;
        _body.Children.Add(element);
    }

    /// <summary>
    /// A semi-bold grouping heading, tagged with its key so it can be retexted.
    /// </summary>
    private void Section(Text title)
    {
        var label = Label(Strings.Of(title), 13);
        label.FontWeight = FontWeights.SemiBold;
        label.Tag = title;
        _sections.Add(label);
        Add(label, new Thickness(24, 24, 0, 6));
    }

    private void Switch(Text label, Preference kind)
    {
        var row = new SwitchRow(label);
        // The kind is captured for each row, so every flip is reported with its own preference.
        // The page leaves other rows as they are and does not store the new value.
        row.Flipped += (_, on) => PreferenceChanged?.Invoke(this, new PreferenceChange(kind, on));
        // Throws on a repeated kind, so each preference can have only one row.
        _switches.Add(kind, row);
        Add(row, new Thickness(16, 0, 0, 0));
    }

    /// <summary>
    /// Every label uses the same font stack, which falls back to Segoe UI when the variable font is
    /// not available.
    /// </summary>
    private static TextBlock Label(string text, double size) => new()
    {
        Text = text,
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
        FontSize = size,
    };
}

/// <summary>One switch was turned: which, and to what.</summary>
public readonly record struct PreferenceChange(Preference Kind, bool On);
