using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;

namespace Galvabex.App.Gallery;

/// <summary>
/// Three radio options — night, day, match Windows — stacked as one group:
/// each option is a radio glyph beside its label.
/// </summary>
public sealed class ThemeChooser : StackPanel
{
    /// <summary>
    /// Starts on Night, matching a fresh install, until Select sets the stored choice.
    /// </summary>
    public ThemeChoice Selected { get; private set; } = ThemeChoice.Night;

    public event EventHandler<ThemeChoice>? Chosen;

    public ThemeChooser()
    {
        Orientation = Orientation.Vertical;

        Add(ThemeChoice.Night, Text.ThemeNight);
        Add(ThemeChoice.Day, Text.ThemeDay);
        Add(ThemeChoice.MatchWindows, Text.ThemeMatchWindows);
    }

    /// <summary>
    /// Select sets the choice without raising Chosen, so loading a stored choice does not save it
    /// again.
    /// </summary>
    public void Select(ThemeChoice choice)
    {
        Selected = choice;
        Paint();
    }

    /// <summary>The theme whose palette paints the options.</summary>
    public void UseTheme(ThemeMode mode)
    {
        Mode = mode;
        Paint();
    }

    /// <summary>
    /// Rereads every option's label against the active locale — and the name the row
    /// carries for assistive technology, which names the selectable thing itself.
    /// </summary>
    public void Retext()
    {
        foreach (var option in _options)
        {
            var name = Localisation.Strings.Of(option.Key);
            option.Label.Text = name;
            AutomationProperties.SetName(option.Row, name);
        }

        Paint();
    }

    // ---------------------------------------------------------------- private

    private readonly List<Option> _options = [];
    /// <summary>
    /// Until UseTheme runs, Mode is the enum's default value, and the options are painted with that
    /// mode's palette.
    /// </summary>
    private ThemeMode Mode { get; set; }

    private const double RingSize = 20;
    private const double RingStroke = 2;
    private const double DotSize = 10;

    private void Add(ThemeChoice choice, Text key)
    {
        var name = Strings.Of(key);

        var ring = new Ellipse
        {
            Width = RingSize,
            Height = RingSize,
            StrokeThickness = RingStroke,
            VerticalAlignment = VerticalAlignment.Center
        };

        var dot = new Ellipse
        {
            Width = DotSize,
            Height = DotSize,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        var glyph = new Grid { Width = RingSize, Height = RingSize };
        glyph.Children.Add(ring);
        glyph.Children.Add(dot);

        var label = new TextBlock
        {
            Text = name,
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            Margin = new Thickness(DotSize, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        // Only the row takes focus and automation; its glyph and label sit inside it, so each
        // option is one stop.
        var row = new HandPanel
        {
            Background = new SolidColorBrush(Colors.Transparent),
            Orientation = Orientation.Horizontal,
            Padding = new Thickness(4, 6, 12, 6),
            Margin = new Thickness(0, 2, 0, 2),
            IsTabStop = true,
            UseSystemFocusVisuals = true,
            CornerRadius = new CornerRadius(4)
        };
        row.Children.Add(glyph);
        row.Children.Add(label);

        // One focusable element per option: an unnamed panel gives assistive technology nothing
        // to say, so each row carries its option's name.
        AutomationProperties.SetName(row, name);
        AutomationProperties.SetAccessibilityView(row, AccessibilityView.Content);

        // PointerPressed rather than Tapped makes the choice on press, before release.
        row.PointerPressed += (_, _) => Choose(choice);
        row.KeyDown += (_, e) => OnKey(choice, e);

        _options.Add(new Option(choice, key, row, ring, dot, label));
        Children.Add(row);
    }

    // Keyboard: Space and Enter choose the focused option (a button's verbs), Up and Down move
    // the selection to the neighbour and take the focus with it — the radio group's convention.
    private void OnKey(ThemeChoice choice, KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.Enter or VirtualKey.Space:
                Choose(choice);
                e.Handled = true;
                break;
            case VirtualKey.Up or VirtualKey.Down:
                // Down moves to the next option and Up to the previous one, following the order
                // the options were added: night, day, match Windows.
                Move(choice, e.Key == VirtualKey.Down ? 1 : -1);
                e.Handled = true;
                break;
        }
    }

    private void Move(ThemeChoice from, int by)
    {
        var index = _options.FindIndex(option => option.Choice == from);
        // The index is clamped rather than wrapped, so Up on the first option or Down on the last
        // does nothing and keeps the focus where it is.
        var next = Math.Clamp(index + by, 0, _options.Count - 1);
        if (next == index) { return; }

        // Focus moves before Choose raises Chosen, so a handler that rebuilds the UI finds the
        // focus already on the new option.
        _ = _options[next].Row.Focus(FocusState.Keyboard);
        Choose(_options[next].Choice);
    }

    private void Choose(ThemeChoice choice)
    {
        // Choosing the option that is already selected raises nothing, so Chosen fires only on a
        // real change.
        if (Selected == choice) { return; }
        Selected = choice;
        Paint();
        Chosen?.Invoke(this, choice);
    }

    /// <summary>
    /// Colours the selected option's ring and dot in the accent, the other rings in the
    /// subdued text colour, and every label in the window's text colour.
    /// </summary>
    private void Paint()
    {
        var palette = Palette.For(Mode);
        // The accent brush is shared by every palette; only the idle and caption colours come from
        // the mode.
        var enabled = new SolidColorBrush(Palette.Accent);
        var idle = new SolidColorBrush(palette.WindowSubTextFg);
        var caption = new SolidColorBrush(palette.WindowFg);

        foreach (var option in _options)
        {
            var selected = option.Choice == Selected;
            option.Ring.Stroke = selected ? enabled : idle;
            option.Dot.Fill = selected ? enabled : new SolidColorBrush(Colors.Transparent);
            option.Label.Foreground = caption;

            // The selected option says so in its help text.
            AutomationProperties.SetHelpText(option.Row, selected ? Strings.Of(Text.ChooserSelected) : string.Empty);
        }
    }

    private sealed record Option(
        ThemeChoice Choice, Text Key, StackPanel Row, Ellipse Ring, Ellipse Dot, TextBlock Label);
}
