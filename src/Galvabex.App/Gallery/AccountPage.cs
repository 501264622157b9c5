/*
 * Builds, in code, a scrolling account page with four parts: a header with a round photo or
 * initials beside the name, phone and username; a cloud gauge with photo and video counts; an
 * on-computer section with a drive gauge and a folder gauge; and a Premium row that opens a
 * Telegram link. Callers push state through Describe (who is signed in) and Show (tallies and
 * drive), and both of these, like Retext, end in Render, which rewrites every changing value from
 * the stored _face, _inCloud, _inFolder and _drive. Text and track colours live in shared
 * SolidColorBrush fields that UseTheme recolours in place. The nested Gauge and Counts controls
 * hold those same brushes, so they follow the theme without being rebuilt. Text made through Words
 * is recorded in _words so that Retext can reload it in the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvabex.App.Auth;
using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Theme;
using Galvabex.Data;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI.Text;

namespace Galvabex.App.Gallery;

/// <summary>
/// The account page: who is signed in, under a round head, then
/// everything they hold, as sizes and counts in words.
/// <para>
/// It holds three things, and they are kept apart rather than summed:
/// what their Telegram cloud holds, the folder on this computer and,
/// beneath it, the whole drive that folder sits on for scale. Adding
/// those together would count the same photo twice.
/// </para>
/// </summary>
public sealed class AccountPage : Grid
{
    /// <summary>
    /// The right-hand caption of the cloud gauge, shown where a limit would be, since the cloud
    /// total is drawn as having none.
    /// </summary>
    private const string Endless = "∞";

    private readonly StackPanel _body;
    private readonly TextBlock _heading;
    private readonly Ellipse _disc;
    private readonly TextBlock _initials;
    private readonly TextBlock _name;
    private readonly TextBlock _phone;
    private readonly TextBlock _username;
    private readonly ImageBrush _photo;
    private readonly Gauge _cloudTotal;
    private readonly Counts _cloudCounts;
    private readonly Gauge _disk;
    private readonly Gauge _folder;
    private readonly Counts _folderCounts;
    private readonly TextBlock _noFolder;
    private readonly HandButton _chooseFolder;
    private readonly StackPanel _telegram = new();
    private readonly HandRow _premiumRow;
    private readonly TextBlock _premiumState;
    private readonly TextBlock _premiumLine;
    /// <summary>
    /// Every TextBlock made by Words, paired with its string key, so Retext can reload each one.
    /// Blocks made by Line alone are not listed here and get their text from Render or from their
    /// owning control.
    /// </summary>
    private readonly List<(TextBlock Block, Text Key)> _words = new();

    /// <summary>
    /// These brushes start empty and are handed by reference to many elements. UseTheme changes
    /// their Color in place, so every holder repaints without being reassigned. Until UseTheme is
    /// first called, they carry the default colour.
    /// </summary>
    private readonly SolidColorBrush _ink = new();
    private readonly SolidColorBrush _subInk = new();
    private readonly SolidColorBrush _sectionInk = new();
    private readonly SolidColorBrush _goodInk = new();
    private readonly SolidColorBrush _track = new();
    private readonly SolidColorBrush _discFill = new();
    /// <summary>
    /// Seeded with the night foreground and never recoloured by UseTheme, so the initials keep this
    /// colour in both themes.
    /// </summary>
    private readonly SolidColorBrush _discInk = new(Palette.Night.WindowFg);
    private readonly SolidColorBrush _rowRest = new();
    private readonly SolidColorBrush _rowOver = new();

    /// <summary>
    /// Night until UseTheme says otherwise; PaintDisc reads it for the signed-out fill.
    /// </summary>
    private Palette _palette = Palette.Night;
    private string? _avatar;
    /// <summary>
    /// Starts signed out with nothing known, so the constructor's Render has a face to draw before
    /// Describe is ever called.
    /// </summary>
    private AccountFace _face = new(null, null, null, null, false, null);

    /// <summary>
    /// Unlike the folder tally and the drive, the cloud tally is not nullable, and the cloud
    /// section is always shown.
    /// </summary>
    private LibraryTally _inCloud;
    private LibraryTally? _inFolder;
    private DiskSpace? _drive;

    public AccountPage()
    {
        _body = new StackPanel { Margin = new Thickness(24) };

        var pad = new Grid();
        // MaxWidth caps the content column at 488 so lines do not stretch across a wide window.
        // The star width still lets it shrink below that.
        pad.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MaxWidth = 488 });
        pad.Children.Add(_body);

        // With horizontal scrolling disabled, the column is measured at the viewport width, so
        // long text is trimmed with an ellipsis instead of scrolling sideways.
        Children.Add(new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = pad,
        });

        _heading = Words(Text.PaneAccount, 17, _ink);
        _heading.Margin = new Thickness(0, 0, 0, 20);
        _body.Children.Add(_heading);

        _photo = new ImageBrush { Stretch = Stretch.UniformToFill };
        _disc = new Ellipse { Width = 64, Height = 64, Fill = _discFill };
        _initials = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            Foreground = _discInk,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The ellipse and the initials share the single cell of this 64 by 64 grid, so the
        // initials sit centred over the disc.
        var disc = new Grid { Width = 64, Height = 64, VerticalAlignment = VerticalAlignment.Center };
        disc.Children.Add(_disc);
        disc.Children.Add(_initials);

        _name = Line(17, _ink, FontWeights.SemiBold);
        _phone = Line(13, _subInk);
        _username = Line(13, _subInk);

        var words = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(17, 0, 0, 0),
            Spacing = 2,
        };
        words.Children.Add(_name);
        words.Children.Add(_phone);
        words.Children.Add(_username);

        var top = new Grid();
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        top.Children.Add(disc);
        top.Children.Add(words);
        // Only the words move; the disc stays in column 0, the auto-width column.
        Grid.SetColumn(words, 1);

        _body.Children.Add(top);

        // In the cloud: the total drawn in the gradient, the counts
        // beneath it in words.
        Section(Text.AccountInCloud);
        _cloudTotal = new Gauge(this, Text.AccountTotal, Unlimited());
        _body.Children.Add(_cloudTotal);
        _cloudCounts = new Counts(this);
        _body.Children.Add(_cloudCounts);

        Section(Text.AccountOnComputer);
        // A null title key means Retext never overwrites this gauge's title; Render sets it from
        // the drive name instead.
        _disk = new Gauge(this, null, new SolidColorBrush(Palette.DiskFill));
        _body.Children.Add(_disk);
        _folder = new Gauge(this, Text.AccountInFolder, new SolidColorBrush(Palette.Accent))
        {
            Margin = new Thickness(0, 20, 0, 0),
        };
        _body.Children.Add(_folder);
        _folderCounts = new Counts(this);
        _body.Children.Add(_folderCounts);

        // Shown in place of the folder gauge and its counts whenever no folder tally was given.
        _noFolder = Words(Text.AccountNoFolder, 13, _subInk);
        _noFolder.TextWrapping = TextWrapping.Wrap;
        _noFolder.Margin = new Thickness(0, 20, 0, 0);
        _body.Children.Add(_noFolder);

        // Offered only while there is no folder.
        _chooseFolder = new HandButton
        {
            Content = Strings.Of(Text.ChooseAFolder),
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 8, 0, 0),
        };
        // The page does not pick a folder itself; it only raises ChooseFolderRequested for whoever
        // listens.
        _chooseFolder.Click += (_, _) => ChooseFolderRequested?.Invoke(this, EventArgs.Empty);
        _body.Children.Add(_chooseFolder);

        // The overload with no target panel is used so the heading goes into _telegram. Render
        // hides that panel as a whole when Premium status is unknown.
        _telegram.Children.Add(Section(Text.AccountTelegramSection, null));
        var premium = Words(Text.AccountPremium, 13, _ink);
        premium.FontWeight = FontWeights.SemiBold;
        _premiumState = Line(13, _subInk);
        _premiumState.HorizontalAlignment = HorizontalAlignment.Right;
        _premiumLine = Line(13, _subInk);
        _premiumLine.TextWrapping = TextWrapping.Wrap;
        _premiumLine.Margin = new Thickness(0, 2, 0, 0);

        // The negative horizontal margin, matched by the padding, lets the hover background reach
        // 8 pixels past the text column while the text stays aligned with the rest of the page.
        _premiumRow = new HandRow
        {
            Margin = new Thickness(-8, 0, -8, 0),
            Padding = new Thickness(8, 6, 8, 6),
            CornerRadius = new CornerRadius(4),
            Background = _rowRest,
            IsTabStop = true,
            UseSystemFocusVisuals = true,
        };
        _premiumRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _premiumRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _premiumRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _premiumRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _premiumRow.Children.Add(premium);
        _premiumRow.Children.Add(_premiumState);
        _premiumRow.Children.Add(_premiumLine);
        Grid.SetColumn(_premiumState, 1);
        Grid.SetRow(_premiumLine, 1);
        Grid.SetColumnSpan(_premiumLine, 2);
        // Marked as content so assistive tools treat the row as one item; its name is composed in
        // Render.
        AutomationProperties.SetAccessibilityView(_premiumRow, AccessibilityView.Content);

        // Hover swaps between two brushes whose colours UseTheme keeps current.
        _premiumRow.PointerEntered += (_, _) => _premiumRow.Background = _rowOver;
        _premiumRow.PointerExited += (_, _) => _premiumRow.Background = _rowRest;
        // Pointer and keyboard both open the same link; Handled stops the event from bubbling to
        // parent elements.
        _premiumRow.PointerPressed += (_, e) =>
        {
            TelegramLinks.OpenPremium();
            e.Handled = true;
        };
        _premiumRow.KeyDown += (_, e) =>
        {
            // Enter and Space mirror a button's activation keys, since this row is a Grid and not
            // a button.
            if (e.Key is Windows.System.VirtualKey.Enter or Windows.System.VirtualKey.Space)
            {
                TelegramLinks.OpenPremium();
                e.Handled = true;
            }
        };

        _telegram.Children.Add(_premiumRow);
        _body.Children.Add(_telegram);

        Render();
    }

    /// <summary>Someone wants a folder.</summary>
    public event EventHandler? ChooseFolderRequested;

    /// <summary>Who is signed in, where Telegram has reported it.</summary>
    public void Describe(AccountFace face)
    {
        // A null face is refused; an unknown account is expressed through the face's own empty
        // fields instead.
        ArgumentNullException.ThrowIfNull(face);
        _face = face;
        Render();
    }

    /// <summary>
    /// What there is to count with: the cloud's total, and the folder's
    /// and its drive's when the library is on disk. The drive is optional
    /// rather than defaulted to zero, so an unknown drive is hidden
    /// rather than shown as empty.
    /// </summary>
    public void Show(LibraryTally inCloud, LibraryTally? inFolder, DiskSpace? drive)
    {
        // Passing null for inFolder hides the folder gauge and its counts and offers the folder
        // button; passing null for drive hides the drive gauge.
        _inCloud = inCloud;
        _inFolder = inFolder;
        _drive = drive;
        Render();
    }

    /// <summary>Words follow the language, live.</summary>
    public void Retext()
    {
        foreach (var (block, key) in _words)
        {
            block.Text = Strings.Of(key);
        }

        // The button's content is not a Words block, so it is reloaded here by hand.
        _chooseFolder.Content = Strings.Of(Text.ChooseAFolder);
        _cloudTotal.Retext();
        _folder.Retext();
        _cloudCounts.Retext();
        _folderCounts.Retext();
        // Render runs last because it rebuilds text that mixes localised pieces with data, such as
        // the drive title and the Premium row's accessible name.
        Render();
    }

    /// <summary>Day or night, live.</summary>
    public void UseTheme(ThemeMode mode)
    {
        var palette = Palette.For(mode);
        _palette = palette;
        // The background gets a fresh brush each time because no child element shares it.
        Background = new SolidColorBrush(palette.WindowBg);
        _ink.Color = palette.WindowFg;
        _subInk.Color = palette.WindowSubTextFg;
        _sectionInk.Color = palette.WindowActiveTextFg;
        _goodInk.Color = palette.GoodFg;
        _track.Color = palette.InputBorderFg;
        _rowOver.Color = palette.WindowBgOver;
        _rowRest.Color = Palette.Clear(palette.WindowBgOver);

        PaintDisc();
        Box.Ring(_premiumRow, palette.WindowActiveTextFg);

        // RequestedTheme lets built-in controls, such as the button and the scroll bars, take the
        // matching light or dark look.
        RequestedTheme = mode == Theme.ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark;
    }

    /// <summary>
    /// Accent while signed in; otherwise the quieter fill, no colour of
    /// its own.
    /// </summary>
    private void PaintDisc()
    {
        _discFill.Color = _face.SignedIn ? Palette.Accent : _palette.WindowBgRipple;
    }

    private void Render()
    {
        _name.Text = SignInGate.CoverName(_face.SignedIn, _face.Name);
        _initials.Text = Initials.Of(_face.Name);
        PaintDisc();
        Shown(_phone, PhoneFormat.Display(_face.Phone));
        // A null or empty username collapses the line; otherwise it gets an @ prefix, so "someone"
        // shows as "@someone".
        Shown(_username, _face.Username is { Length: > 0 } u ? "@" + u : string.Empty);

        // Runs on every Render; ShowAvatar returns early when the path is unchanged and an image
        // is already loaded.
        ShowAvatar(_face.AvatarPath);

        // A share of 1 fills the whole track, so the gradient runs end to end beside the endless
        // sign.
        _cloudTotal.Show(FileSizes.Say(_inCloud.Bytes), Endless, 1);
        _cloudCounts.Show(_inCloud);

        if (_drive is { } drive)
        {
            _disk.Visibility = Visibility.Visible;
            // The title includes the drive name through a format string, which is why Render sets
            // it rather than Retext.
            _disk.Title = Strings.Format(Text.AccountDisk, drive.Name);
            _disk.Show(FileSizes.Say(drive.Used), FileSizes.Say(drive.Total), AccountTotals.Share(drive.Used, drive.Total));
        }
        else
        {
            _disk.Visibility = Visibility.Collapsed;
        }

        // The folder gauge and its counts flip together against the note and the button, so
        // exactly one of the two pairs is visible.
        var on = _inFolder is not null;
        _folder.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        _folderCounts.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        _noFolder.Visibility = on ? Visibility.Collapsed : Visibility.Visible;
        _chooseFolder.Visibility = on ? Visibility.Collapsed : Visibility.Visible;

        if (_inFolder is { } folder)
        {
            // With no drive known, driveUsed is 0. The right caption is then left empty, and
            // whatever Share returns is clamped into 0 to 1 by Gauge.Show.
            var driveUsed = _drive?.Used ?? 0L;
            _folder.Show(
                FileSizes.Say(folder.Bytes),
                driveUsed > 0 ? FileSizes.Say(driveUsed) : string.Empty,
                AccountTotals.Share(folder.Bytes, driveUsed));
            _folderCounts.Show(folder);
        }

        // A null Premium hides the whole Telegram section. The row's text is still filled in
        // below, with null read as false.
        _telegram.Visibility = _face.Premium is null ? Visibility.Collapsed : Visibility.Visible;
        var premium = _face.Premium ?? false;
        _premiumState.Text = Strings.Of(premium ? Text.AccountPremiumOn : Text.AccountPremiumOff);
        _premiumState.Foreground = premium ? _goodInk : _subInk;
        _premiumState.FontWeight = premium ? FontWeights.SemiBold : FontWeights.Normal;
        _premiumLine.Text = Strings.Of(premium
            ? Text.AccountPremiumFast
            : Text.AccountPremiumSlow);
        // The accessible name joins the label, the state and the explanation with a comma and a
        // full stop, so the row reads as one phrase.
        AutomationProperties.SetName(
            _premiumRow,
            Strings.Of(Text.AccountPremium) + ", " + _premiumState.Text + ". " + _premiumLine.Text);
    }

    /// <summary>
    /// Their photo fills the round head when it has come down; until
    /// then, and for everyone without one, the initials sit over the
    /// same round shape rather than a blank disc.
    /// </summary>
    private void ShowAvatar(string? path)
    {
        // Reloading is skipped only when the same path already produced an image. A path that
        // earlier gave no image is tried again, so a photo that has since been downloaded appears.
        if (string.Equals(path, _avatar, StringComparison.Ordinal) && _photo.ImageSource is not null)
        {
            return;
        }

        _avatar = path;
        var full = false;
        try
        {
            // A missing file falls back to the initials without an exception. The catch below
            // covers paths that the Uri or file access rejects.
            if (path is { Length: > 0 } p && System.IO.File.Exists(p))
            {
                _photo.ImageSource = new BitmapImage(new Uri(p));
                full = true;
            }
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or UriFormatException)
        {
            // A photo that will not open leaves the initials showing;
            // the disc never looks blank.
        }

        if (!full)
        {
            _photo.ImageSource = null;
        }

        // The ellipse is filled either with the photo brush or with the themed disc brush, and the
        // initials are hidden only while a photo shows.
        _disc.Fill = full ? _photo : _discFill;
        _initials.Visibility = full ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>A heading, ready for whatever content it introduces.</summary>
    private TextBlock Section(Text title, StackPanel? into)
    {
        // Every heading shares this 13-point semibold style, with extra space above.
        var block = Words(title, 13, _sectionInk);
        block.FontWeight = FontWeights.SemiBold;
        block.Margin = new Thickness(0, 24, 0, 8);
        // With a null target, the block is only built, so the caller can place it.
        into?.Children.Add(block);
        return block;
    }

    /// <summary>A heading placed straight on the page.</summary>
    private void Section(Text title)
    {
        Section(title, _body);
    }

    /// <summary>Words that re-read with the language.</summary>
    private TextBlock Words(Text key, double size, Brush ink)
    {
        var block = Line(size, ink);
        block.Text = Strings.Of(key);
        // Registering here is what makes the block follow Retext.
        _words.Add((block, key));
        return block;
    }

    /// <summary>
    /// Text is trimmed with an ellipsis instead of wrapping, unless a caller sets TextWrapping
    /// afterwards, as the no-folder note and the Premium line do.
    /// </summary>
    private static TextBlock Line(double size, Brush ink, FontWeight? weight = null) =>
        new()
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = size,
            FontWeight = weight ?? FontWeights.Normal,
            Foreground = ink,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

    /// <summary>Whole, or not there at all; nothing is said about a missing name.</summary>
    private static void Shown(TextBlock block, string text)
    {
        block.Text = text;
        block.Visibility = text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>The gradient for a total without a limit.</summary>
    private static LinearGradientBrush Unlimited()
    {
        var brush = new LinearGradientBrush { StartPoint = new Windows.Foundation.Point(0, 0.5), EndPoint = new Windows.Foundation.Point(1, 0.5) };
        // The stops are spread evenly from 0 to 1: with three colours, the offsets are 0, 0.5 and
        // 1. A single colour sits at 0, which avoids dividing by zero.
        for (var i = 0; i < Palette.Unlimited.Count; i++)
        {
            brush.GradientStops.Add(new GradientStop { Color = Palette.Unlimited[i], Offset = Palette.Unlimited.Count == 1 ? 0 : i / (double)(Palette.Unlimited.Count - 1) });
        }

        return brush;
    }

    /// <summary>
    /// Their cloud, their folder, or their drive: a title, a filled track,
    /// and the size spoken beside the limit it fills towards.
    /// </summary>
    private sealed class Gauge : StackPanel
    {
        /// <summary>
        /// Null when the title is set from outside through Title.
        /// </summary>
        private readonly Text? _key;
        private readonly TextBlock _title;
        private readonly TextBlock _left;
        private readonly TextBlock _right;
        /// <summary>
        /// The track's two star columns; their widths are the filled and remaining fractions.
        /// </summary>
        private readonly ColumnDefinition _filled = new();
        private readonly ColumnDefinition _rest = new();

        public Gauge(AccountPage page, Text? title, Brush fill)
        {
            _key = title;
            _title = Line(13, page._ink, FontWeights.SemiBold);

            _left = Line(13, page._subInk);
            _right = Line(13, page._subInk);
            _right.HorizontalAlignment = HorizontalAlignment.Right;

            var captions = new Grid { Margin = new Thickness(0, 2, 0, 0) };
            captions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            captions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            captions.Children.Add(_left);
            captions.Children.Add(_right);
            Grid.SetColumn(_right, 1);

            var track = new Grid { Height = 6, CornerRadius = new CornerRadius(3), Background = page._track, Margin = new Thickness(0, 6, 0, 0) };
            track.ColumnDefinitions.Add(_filled);
            track.ColumnDefinitions.Add(_rest);
            // The fill border sits only in column 0, so its width follows _filled.
            track.Children.Add(new Border { Background = fill, CornerRadius = new CornerRadius(3) });

            Children.Add(_title);
            Children.Add(captions);
            Children.Add(track);

            // The gauge is drawing, not reading.
            AutomationProperties.SetAccessibilityView(track, AccessibilityView.Raw);
            // Run in the constructor so the title has text before the first Show.
            Retext();
        }

        public string Title
        {
            set => _title.Text = value;
        }

        public void Retext()
        {
            if (_key is { } key)
            {
                _title.Text = Strings.Of(key);
            }
        }

        /// <summary>
        /// One filled column and one empty one in the ratio, clamped so an
        /// overfull share fills the track rather than overrunning it.
        /// </summary>
        public void Show(string left, string right, double share)
        {
            _left.Text = left;
            _right.Text = right;

            // A share of 0.3 gives star widths 0.3 and 0.7. A share of 1.4 clamps to 1 and 0, a
            // full track, and a negative share shows an empty one.
            var filled = Math.Clamp(share, 0d, 1d);
            _filled.Width = new GridLength(filled, GridUnitType.Star);
            _rest.Width = new GridLength(1 - filled, GridUnitType.Star);

            // Empty parts are dropped, so a gauge with no right caption is read as its title and
            // size only.
            AutomationProperties.SetName(this,
                string.Join(", ", new[] { _title.Text, left, right }.Where(part => part.Length > 0)));
        }
    }

    /// <summary>
    /// One photo count and one video count, in words, each with its
    /// label beneath. Kept as one object because the two always speak
    /// together.
    /// </summary>
    private sealed class Counts : StackPanel
    {
        private readonly TextBlock _photos;
        private readonly TextBlock _videos;
        private readonly TextBlock _photosLabel;
        private readonly TextBlock _videosLabel;

        public Counts(AccountPage page)
        {
            Orientation = Orientation.Horizontal;
            Margin = new Thickness(0, 12, 0, 0);

            (_photos, _photosLabel) = Column(page);
            (_videos, _videosLabel) = Column(page);
            Retext();
        }

        public void Retext()
        {
            _photosLabel.Text = Strings.Of(Text.AccountPhotos);
            _videosLabel.Text = Strings.Of(Text.AccountVideos);
        }

        public void Show(LibraryTally tally)
        {
            // N0 writes whole numbers with the group separators of the current language's culture,
            // so 12345 becomes "12,345" in English.
            _photos.Text = tally.Photos.ToString("N0", Strings.Culture);
            _videos.Text = tally.Videos.ToString("N0", Strings.Culture);
            // These names use the label text as it is at this moment. The page's Retext ends in
            // Render, which calls Show again and refreshes them.
            AutomationProperties.SetName(_photos, _photos.Text + " " + _photosLabel.Text);
            AutomationProperties.SetName(_videos, _videos.Text + " " + _videosLabel.Text);
        }

        /// <summary>
        /// Each call appends a new 140-wide column to this panel, so the order of the two calls in
        /// the constructor puts photos on the left and videos on the right.
        /// </summary>
        private (TextBlock Count, TextBlock Label) Column(AccountPage page)
        {
            var count = Line(15, page._ink, FontWeights.SemiBold);
            var label = Line(13, page._subInk);
            var column = new StackPanel { Width = 140, Spacing = 2 };
            column.Children.Add(count);
            column.Children.Add(label);
            Children.Add(column);
            return (count, label);
        }
    }
}
