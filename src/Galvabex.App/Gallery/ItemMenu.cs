/*
 * Builds and shows a context menu of item actions, coloured from the current mode's palette, and
 * maps each action to its localised label and icon glyph. Show builds a new MenuFlyout on every
 * call and styles its presenter through Presenter. A pick reaches the caller only through the
 * chosen callback. Actions without an icon get an empty glyph.
 */
using System;
using System.Collections.Generic;
using Galvabex.Data;
using Galvabex.Mirror;
using Windows.UI;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Gallery;

// The actions menu is a MenuFlyout: it shows at the pointer with the mode's
// colours, and gets keyboard navigation, escape and light dismiss for free.
public static class ItemMenu
{
    public static void Show(FrameworkElement over, Windows.Foundation.Point at,
        IReadOnlyList<ItemAction> actions, ThemeMode mode, Action<ItemAction> chosen)
    {
        ArgumentNullException.ThrowIfNull(over);
        ArgumentNullException.ThrowIfNull(actions);
        ArgumentNullException.ThrowIfNull(chosen);
        // An empty list shows no menu at all, so chosen is never called.
        if (actions.Count == 0)
        {
            return;
        }
        var palette = Palette.For(mode);
        var flyout = new MenuFlyout { MenuFlyoutPresenterStyle = Presenter(palette, mode) };
        for (var index = 0; index < actions.Count; index++)
        {
            // Copying into a per-iteration local lets each Click handler capture its own action
            // rather than the shared loop index.
            var action = actions[index];
            // SelectionActions decides, from the list and the action, where separators go and
            // which entries get the attention colour.
            if (SelectionActions.LineAbove(actions, index))
            {
                flyout.Items.Add(new MenuFlyoutSeparator());
            }
            var item = new MenuFlyoutItem { Text = Strings.Of(NameOf(action)) };
            if (SelectionActions.Ends(action))
            {
                item.Foreground = new SolidColorBrush(palette.AttentionFg);
            }
            item.Click += (_, _) => chosen(action);
            flyout.Items.Add(item);
        }
        // The position is relative to over, not to the window.
        flyout.ShowAt(over, new FlyoutShowOptions { Position = at });
    }

    /// <summary>
    /// Actions not listed here are labelled with MenuSelect.
    /// </summary>
    public static Text NameOf(ItemAction action) => action switch
    {
        ItemAction.Open => Text.MenuOpen,
        ItemAction.CopyImage => Text.MenuCopyImage,
        ItemAction.SaveACopy => Text.MenuSaveACopy,
        ItemAction.ShowInExplorer => Text.MenuShowInExplorer,
        ItemAction.CopyToFolder => Text.MenuCopyToFolder,
        ItemAction.Delete => Text.MenuDelete,
        _ => Text.MenuSelect,
    };

    // Segoe Fluent Icons, which ships with Windows — so no icon assets.
    public static string GlyphOf(ItemAction action) => action switch
    {
        ItemAction.CopyImage => "\uE8C8",
        ItemAction.CopyToFolder => "\uE896",
        ItemAction.Delete => "\uE74D",
        ItemAction.SaveACopy => "\uE74E",
        ItemAction.ShowInExplorer => "\uE838",
        _ => string.Empty,
    };

    // The presenter's own background and border beat the item resources, so
    // its themed defaults are replaced wholesale.
    private static Style Presenter(Palette palette, ThemeMode mode)
    {
        var style = new Style(typeof(MenuFlyoutPresenter));
        // Setting the presenter's theme to Light in Day mode and Dark otherwise keeps the theme
        // resources used inside the menu in step with the mode, to match the replaced background.
        style.Setters.Add(new Setter(FrameworkElement.RequestedThemeProperty,
            mode == ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark));
        style.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(palette.MenuBg)));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(palette.Divider)));
        return style;
    }
}
