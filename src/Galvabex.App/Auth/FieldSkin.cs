/*
 * Styles input controls by pointing their properties and template resource keys at five brushes
 * the skin owns, then recolours those brushes from a palette. Dress only connects a control to the
 * brushes, and Paint only sets their colours. A single Paint call therefore recolours every
 * control already dressed by the same skin, and the two calls may come in either order. A focused
 * field differs from the others only in its border brush and a 2px bottom rule.
 */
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

// The look of the fields: a flat box with a 1px rule at its base that turns
// into the active colour, 2px thick, when it has the caret.
public sealed class FieldSkin
{
    /// <summary>
    /// These brushes are shared by every control dressed with this skin. They must only be
    /// recoloured, never replaced, or dressed controls would keep the old instances.
    /// </summary>
    private readonly SolidColorBrush _background = new();
    private readonly SolidColorBrush _border = new();
    private readonly SolidColorBrush _borderActive = new();
    private readonly SolidColorBrush _text = new();
    private readonly SolidColorBrush _placeholder = new();

    // Every theme resource a TextBox or PasswordBox template reads is pinned to
    // one of these brushes so a stray visual state cannot recolour it.
    public void Dress(Control field)
    {
        ArgumentNullException.ThrowIfNull(field);

        field.Foreground = _text;
        field.Background = _background;
        field.BorderBrush = _border;
        // Only the bottom edge gets a border, and the corner radius is zero, so the field reads as
        // a flat box over a single rule.
        field.BorderThickness = new Thickness(0, 0, 0, 1);
        field.CornerRadius = new CornerRadius(0);

        var resources = field.Resources;

        // Overriding these keys on the control's own resources stops hover and disabled states
        // from swapping in other colours. Only focus changes anything: the border brush becomes
        // the active one.
        resources["TextControlBackground"] = _background;
        resources["TextControlBackgroundPointerOver"] = _background;
        resources["TextControlBackgroundFocused"] = _background;
        resources["TextControlBackgroundDisabled"] = _background;
        resources["TextControlBorderBrush"] = _border;
        resources["TextControlBorderBrushPointerOver"] = _border;
        resources["TextControlBorderBrushFocused"] = _borderActive;
        resources["TextControlBorderBrushDisabled"] = _border;
        resources["TextControlForeground"] = _text;
        resources["TextControlForegroundPointerOver"] = _text;
        resources["TextControlForegroundFocused"] = _text;
        // Disabled text takes the placeholder colour, so a disabled field looks dimmed rather than
        // empty.
        resources["TextControlForegroundDisabled"] = _placeholder;
        resources["TextControlPlaceholderForeground"] = _placeholder;
        resources["TextControlPlaceholderForegroundPointerOver"] = _placeholder;
        resources["TextControlPlaceholderForegroundFocused"] = _placeholder;
        resources["TextControlBorderThemeThickness"] = new Thickness(0, 0, 0, 1);
        resources["TextControlBorderThemeThicknessFocused"] = new Thickness(0, 0, 0, 2);

        // The ComboBox keys get the same brushes, so a ComboBox dressed here matches the text
        // fields.
        resources["ComboBoxBackground"] = _background;
        resources["ComboBoxBackgroundPointerOver"] = _background;
        resources["ComboBoxBackgroundFocused"] = _background;
        resources["ComboBoxBackgroundUnfocused"] = _background;
        resources["ComboBoxBorderBrush"] = _border;
        resources["ComboBoxBorderBrushPointerOver"] = _border;
        resources["ComboBoxBorderBrushFocused"] = _borderActive;
        resources["ComboBoxForeground"] = _text;
        resources["ComboBoxForegroundFocused"] = _text;
        resources["ComboBoxPlaceHolderForeground"] = _placeholder;
        resources["ComboBoxPlaceHolderForegroundFocusedPressed"] = _placeholder;
        resources["ComboBoxEditableTextBoxBackground"] = _background;
    }

    public void Paint(Palette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);

        // Colours are set in place on the existing brushes, so controls and resource entries that
        // reference them update without being dressed again.
        _background.Color = palette.InputBg;
        _border.Color = palette.InputBorderFg;
        _borderActive.Color = palette.InputBorderActiveFg;
        _text.Color = palette.WindowFg;
        _placeholder.Color = palette.PlaceholderFg;
    }
}
