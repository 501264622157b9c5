using System;
using System.Runtime.CompilerServices;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace Galvabex.App.Theme;

/// <summary>A button's rest, hover and press fills as three solid brushes, so a fill can be repainted in place
/// without a template of its own.</summary>
internal sealed class ButtonFills
{
    /// <summary>Keeps each button's fills alive exactly as long as the button.</summary>
    private static readonly ConditionalWeakTable<Button, ButtonFills> Installed = [];

    /// <summary>
    /// One brush per state; repainting changes its Color rather than swapping the brush, so the
    /// button's resources keep pointing at these instances.
    /// </summary>
    private readonly SolidColorBrush _rest = new(Colors.Transparent);
    private readonly SolidColorBrush _over = new(Colors.Transparent);
    private readonly SolidColorBrush _pressed = new(Colors.Transparent);

    private ButtonFills()
    { }

    /// <summary>Makes <paramref name="button"/> repaintable. Idempotent.</summary>
    public static void Install(Button button)
    {
        ArgumentNullException.ThrowIfNull(button);
        if (Installed.TryGetValue(button, out _))
            return;

        // Only the hover and press brushes go into the resources; the rest brush is the Background
        // itself.
        var fills = new ButtonFills();
        var transparent = new SolidColorBrush(Colors.Transparent);
        button.Background = fills._rest;

        // The button's own resources override the template's hover and press fills; its borders stay transparent.
        button.Resources["ButtonBackgroundPointerOver"] = fills._over;
        button.Resources["ButtonBackgroundPressed"] = fills._pressed;
        button.Resources["ButtonBorderBrush"] = transparent;
        button.Resources["ButtonBorderBrushPointerOver"] = transparent;
        button.Resources["ButtonBorderBrushPressed"] = transparent;
        // Added last, so a button is recorded only after its resources are set.
        Installed.Add(button, fills);
    }

    /// <summary>The visual states' colours for one control, with any fully transparent one replaced by a clear
    /// version of a neighbouring state's colour.</summary>
    internal static (Color Resting, Color Over, Color Pressed) Matched(Color rest, Color over, Color pressed)
    {
        // Hover borrows from pressed first and falls back to rest, so an invisible hover keeps a
        // real state's hue.
        if (over.A == 0)
            over = Palette.Clear(pressed.A > 0 ? pressed : rest);
        // Rest and pressed are fixed after hover, so they take the already-matched hover colour; a
        // clear hover from the line above passes its RGB on.
        if (rest.A == 0)
            rest = Palette.Clear(over);
        if (pressed.A == 0)
            pressed = Palette.Clear(over);
        return (rest, over, pressed);
    }

    /// <summary>Sets <paramref name="button"/>'s fills and makes sure it shows the rest brush.</summary>
    public static void Paint(Button button, Color rest, Color over, Color pressed)
    {
        ArgumentNullException.ThrowIfNull(button);
        (rest, over, pressed) = Matched(rest, over, pressed);
        Install(button);
        // Install has just added the entry, so the factory here only runs if it is missing.
        var fills = Installed.GetValue(button, _ => new ButtonFills());
        fills._rest.Color = rest;
        fills._over.Color = over;
        fills._pressed.Color = pressed;
        // Something else may have replaced Background since Install; this puts the shared rest
        // brush back, and skips the assignment when it is already there.
        if (!ReferenceEquals(button.Background, fills._rest))
            button.Background = fills._rest;
    }
}
