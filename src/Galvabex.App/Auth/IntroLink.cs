using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Windows.System;

namespace Galvabex.App.Auth;

// A click target without the button chrome: text in one ink colour that raises
// Pressed on a pointer press, Enter or Space.
public sealed class IntroLink : Grid
{
    private readonly TextBlock _label;
    private readonly HandPanel _row;
    private readonly SolidColorBrush _ink = new();

    public IntroLink(string text, double width)
    {
        // A caller that decides the width decides the centring too.
        Width = width;

        _label = new TextBlock
        {
            Text = text,
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 20,
            Foreground = _ink,
        };

        // The Grid is as wide as the form, so the row - and the glyph with the
        // pointing hand - sits on the centre line instead of clinging to the
        // paragraph's own left edge.
        _row = new HandPanel
        {
            Background = new SolidColorBrush(Colors.Transparent),
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(8, 4, 8, 4),
            IsTabStop = true,
            UseSystemFocusVisuals = true,
            CornerRadius = new CornerRadius(4),
        };
        _row.Children.Add(_label);
        Children.Add(_row);

        // Fires on a press of the primary button, a touch or a pen, before release.
        _row.PointerPressed += (_, e) =>
        {
            if (e.GetCurrentPoint(_row).Properties.IsLeftButtonPressed)
            {
                Pressed?.Invoke(this, EventArgs.Empty);
            }
        };
        _row.KeyDown += (_, e) =>
        {
            // Enter and Space are marked handled, so they do not also reach a parent that would
            // act on them a second time.
            if (e.Key == VirtualKey.Enter || e.Key == VirtualKey.Space)
            {
                Pressed?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
        };
    }

    public event EventHandler? Pressed;

    public string Text
    {
        get => _label.Text;
        set => _label.Text = value;
    }

    /// <summary>
    /// Only the ink brush changes. The label already points at it, so the new colour shows at once.
    /// </summary>
    public void Paint(Windows.UI.Color colour) => _ink.Color = colour;
}
