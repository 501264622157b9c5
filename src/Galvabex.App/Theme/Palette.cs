using System;
using System.Collections.Generic;
using Windows.UI;

namespace Galvabex.App.Theme;

/// <summary>The named colour roles the app paints with, one palette per theme, plus fixed colours shared by both.</summary>
/// <remarks>A surface asks for a role and never for a hex; that is what keeps the day theme a lookup rather than a
/// revision.</remarks>
public sealed record Palette
{
    /// <summary>
    /// Fixed for both themes, unlike the required per-theme roles below.
    /// </summary>
    public static Color Accent { get; } = FromHex(0xFF5EA3DD);

    public required Color WindowBg { get; init; }
    public required Color WindowFg { get; init; }
    public required Color WindowBgOver { get; init; }
    public required Color WindowSubTextFg { get; init; }
    public required Color DialogsBgActive { get; init; }
    public required Color SideBarBg { get; init; }
    public required Color Divider { get; init; }
    public required Color MediaViewBg { get; init; }
    public required Color TilePlaceholder { get; init; }

    /// <summary>Active text and the ripple wash.</summary>
    public required Color WindowActiveTextFg { get; init; }
    public required Color WindowBgRipple { get; init; }

    /// <summary>The side bar's selected fill and its glyph tint.</summary>
    public required Color SideBarBgActive { get; init; }
    public required Color SideBarIconFg { get; init; }

    /// <summary>A menu's surface, its hover fill, and the dimming layer under a modal.</summary>
    public required Color MenuBg { get; init; }
    public required Color MenuBgOver { get; init; }
    public required Color LayerBg { get; init; }

    /// <summary>The card a modal dialog sits on.</summary>
    public required Color BoxBg { get; init; }

    /// <summary>A <see cref="Microsoft.UI.Xaml.Controls.TextBox"/>'s field fill, idle border and focused border.</summary>
    public required Color InputBg { get; init; }
    public required Color InputBorderFg { get; init; }
    public required Color InputBorderActiveFg { get; init; }

    /// <summary>Placeholder text.</summary>
    public required Color PlaceholderFg { get; init; }

    /// <summary>The warning colour and a dialog's attention button ink.</summary>
    public required Color AttentionFg { get; init; }

    /// <summary>The success colour.</summary>
    public required Color GoodFg { get; init; }

    public static Color MediaViewChip { get; } = FromHex(0xE6222222);

    public static Color ToastBg { get; } = FromHex(0xB2000000);

    public static Color ToastFg { get; } = FromHex(0xFFFFFFFF);

    public static Color ToastLinkFg { get; } = FromHex(0xFF91D9FF);

    public static Color MediaViewFilmBg { get; } = FromHex(0xFF000000);

    public static Color MediaViewControlBg { get; } = FromHex(0x1AFFFFFF);

    /// <summary>The disc behind a check on a photo, and the check itself.</summary>
    public static Color CheckBg { get; } = FromHex(0x40000000);
    public static Color CheckFg { get; } = FromHex(0xFFFFFFFF);

    public static Color DiskFill { get; } = FromHex(0xFFFABA39);

    public static IReadOnlyList<Color> Unlimited { get; } = [FromHex(0xFF2F94F0), FromHex(0xFF9603BE), FromHex(0xFFFE6764)];

    /// <summary>The rail's selected item, its hover wash and its pressed fill.</summary>
    public static Color RailFill(Palette palette, bool selected) { ArgumentNullException.ThrowIfNull(palette); return selected ? palette.SideBarBgActive : Clear(RailFillOver(palette, false)); }
    /// <summary>
    /// Unselected hover is halfway from the bar fill to the selected fill; with the night values
    /// 0E1621 and 25303E that gives 1A2330.
    /// </summary>
    public static Color RailFillOver(Palette palette, bool selected) { ArgumentNullException.ThrowIfNull(palette); return selected ? palette.SideBarBgActive : Blend(palette.SideBarBg, palette.SideBarBgActive, 0.5); }
    public static Color RailFillPressed(Palette palette) { ArgumentNullException.ThrowIfNull(palette); return palette.SideBarBgActive; }

    /// <summary>The film strip's selected tile, its hover wash and its pressed fill.</summary>
    public static Color StripFill(Palette palette, bool selected) { ArgumentNullException.ThrowIfNull(palette); return selected ? palette.WindowBgOver : Clear(palette.WindowBgOver); }
    public static Color StripFillOver(Palette palette) { ArgumentNullException.ThrowIfNull(palette); return palette.WindowBgOver; }
    public static Color StripFillPressed(Palette palette) { ArgumentNullException.ThrowIfNull(palette); return palette.WindowBgRipple; }

    /// <summary>A modal dialog's button ink — the attention colour for the action, active text otherwise — and its
    /// hover and pressed fills, that ink blended over the card.</summary>
    public static Color BoxButtonInk(Palette palette, bool attention) { ArgumentNullException.ThrowIfNull(palette); return attention ? palette.AttentionFg : palette.WindowActiveTextFg; }
    /// <summary>
    /// The ink at 12% over the card for hover and 22% for press; over the white day card the
    /// attention ink D14E4E at 12% gives F9EEEE.
    /// </summary>
    public static Color BoxButtonFillOver(Palette palette, bool attention) { ArgumentNullException.ThrowIfNull(palette); return Blend(palette.BoxBg, BoxButtonInk(palette, attention), 0.12); }
    public static Color BoxButtonFillPressed(Palette palette, bool attention) { ArgumentNullException.ThrowIfNull(palette); return Blend(palette.BoxBg, BoxButtonInk(palette, attention), 0.22); }

    /// <summary>A colour with the same red, green and blue and zero alpha.</summary>
    public static Color Clear(Color toward) => Windows.UI.Color.FromArgb(0, toward.R, toward.G, toward.B);

    /// <summary>
    /// The result is always opaque; the alpha of both inputs is ignored. Amount is clamped to 0..1,
    /// where 0 gives from and 1 gives to.
    /// </summary>
    internal static Color Blend(Color from, Color to, double amount)
    {
        var k = Math.Clamp(amount, 0, 1);
        return Windows.UI.Color.FromArgb(0xFF,
            (byte)Math.Round(from.R + ((to.R - from.R) * k)),
            (byte)Math.Round(from.G + ((to.G - from.G) * k)),
            (byte)Math.Round(from.B + ((to.B - from.B) * k)));
    }

    /// <summary>The glyph tint on the rail at one state.</summary>
    public static Color RailGlyph(Palette palette, bool selected) { ArgumentNullException.ThrowIfNull(palette); return selected ? Night.WindowFg : palette.SideBarIconFg; }

    /// <summary>
    /// Reads the number as AARRGGBB, so 0xB2000000 is black at alpha 0xB2.
    /// </summary>
    private static Color FromHex(uint argb) => Windows.UI.Color.FromArgb(
        (byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);

    /// <summary>
    /// Night must be declared after the fixed colours it is used with elsewhere; the required
    /// members make leaving a role out a compile error.
    /// </summary>
    public static Palette Night { get; } = new()
    {
        WindowBg = FromHex(0xFF17212B),
        WindowFg = FromHex(0xFFF5F5F5),
        WindowBgOver = FromHex(0xFF232E3C),
        WindowSubTextFg = FromHex(0xFF708499),
        DialogsBgActive = FromHex(0xFF2B5278),
        SideBarBg = FromHex(0xFF0E1621),
        Divider = FromHex(0xFF101921),
        MediaViewBg = FromHex(0xEB222222),
        TilePlaceholder = FromHex(0xFF1D2733),
        WindowActiveTextFg = FromHex(0xFF6AB3F3),
        WindowBgRipple = FromHex(0xFF24303D),
        SideBarBgActive = FromHex(0xFF25303E),
        SideBarIconFg = FromHex(0xFF768C9E),
        MenuBg = FromHex(0xFF17212B),
        MenuBgOver = FromHex(0xFF232E3C),
        LayerBg = FromHex(0x7F000000),
    BoxBg = FromHex(0xFF17212B),
    InputBg = FromHex(0xFF17212B),
    InputBorderFg = FromHex(0xFF313C49),
    InputBorderActiveFg = FromHex(0xFF6396CB),
    PlaceholderFg = FromHex(0xFF6D7883),
    AttentionFg = FromHex(0xFFEC3942),
    GoodFg = FromHex(0xFF64DD5E),
    };

    /// <summary>
    /// Some roles are the same in both palettes (DialogsBgActive, MediaViewBg, LayerBg), so editing
    /// one palette does not change the other.
    /// </summary>
    public static Palette Day { get; } = new()
    {
        WindowBg = FromHex(0xFFFFFFFF),
        WindowFg = FromHex(0xFF000000),
        WindowBgOver = FromHex(0xFFF1F1F1),
        WindowSubTextFg = FromHex(0xFF999999),
        DialogsBgActive = FromHex(0xFF2B5278),
        SideBarBg = FromHex(0xFF293A4C),
        Divider = FromHex(0xFFE7E7E7),
        MediaViewBg = FromHex(0xEB222222),
        TilePlaceholder = FromHex(0xFFEDEDED),
        WindowActiveTextFg = FromHex(0xFF168ACD),
        WindowBgRipple = FromHex(0xFFE5E5E5),
        SideBarBgActive = FromHex(0xFF17212B),
        SideBarIconFg = FromHex(0xFF8393A3),
        MenuBg = FromHex(0xFFFFFFFF),
        MenuBgOver = FromHex(0xFFF1F1F1),
        LayerBg = FromHex(0x7F000000),
    BoxBg = FromHex(0xFFFFFFFF),
    InputBg = FromHex(0xFFFFFFFF),
    InputBorderFg = FromHex(0xFFE0E0E0),
    InputBorderActiveFg = FromHex(0xFF37A1DE),
    PlaceholderFg = FromHex(0xFF999999),
    AttentionFg = FromHex(0xFFD14E4E),
    GoodFg = FromHex(0xFF2DA84A),
    };

    /// <summary>The palette for a theme mode; any mode but <see cref="ThemeMode.Day"/> gets <see cref="Night"/>.</summary>
    public static Palette For(ThemeMode mode) => mode == ThemeMode.Day ? Day : Night;
}
