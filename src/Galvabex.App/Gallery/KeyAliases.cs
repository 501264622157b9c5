using Windows.System;

namespace Galvabex.App.Gallery;

public static class KeyAliases
{
    // WASD drives the arrows; with a modifier held it stays a shortcut.
    public static VirtualKey Arrow(VirtualKey key, bool control, bool alt)
    {
        // Ctrl or Alt with a letter passes it through unchanged, so shortcuts such as Ctrl+A or
        // Ctrl+S still work.
        if (control || alt)
        {
            return key;
        }
        return key switch
        {
            VirtualKey.A => VirtualKey.Left,
            VirtualKey.W => VirtualKey.Up,
            VirtualKey.D => VirtualKey.Right,
            VirtualKey.S => VirtualKey.Down,
            _ => key,
        };
    }
}
