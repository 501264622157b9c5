/*
 * Builds a vertical list of single-choice rows from the given labels and keeps exactly one index
 * in Selected. Each row gets a ring-and-dot marker and a wrapping label. Pointer presses and keys
 * on a row call Choose with that row's index. Choose stores the index and calls Paint, which
 * recolours every row from the current Selected value.
 */
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;

namespace Galvabex.App.Shell;

internal sealed class BoxChoices : StackPanel
{
    /// <summary>
    /// DotSize also serves as the gap between the marker and the label text.
    /// </summary>
    private const double RingSize = 20, RingStroke = 2, DotSize = 10;

    private readonly Palette _palette;
    /// <summary>
    /// A row's position in this list matches its position in Children and the value Selected takes
    /// when it is chosen.
    /// </summary>
    private readonly List<Choice> _choices = [];

    public BoxChoices(IReadOnlyList<string> labels, ThemeMode mode)
    {
        ArgumentNullException.ThrowIfNull(labels);
        _palette = Palette.For(mode);
        foreach (var label in labels) Add(label);
        Paint();
    }

    /// <summary>
    /// Starts at 0, so the first row is painted as chosen before any input. With no labels it stays
    /// 0 with no row behind it.
    /// </summary>
    public int Selected { get; private set; }

    private void Add(string label)
    {
        // Read before the row is added, so the handlers below capture this row's position: the
        // third label gets 2.
        var index = _choices.Count;
        var ring = new Ellipse { Width = RingSize, Height = RingSize, StrokeThickness = RingStroke };
        var dot = new Ellipse
        {
            Width = DotSize, Height = DotSize,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        };
        var marker = new Grid { Width = RingSize, Height = RingSize, VerticalAlignment = VerticalAlignment.Top };
        marker.Children.Add(ring);
        marker.Children.Add(dot);

        var words = new TextBlock
        {
            Text = label, FontFamily = new("Segoe UI Variable Text, Segoe UI"), FontSize = 13,
            TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(DotSize, 0, 0, 0),
        };

        var row = new HandRow
        {
            Margin = new Thickness(12, 0, 12, 0), Padding = new Thickness(12, 6, 12, 6),
            CornerRadius = new CornerRadius(4), Background = new SolidColorBrush(Palette.Clear(_palette.WindowBgOver)),
            IsTabStop = true, UseSystemFocusVisuals = true,
        };
        Box.Ring(row, _palette.WindowActiveTextFg);
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(marker);
        row.Children.Add(words);
        Grid.SetColumn(words, 1);

        AutomationProperties.SetName(row, label);
        AutomationProperties.SetAccessibilityView(row, AccessibilityView.Content);
        row.PointerEntered += (_, _) => row.Background = new SolidColorBrush(_palette.WindowBgOver);
        row.PointerExited += (_, _) => row.Background = new SolidColorBrush(Palette.Clear(_palette.WindowBgOver));
        row.PointerPressed += (_, _) => Choose(index);
        row.KeyDown += (_, e) => OnKey(index, e);

        _choices.Add(new Choice(row, ring, dot, words));
        Children.Add(row);
    }

    private void OnKey(int index, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case VirtualKey.Space:
                Choose(index);
                e.Handled = true;
                break;
            // Enter selects without marking the event handled, so it keeps routing to ancestors.
            case VirtualKey.Enter:
                Choose(index);
                break;
            case VirtualKey.Up or VirtualKey.Down:
            {
                // Moves one row and stops at the ends. Up on index 0 gives -1, clamped to 0, and
                // Down on the last row stays there. Focus moves before the selection follows.
                var next = Math.Clamp(index + (e.Key == VirtualKey.Down ? 1 : -1), 0, _choices.Count - 1);
                _choices[next].Row.Focus(FocusState.Keyboard);
                Choose(next);
                e.Handled = true;
                break;
            }
        }
    }

    private void Choose(int index)
    {
        Selected = index;
        Paint();
    }

    private void Paint()
    {
        // New brushes are built on each call, and every row is repainted. Only the Selected row
        // gets the accent ring and dot; the others get an unselected ring and a cleared dot.
        var accent = new SolidColorBrush(Palette.Accent);
        var unselected = new SolidColorBrush(_palette.WindowSubTextFg);
        var cleared = new SolidColorBrush(Palette.Clear(Palette.Accent));
        var words = new SolidColorBrush(_palette.WindowFg);

        for (var i = 0; i < _choices.Count; i++)
        {
            var (row, ring, dot, label) = _choices[i];
            var selected = i == Selected;
            ring.Stroke = selected ? accent : unselected;
            dot.Fill = selected ? accent : cleared;
            label.Foreground = words;
            // Screen readers hear the selected-state text only on the chosen row; the other rows
            // get empty help text.
            AutomationProperties.SetHelpText(row, selected ? Strings.Of(Text.ChooserSelected) : string.Empty);
        }
    }

    private sealed record Choice(Grid Row, Ellipse Ring, Ellipse Dot, TextBlock Words);
}
