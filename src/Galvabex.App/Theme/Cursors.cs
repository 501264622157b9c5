using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Galvabex.App.Theme;

/// <summary>The pointer shapes a control opts into.</summary>
internal static class Cursors
{
    /// <summary>The hand cursor clickable controls show.</summary>
    public static InputCursor Hand { get; } = InputSystemCursor.Create(InputSystemCursorShape.Hand);
}

/// <summary>A <see cref="Button"/> that shows the hand cursor.</summary>
internal sealed class HandButton : Button
{
    /// <summary>
    /// ProtectedCursor is protected on UIElement, so a subclass is what lets a control set its own
    /// pointer.
    /// </summary>
    public HandButton() => ProtectedCursor = Cursors.Hand;
}

/// <summary>A <see cref="Grid"/> that shows the hand cursor.</summary>
internal sealed class HandTile : Grid
{
    public HandTile() => ProtectedCursor = Cursors.Hand;
}

/// <summary>A <see cref="StackPanel"/> that shows the hand cursor.</summary>
internal sealed class HandPanel : StackPanel
{
    public HandPanel() => ProtectedCursor = Cursors.Hand;
}

/// <summary>A <see cref="Grid"/> that shows the hand cursor, for a check toggle.</summary>
internal sealed class HandCheck : Grid
{
    /// <summary>
    /// A separate type from HandTile, though its body is the same, so a check toggle can be told
    /// apart from a tile.
    /// </summary>
    public HandCheck() => ProtectedCursor = Cursors.Hand;
}

/// <summary>A <see cref="Grid"/> that shows the hand cursor, for a row whose whole body is the press target.</summary>
internal sealed class HandRow : Grid
{
    public HandRow() => ProtectedCursor = Cursors.Hand;
}
