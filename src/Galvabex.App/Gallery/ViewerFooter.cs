using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Gallery;

/// <summary>
/// The strip under the picture: two lines of text about it, up to four toolbar icons, a ⋯ for
/// everything else, and optionally a full-screen button.
/// </summary>
internal sealed class ViewerFooter : Grid
{
    /// <summary>The ⋯ glyph.</summary>
    private const string MoreGlyph = "\uE712";

    /// <summary>How many commands get an icon of their own.</summary>
    private const int MostIcons = 4;

    private readonly TextBlock _position;
    private readonly TextBlock _line;
    private readonly StackPanel _tools;
    private readonly HandButton _more;
    private readonly HandButton _full;
    private bool _fullShown;
    private bool _fullScreen;
    private readonly List<HandButton> _icons = [];
    private IReadOnlyList<ItemAction> _offered = [];

    /// <summary>A command was pressed — an icon's or one in the ⋯ menu.</summary>
    public event EventHandler<ItemAction>? Chosen;

    /// <summary>⋯ was pressed.</summary>
    public event EventHandler? MoreRequested;

    /// <summary>The full-screen button was pressed.</summary>
    public event EventHandler? FullScreenRequested;

    /// <summary>Whether the full-screen button is shown in the tools row.</summary>
    public void UseFullScreenButton(bool shown)
    {
        // Nothing to rebuild when the button is already in the wanted state.
        if (_fullShown == shown)
        {
            return;
        }

        _fullShown = shown;
        Arrange();
    }

    /// <summary>Whether the window is full screen now — the glyph and the button's words follow.</summary>
    public void ShowFullScreen(bool on)
    {
        _fullScreen = on;
        if (_full.Content is FontIcon glyph)
        {
            glyph.Glyph = on ? MediaControls.WindowedGlyph : MediaControls.FullScreenGlyph;
        }

        MediaViewer.Words(_full, on ? Text.ViewerLeaveFullScreen : Text.ViewerFullScreen, on ? Text.ViewerLeaveFullScreenWithKey : Text.ViewerFullScreenWithKey);
    }

    /// <summary>The ⋯ button, for anchoring its menu.</summary>
    public FrameworkElement MoreButton => _more;

    public ViewerFooter()
    {
        // The strip keeps a fixed height and sits at the bottom, so the two wrapping lines are
        // trimmed with an ellipsis rather than growing the footer.
        Height = 60;
        VerticalAlignment = VerticalAlignment.Bottom;
        // The text column takes the leftover width and the tools column only what its buttons
        // need, so long text cannot push the icons off the strip.
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _position = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            Foreground = new SolidColorBrush(Palette.Night.WindowFg),
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        _line = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 12,
            Foreground = new SolidColorBrush(Palette.Night.WindowSubTextFg),
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };

        StackPanel lines = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(20, 0, 8, 0) };
        lines.Children.Add(_position);
        lines.Children.Add(_line);

        _tools = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 20, 0) };

        _more = MediaViewer.NewChromeButton(MoreGlyph, 16);
        _more.Margin = new Thickness(4, 0, 0, 0);
        _more.Click += (_, _) => MoreRequested?.Invoke(this, EventArgs.Empty);

        _full = MediaViewer.NewChromeButton(MediaControls.FullScreenGlyph, 16);
        _full.Margin = new Thickness(4, 0, 8, 0);
        _full.Click += (_, _) => FullScreenRequested?.Invoke(this, EventArgs.Empty);

        Children.Add(lines);
        Children.Add(_tools);
        SetColumn(_tools, 1);
        // Sets the words on ⋯ and the full-screen button before the footer is first shown.
        Retext();
    }

    /// <summary>The toolbar icons for this picture — up to <see cref="MostIcons"/> glyphs, in
    /// the order given. Commands without a glyph get no icon.</summary>
    public void Offer(IReadOnlyList<ItemAction> actions)
    {
        ArgumentNullException.ThrowIfNull(actions);
        _offered = actions;
        Arrange();
    }

    /// <summary>Rebuilds the tools row for the picture on screen — the ⋯ is there whenever any
    /// command is offered.</summary>
    private void Arrange()
    {
        // Every call empties the row and refills it from the last offer, so calling it twice adds
        // nothing twice.
        IReadOnlyList<ItemAction> actions = _offered;
        _tools.Children.Clear();
        if (_fullShown)
        {
            // The full-screen button always comes first, left of the command icons.
            _tools.Children.Add(_full);
        }

        int chosen = 0;
        ItemAction? previous = null;
        foreach (ItemAction action in SelectionActions.IconsInTheViewer(actions))
        {
            string glyph = ItemMenu.GlyphOf(action);
            // Uses continue rather than break, so commands past the fourth or without a glyph are
            // passed over but never stop the loop. They stay reachable only through ⋯.
            if (glyph.Length == 0 || chosen == MostIcons)
            {
                continue;
            }

            // The first icon of a new group gets a wider step.
            bool groupOpens = previous is { } before && SelectionActions.GroupOf(before) != SelectionActions.GroupOf(action);
            HandButton button = Icon(chosen, glyph, action);
            // The usual step is 4; the first icon after a group change gets 12.
            button.Margin = new Thickness(4 + (groupOpens ? 8 : 0), 0, 0, 0);

            _tools.Children.Add(button);

            previous = action;
            chosen++;
        }

        // ⋯ shows whenever any command was offered, even if every one became an icon or none had a
        // glyph.
        if (actions.Count > 0)
        {
            _tools.Children.Add(_more);
        }
    }

    public void Say(string position, string line)
    {
        _position.Text = position;
        _line.Text = line;
    }

    /// <summary>No picture on screen — nothing to say about one.</summary>
    public void Clear() => Say(string.Empty, string.Empty);

    /// <summary>Re-reads every button's words.</summary>
    public void Retext()
    {
        MediaViewer.Words(_more, Text.ViewerMore, Text.ViewerMore);
        // Re-sends the current state so the full-screen glyph and words are read again in the
        // present language.
        ShowFullScreen(_fullScreen);
        // Walks every pooled button, including ones not in the row now, so each has current words
        // when it is reused.
        foreach (HandButton icon in _icons)
        {
            if (icon.Tag is ItemAction running)
            {
                MediaViewer.Words(icon, ItemMenu.NameOf(running), ItemMenu.NameOf(running));
            }
        }
    }

    private HandButton Icon(int slot, string glyph, ItemAction action)
    {
        // Buttons are pooled by slot and reused on later calls; the pool only grows, up to the
        // icon limit.
        while (_icons.Count <= slot)
        {
            // Made with no glyph; the glyph and command are set below on every use.
            HandButton button = MediaViewer.NewChromeButton("", 16);
            button.Margin = new Thickness(4, 0, 0, 0);
            button.Click += (sender, _) =>
            {
                // The command is read from Tag at click time, so a reused button raises whichever
                // command it holds now, not the one it was made for.
                if (sender is FrameworkElement { Tag: ItemAction running })
                {
                    Chosen?.Invoke(this, running);
                }
            };
            _icons.Add(button);
        }

        HandButton icon = _icons[slot];
        icon.Tag = action;
        if (icon.Content is FontIcon font)
        {
            font.Glyph = glyph;
        }

        MediaViewer.Words(icon, ItemMenu.NameOf(action), ItemMenu.NameOf(action));
        return icon;
    }
}
