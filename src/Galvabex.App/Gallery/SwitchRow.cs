using Galvabex.App.Localisation;
using Galvabex.App.Shell;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace Galvabex.App.Gallery;

/// <summary>
/// A settings row with a caption, an optional detail line and a switch on the right; the whole row
/// is one focusable target, so a click or key anywhere on it flips the switch.
/// </summary>
internal sealed class SwitchRow : Grid
{
    private readonly TextBlock _label;
    private readonly TextBlock? _detail;
    private readonly Text _key;
    private readonly Text? _detailKey;
    private readonly NightSwitch _switch = new();
    private bool _hovered;
    /// <summary>
    /// Starts on the night palette so a flip before the first Paint still has colours to use.
    /// </summary>
    private Palette _palette = Palette.Night;

    public SwitchRow(Text key, Text? detail = null)
    {
        _key = key;
        _detailKey = detail;
        ProtectedCursor = Cursors.Hand;
        // Capped and left-aligned so that on a wide window the switch stays next to its caption.
        MaxWidth = 440;
        HorizontalAlignment = HorizontalAlignment.Left;
        Padding = new Thickness(8, 10, 8, 10);
        CornerRadius = new CornerRadius(4);
        IsTabStop = true;
        // A transparent brush rather than none, so the row still takes taps and hover over the gap
        // between the text and the switch.
        Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The text to the left, the switch to the right, the pair read to a screen reader as one control.
        _label = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap
        };
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        text.Children.Add(_label);
        // The detail line exists only when a detail key was given; with no detail key, _detail
        // stays null and Retext and Paint skip it.
        if (detail is { } detailKey)
        {
            _detail = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            };
            text.Children.Add(_detail);
        }
        _switch.VerticalAlignment = VerticalAlignment.Center;
        Children.Add(text);
        Children.Add(_switch);
        // Column 1 is Auto-sized, so the switch keeps its width and the star column takes the
        // rest, wrapping the text.
        SetColumn(_switch, 1);

        Tapped += (_, _) => Flip();
        KeyDown += (_, e) =>
        {
            // Handled stops Space or Enter from also reaching a parent that would act on the same
            // press.
            if (e.Key == VirtualKey.Enter || e.Key == VirtualKey.Space) { Flip(); e.Handled = true; }
        };
        // Paint is rerun with the last palette because the hover colour depends on both _hovered
        // and the palette.
        PointerEntered += (_, _) => { _hovered = true; Paint(_palette); };
        PointerExited += (_, _) => { _hovered = false; Paint(_palette); };
        Retext();
    }

    /// <summary>
    /// Fires with the new value when the switch is flipped, by click or by key. Never fires when
    /// a caller turns it with <see cref="Set"/>, which is why settings load through `Set` and no
    /// handler then has to tell a real flip from a repaint.
    /// </summary>
    public event EventHandler<bool>? Flipped;

    /// <summary>Turns the switch without raising <see cref="Flipped"/> — loading a stored setting must not save it again.</summary>
    public void Set(bool on, bool animate) => _switch.Set(on, animate);

    /// <summary>
    /// Rereads the caption and names the pair once: to a screen reader the row is one switch,
    /// read together with its caption, so the pair's identity lives here rather than on the glyph.
    /// </summary>
    public void Retext()
    {
        _label.Text = Strings.Of(_key);
        AutomationProperties.SetName(this, _label.Text);
        if (_detail is not null && _detailKey is { } detailKey)
        {
            _detail.Text = Strings.Of(detailKey);
            AutomationProperties.SetHelpText(this, _detail.Text);
        }
    }

    public void Paint(Palette palette)
    {
        // The palette is stored and reused on hover and flip, so a null palette must fail here,
        // not later.
        ArgumentNullException.ThrowIfNull(palette);
        _palette = palette;
        _label.Foreground = new SolidColorBrush(palette.WindowFg);
        if (_detail is not null) { _detail.Foreground = new SolidColorBrush(palette.WindowSubTextFg); }
        // When not hovered, the background is the hover colour passed through Palette.Clear, so
        // the row keeps the same hue in both states.
        Background = new SolidColorBrush(_hovered ? palette.WindowBgOver : Palette.Clear(palette.WindowBgOver));
        _switch.Paint(palette);
    }

    private void Flip()
    {
        var on = !_switch.IsOn;
        _switch.Set(on, animate: true);
        // The switch is repainted right away because its colours follow its new state.
        _switch.Paint(_palette);
        // Raised only after the switch has taken the new value, so a handler that reads the state
        // sees the value it is handed.
        Flipped?.Invoke(this, on);
    }
}
