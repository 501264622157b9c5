using System.Collections.Generic;
using Galvabex.App.Auth;
using Galvabex.App.Localisation;
using Galvabex.App.Sync;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using Rect = Windows.Foundation.Rect;
using Text = Galvabex.App.Localisation.Text;
using Bitmap = Microsoft.UI.Xaml.Media.Imaging.BitmapImage;

namespace Galvabex.App.Shell;

/// <summary>
/// The hamburger panel: 274 wide, a 134px profile cover (48px avatar at 24,20, name and phone
/// below it), the five pane rows with the 20px glyph at 21 and the label at 61, two dividers
/// with night mode between them, log out, and the name/version footer at 21. It slides in over
/// a scrim that closes it when pressed, as does Escape.
/// </summary>
public sealed class MainMenu : Grid
{
    private const double MenuWidth = 274;
    private const double AvatarSize = 48;
    private const double CoverHeight = 134;
    private const double CoverAvatarLeft = 24;
    private const double CoverAvatarTop = 20;
    private const double CoverTextLeft = 26;
    private const double CoverNameTop = 84;
    private const double CoverPhoneTop = 103;
    private const double ToggleRight = 19;
    private const double FooterStart = 21;
    private const double FooterEnd = 20;
    private const double FooterHeight = 80;
    private const double FooterNameBottom = 38;
    private const double FooterVersionBottom = 17;
    private const double DividerHeight = 1;
    private const double LabelOffset = 61;
    private const double MenuPad = 20;
    private const double IconOffset = 21;
    private const double IconSize = 20;
    private const double RowHeight = 40;
    private const double FadeMs = 200;

    private readonly Grid _scrim;
    private readonly Grid _panel;
    private readonly TranslateTransform _slide = new();
    private readonly RectangleGeometry _clip = new();
    private readonly Ellipse _disc;
    private readonly TextBlock _initials;
    private readonly TextBlock _name;
    private readonly TextBlock _phone;
    private readonly TextBlock _version;
    private readonly NightSwitch _night;
    private readonly List<MenuRow> _rows = new();
    private readonly MenuRow _logOut;

    // One brush per role, recoloured in place, so the UI reads the same set of brushes in both
    // themes instead of being rebuilt or swapped out beneath it.
    private readonly SolidColorBrush _scrimFill = new();
    private readonly SolidColorBrush _menuBg = new();
    private readonly SolidColorBrush _hoverFill = new();
    private readonly SolidColorBrush _selectedFill = new();
    private readonly SolidColorBrush _clear = new(Colors.Transparent);
    private readonly SolidColorBrush _ink = new();
    private readonly SolidColorBrush _subInk = new();
    private readonly SolidColorBrush _attentionInk = new();
    private readonly SolidColorBrush _linkInk = new();
    private readonly SolidColorBrush _dividerFill = new();
    private readonly SolidColorBrush _discFill = new();
    private readonly SolidColorBrush _discInk = new(Theme.Palette.Night.WindowFg);
    private readonly ImageBrush _photo = new() { Stretch = Stretch.UniformToFill };

    private ThemeMode _mode;
    private Storyboard? _story;
    private MenuRow? _hovered;
    private ShellPane _pane;
    private bool _signedIn;
    private bool _canLogOut;

    /// <summary>Raised when a pane row or the cover is chosen; the menu closes first.</summary>
    public event System.EventHandler<ShellPane>? PaneSelected;
    public event System.EventHandler<bool>? NightModeToggled;
    public event System.EventHandler? LogOutRequested;
    public event System.EventHandler? Closed;

    public bool IsOpen { get; private set; }

    public MainMenu()
    {
        Visibility = Visibility.Collapsed;
        IsTabStop = true;

        // The clip tracks the control each time it resizes, so the drawer is not drawn outside
        // the menu's bounds while it slides.
        SizeChanged += (_, _) => { _clip.Rect = new Rect(0, 0, ActualWidth, ActualHeight); Clip = _clip; };

        _scrim = new Grid { Background = _scrimFill, Opacity = 0 };
        // Any press on the scrim closes the menu. Presses on the panel never reach the scrim
        // because the panel is drawn above it.
        _scrim.PointerPressed += (_, _) => Hide();

        _slide.X = -MenuWidth;
        _panel = new Grid
        {
            Width = MenuWidth,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            Background = _menuBg,
            RenderTransform = _slide,
        };

        _disc = new Ellipse { Width = AvatarSize, Height = AvatarSize, Fill = _discFill };
        _initials = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 17,
            FontWeight = FontWeights.SemiBold,
            Foreground = _discInk,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var avatar = new Grid { Width = AvatarSize, Height = AvatarSize };
        avatar.Children.Add(_disc);
        avatar.Children.Add(_initials);

        _name = CoverLine(15, FontWeights.SemiBold, _ink);
        _phone = CoverLine(13, FontWeights.Normal, _subInk);

        var cover = new Canvas { Height = CoverHeight };
        cover.Children.Add(avatar);
        cover.Children.Add(_name);
        cover.Children.Add(_phone);

        Canvas.SetLeft(avatar, CoverAvatarLeft);
        Canvas.SetTop(avatar, CoverAvatarTop);
        Canvas.SetLeft(_name, CoverTextLeft);
        Canvas.SetTop(_name, CoverNameTop);
        Canvas.SetLeft(_phone, CoverTextLeft);
        Canvas.SetTop(_phone, CoverPhoneTop);

        _night = new NightSwitch
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, ToggleRight, 0),
        };

        var accountRow = NewRow(Glyph.Account, Text.PaneAccount, ShellPane.Account);
        var galleryRow = NewRow(Glyph.Photo, Text.PaneGallery, ShellPane.Gallery);
        var mirrorRow = NewRow(Glyph.Folder, Text.PaneMirrorFolder, ShellPane.MirrorFolder);
        var settingsRow = NewRow(Glyph.Settings, Text.PaneSettings, ShellPane.Settings);
        var downloadsRow = NewRow(Glyph.Downloads, Text.PaneDownloads, ShellPane.Downloads);
        var nightRow = NewRow(Glyph.Night, Text.NightMode, null);
        _logOut = NewRow(null, Text.LogOut, null, attention: true);
        // The switch sits inside the night row's panel, so pressing anywhere on that row flips the
        // mode.
        nightRow.Panel.Children.Add(_night);

        accountRow.Invoked = () => Choose(ShellPane.Account);
        galleryRow.Invoked = () => Choose(ShellPane.Gallery);
        mirrorRow.Invoked = () => Choose(ShellPane.MirrorFolder);
        settingsRow.Invoked = () => Choose(ShellPane.Settings);
        downloadsRow.Invoked = () => Choose(ShellPane.Downloads);
        nightRow.Invoked = FlipNight;
        _logOut.Invoked = LeaveAccount;

        var footerName = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = _subInk,
            VerticalAlignment = VerticalAlignment.Bottom,
            TextWrapping = TextWrapping.NoWrap,
            Margin = new Thickness(FooterStart, 0, FooterEnd, FooterNameBottom),
        };
        footerName.Inlines.Add(new Run { Text = "Galvabex" });
        footerName.Inlines.Add(new Run { Text = "  " });
        var site = Website.Link(_linkInk);
        site.FontWeight = FontWeights.Normal;
        footerName.Inlines.Add(site);

        _version = new TextBlock
        {
            Text = Strings.Format(Text.MenuVersion, UpdateCheck.CurrentVersion),
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 12,
            Foreground = _subInk,
            VerticalAlignment = VerticalAlignment.Bottom,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(FooterStart, 0, FooterEnd, FooterVersionBottom),
        };

        var footer = new Grid { MinHeight = FooterHeight };
        footer.Children.Add(footerName);
        footer.Children.Add(_version);

        // Pressing the cover opens Account too.
        var coverRow = new HandRow { Background = _clear };
        coverRow.Children.Add(cover);
        // The press is marked handled so it stops at the cover.
        coverRow.PointerPressed += (_, e) => { Choose(ShellPane.Account); e.Handled = true; };

        Stack(Column(
                coverRow,
                accountRow.Panel,
                galleryRow.Panel,
                downloadsRow.Panel,
                mirrorRow.Panel,
                settingsRow.Panel,
                NewDivider(),
                nightRow.Panel,
                NewDivider(),
                _logOut.Panel),
            footer);

        Children.Add(_scrim);
        Children.Add(_panel);

        KeyDown += OnKeyDown;

        // Nobody is signed in until told otherwise: the avatar circle, not a blank cover, and the
        // phone row left out entirely.
        Describe(account: null, phone: null, avatarPath: null, canLogOut: false);
        UseTheme(_mode);
    }

    // ── Behaviour ─────────────────────────────────────────────────────────────

    public void Show()
    {
        // Repeated Show calls do nothing, so the animation is not restarted while open.
        if (IsOpen) return;
        IsOpen = true;
        // The menu must be visible before the slide starts, or nothing would be drawn during it.
        Visibility = Visibility.Visible;
        Animate(open: true);
        // Focus goes to the menu so that Escape reaches OnKeyDown.
        Focus(FocusState.Programmatic);
    }

    public void Hide()
    {
        // Repeated Hide calls do nothing and raise Closed only once.
        if (!IsOpen) return;
        IsOpen = false;
        Animate(open: false);
        // Closed is raised as the close begins, not when the slide has finished.
        Closed?.Invoke(this, System.EventArgs.Empty);
    }

    public void Toggle()
    {
        if (IsOpen) Hide();
        else Show();
    }

    /// <summary>
    /// Fills the cover: name, initials, phone number and avatar, and whether log out is offered.
    /// </summary>
    public void Describe(string? account, string? phone, string? avatarPath, bool canLogOut)
    {
        // Signed in means log out is on offer or an account name is present. Either one alone is
        // enough, so a named but not yet logged-in account still counts. This flag only picks the
        // disc colour in PaintRows.
        _signedIn = canLogOut || !string.IsNullOrWhiteSpace(account);
        _canLogOut = canLogOut;

        _name.Text = SignInGate.CoverName(canLogOut, account);
        _initials.Text = Initials.Of(account);

        string number = PhoneFormat.Display(phone);
        _phone.Text = number;
        // An empty formatted number collapses the phone line rather than leaving a blank gap under
        // the name.
        _phone.Visibility = number.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        ShowAvatar(avatarPath);
        PaintRows();
    }

    /// <summary>Marks the row for the pane that is showing.</summary>
    public void Select(ShellPane pane)
    {
        _pane = pane;
        PaintRows();
    }

    /// <summary>Shows the footer version alongside the update check's status.</summary>
    public void Say(UpdateStatus status)
    {
        // This replaces the plain version text until Retext runs, which writes the plain form
        // back.
        string text = Strings.Format(Text.MenuVersionAndStatus, status.Version, status.Text);
        _version.Text = text;
        ToolTipService.SetToolTip(_version, text);
    }

    /// <summary>The labels and the version line only; size, colour and position stay untouched.</summary>
    public void Retext()
    {
        foreach (var row in _rows)
        {
            // Labels are looked up again by key, and the accessible name is kept equal to the
            // visible label.
            string text = Strings.Of(row.Key);
            row.Label.Text = text;
            AutomationProperties.SetName(row.Panel, text);
        }
        string version = Strings.Format(Text.MenuVersion, UpdateCheck.CurrentVersion);
        _version.Text = version;
        ToolTipService.SetToolTip(_version, version);
    }

    /// <summary>
    /// Day/Night in, recolour in place. The switch and rows are recoloured directly rather than
    /// rebuilt, so no focus or hover state is lost.
    /// </summary>
    public void UseTheme(ThemeMode mode)
    {
        _mode = mode;
        Theme.Palette p = Theme.Palette.For(mode);

        _scrimFill.Color = p.LayerBg;
        _menuBg.Color = p.MenuBg;
        _hoverFill.Color = p.MenuBgOver;
        _selectedFill.Color = p.DialogsBgActive;
        _ink.Color = p.WindowFg;
        _subInk.Color = p.WindowSubTextFg;
        _attentionInk.Color = p.AttentionFg;
        _linkInk.Color = p.WindowActiveTextFg;
        _dividerFill.Color = p.Divider;

        // The switch animates only while the menu is on screen.
        _night.Set(mode == ThemeMode.Night, animate: IsOpen && IsLoaded);
        _night.Paint(p);

        PaintRows();

        // Day maps to Light and Night to Dark. Brushes already follow the palette, so this only
        // affects theme resources used inside the menu.
        RequestedTheme = mode == ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark;
    }

    private void Stack(FrameworkElement column, FrameworkElement footer)
    {
        // The scrolling column takes all remaining height and the footer keeps its own height at
        // the bottom.
        _panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        _panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _panel.Children.Add(column);
        Grid.SetRow(column, 0);
        _panel.Children.Add(footer);
        Grid.SetRow(footer, 1);
    }

    /// <summary>
    /// The column scrolls only vertically, so on short windows the rows scroll while the footer
    /// stays put.
    /// </summary>
    private static ScrollViewer Column(params FrameworkElement[] children)
    {
        var stack = new StackPanel { Orientation = Orientation.Vertical };
        foreach (var child in children) stack.Children.Add(child);
        return new ScrollViewer
        {
            Content = stack,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Top,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            ZoomMode = ZoomMode.Disabled,
        };
    }

    /// <summary>
    /// One activatable row: an optional glyph and a label in a <see cref="HandRow"/>, coloured
    /// on hover and selection, and invoked by a press or by Enter and Space.
    /// </summary>
    private MenuRow NewRow(string? glyph, Text key, ShellPane? pane, bool attention = false)
    {
        string name = Strings.Of(key);

        var label = new TextBlock
        {
            Text = name,
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(LabelOffset, 0, MenuPad, 0),
        };

        FontIcon? icon = null;
        if (glyph is not null)
        {
            icon = new FontIcon
            {
                Glyph = glyph,
                FontFamily = new FontFamily("Segoe Fluent Icons"),
                FontSize = IconSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(IconOffset, 0, 0, 0),
            };
        }

        var panel = new HandRow { Height = RowHeight, Background = _clear, IsTabStop = true, UseSystemFocusVisuals = true };
        if (icon is not null) panel.Children.Add(icon);
        panel.Children.Add(label);
        AutomationProperties.SetName(panel, name);
        AutomationProperties.SetAccessibilityView(panel, AccessibilityView.Content);

        var row = new MenuRow(panel, icon, label, key, pane, attention);

        panel.PointerEntered += (_, _) => { _hovered = row; PaintRows(); };
        // The hover is cleared only if it still belongs to this row. Moving onto a neighbouring
        // row can raise its Entered before this row's Exited.
        panel.PointerExited += (_, _) => { if (ReferenceEquals(_hovered, row)) _hovered = null; PaintRows(); };
        // The press is marked handled so it does not also reach the cover or other handlers
        // further up.
        panel.PointerPressed += (_, e) => { row.Invoked?.Invoke(); e.Handled = true; };

        // Rows are tab stops, so Enter and Space activate them too.
        panel.KeyDown += (_, e) =>
        {
            if (e.Key is VirtualKey.Enter or VirtualKey.Space)
            {
                row.Invoked?.Invoke();
                e.Handled = true;
            }
        };

        // Every row is listed here, including night mode and log out, so PaintRows and Retext
        // cover them all.
        _rows.Add(row);
        return row;
    }

    private Microsoft.UI.Xaml.Shapes.Rectangle NewDivider()
    {
        return new Microsoft.UI.Xaml.Shapes.Rectangle { Height = DividerHeight, Fill = _dividerFill, Margin = new Thickness(0, 8, 0, 8) };
    }

    private void Choose(ShellPane pane)
    {
        // The menu closes first, so Closed is raised before PaneSelected. Select then marks the
        // row before handlers of PaneSelected run.
        Hide();
        Select(pane);
        PaneSelected?.Invoke(this, pane);
    }

    /// <summary>
    /// This only reports the requested state, the opposite of what the switch shows now. The switch
    /// itself changes only when UseTheme is called.
    /// </summary>
    private void FlipNight() => NightModeToggled?.Invoke(this, !_night.IsOn);

    private void LeaveAccount()
    {
        // The menu closes before listeners are told, so it is already sliding away when log out is
        // handled.
        Hide();
        LogOutRequested?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Puts the avatar photo on the disc when the file can be loaded; otherwise the disc keeps
    /// its coloured fill with the initials over it.
    /// </summary>
    private void ShowAvatar(string? path)
    {
        bool hasPhoto = false;
        try
        {
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                _photo.ImageSource = new Bitmap(new System.Uri(path));
                hasPhoto = true;
            }
        }
        catch (System.Exception ex) when (ex is System.IO.IOException or System.UnauthorizedAccessException or System.UriFormatException)
        {
        }
        // A failed load or a missing file clears any earlier photo, so a previous account's
        // picture never stays on the disc.
        if (!hasPhoto) _photo.ImageSource = null;

        // The photo brush replaces the fill and the initials are hidden. Without a photo the
        // initials show over the coloured disc.
        _disc.Fill = hasPhoto ? _photo : _discFill;
        _initials.Visibility = hasPhoto ? Visibility.Collapsed : Visibility.Visible;
    }

    private void PaintRows()
    {
        Palette p = Theme.Palette.For(_mode);

        // The accent colour marks a signed-in disc. Otherwise the disc uses the palette's ripple
        // colour, which changes with the theme.
        _discFill.Color = _signedIn ? Theme.Palette.Accent : p.WindowBgRipple;

        foreach (var row in _rows)
        {
            // Log out is offered only while there is something to log out of.
            bool enabled = row != _logOut || _canLogOut;

            // Only rows with a pane can be selected. Night mode and log out have none, so they
            // never show as selected.
            bool selected = row.Pane is { } pane && pane == _pane;

            // A disabled row takes no pointer input and is skipped by Tab, so it cannot be invoked
            // at all.
            row.Panel.IsHitTestVisible = enabled;
            row.Panel.IsTabStop = enabled;

            // The selected fill wins over hover, so hovering the current pane's row leaves its
            // highlight unchanged.
            row.Panel.Background = selected ? _selectedFill
                : ReferenceEquals(_hovered, row) ? _hoverFill
                : _clear;

            // The order of these checks decides the colour. Disabled wins, then selected (which
            // uses the disc ink), then attention, then normal ink.
            SolidColorBrush ink = !enabled ? _subInk
                : selected ? _discInk
                : row.Attention ? _attentionInk
                : _ink;
            row.Label.Foreground = ink;
            if (row.Icon is not null) row.Icon.Foreground = ink;
        }
    }

    private void Animate(bool open)
    {
        // Closed means shifted left by the full panel width, so the drawer sits just outside the
        // clip. Open means X = 0.
        double toX = open ? 0 : -MenuWidth;
        double toOpacity = open ? 1 : 0;

        // Without a loaded tree there is nothing to animate. Any running storyboard is dropped and
        // the end position is applied directly, and Settle then collapses or shows the control at
        // once.
        if (!IsLoaded)
        {
            // Never run a storyboard against a tree that is not on screen: jump to the end state.
            _story?.Stop();
            _story = null;
            _slide.X = toX;
            _scrim.Opacity = toOpacity;
            Settle();
            return;
        }

        // These are the live values. A close started halfway through an open begins, for example,
        // at X = -137 and opacity 0.5 rather than at the ends.
        double fromX = _slide.X;
        double fromOpacity = _scrim.Opacity;

        // Start from where the panel is, so reversing mid-flight does not snap back.
        _story?.Stop();

        var duration = new Duration(System.TimeSpan.FromMilliseconds(FadeMs));
        var story = new Storyboard();

        var slide = new DoubleAnimation
        {
            From = fromX,
            To = toX,
            Duration = duration,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(slide, _slide);
        Storyboard.SetTargetProperty(slide, nameof(TranslateTransform.X));

        var fade = new DoubleAnimation { From = fromOpacity, To = toOpacity, Duration = duration };
        Storyboard.SetTarget(fade, _scrim);
        Storyboard.SetTargetProperty(fade, nameof(UIElement.Opacity));

        story.Children.Add(slide);
        story.Children.Add(fade);

        // Collapse only when the close finishes, and only if nothing has asked to reopen since,
        // so a quick reopen never collapses the panel it just drew.
        story.Completed += (_, _) =>
        {
            // The end state is written again once the storyboard finishes, so the transform and
            // scrim keep their final values after the animation stops driving them.
            _slide.X = toX;
            _scrim.Opacity = toOpacity;
            // Settle reads IsOpen when the storyboard completes, not when it started. A close
            // followed by a quick Show therefore leaves the panel visible.
            Settle();
        };

        // Only the latest storyboard is kept, so the next Animate call stops this one.
        _story = story;
        story.Begin();
    }

    private void Settle() => Visibility = IsOpen ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// One line of cover text, kept to a single line and trimmed with an ellipsis.
    /// </summary>
    private static TextBlock CoverLine(double size, Windows.UI.Text.FontWeight weight, Brush ink) => new()
    {
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
        FontSize = size,
        FontWeight = weight,
        Foreground = ink,
        TextWrapping = TextWrapping.NoWrap,
        TextTrimming = TextTrimming.CharacterEllipsis,
        MaxWidth = MenuWidth - 2 * CoverTextLeft,
    };

    private void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // Only Escape is handled here. Other keys go on to the rows' own handlers.
        if (e.Key != VirtualKey.Escape) return;
        Hide();
        e.Handled = true;
    }

    /// <summary>
    /// One navigable row: its panel, its hooks, and which pane it opens, so selection and the
    /// accessible name come from one place.
    /// </summary>
    private sealed class MenuRow(
        HandRow panel,
        FontIcon? icon,
        TextBlock label,
        Text key,
        ShellPane? pane,
        bool attention)
    {
        public HandRow Panel { get; } = panel;
        public FontIcon? Icon { get; } = icon;
        public TextBlock Label { get; } = label;
        public Text Key { get; } = key;
        public ShellPane? Pane { get; } = pane;
        public bool Attention { get; } = attention;
        public System.Action? Invoked { get; set; }
    }

    /// <summary>
    /// Glyph code points in Segoe Fluent Icons.
    /// </summary>
    private static class Glyph
    {
        public const string Photo = "\uE91B";
        public const string Folder = "\uE8B7";
        public const string Settings = "\uE713";
        public const string Downloads = "\uE896";
        public const string Night = "\uE708";
        public const string Account = "\uE77B";
    }
}
