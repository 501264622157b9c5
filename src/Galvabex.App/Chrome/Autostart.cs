using Microsoft.Win32;

namespace Galvabex.App.Chrome;

/// <summary>
/// Starting with Windows: a value under the current user's Run key that starts this executable,
/// with <see cref="TrayFlag"/> when it is to start in the tray.
/// </summary>
public static class Autostart
{
    /// <summary>The argument a login start carries when the window is to stay in the tray.</summary>
    public const string TrayFlag = "--tray";

    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "Galvabex";

    /// <summary>Whether Windows starts the program at login.</summary>
    public static bool IsOn()
    {
        if (!OperatingSystem.IsWindows()) return false;
        using RegistryKey? run = Registry.CurrentUser.OpenSubKey(RunKey);
        return run?.GetValue(ValueName) is string { Length: > 0 };
    }

    /// <summary>Starts the program at login, in the tray when <paramref name="minimised"/>, or no longer.</summary>
    public static void Set(bool on, bool minimised)
    {
        if (!OperatingSystem.IsWindows()) return;
        using RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey);
        if (on && Environment.ProcessPath is { } exe)
            run.SetValue(ValueName, minimised ? $"\"{exe}\" {TrayFlag}" : $"\"{exe}\"");
        else
            run.DeleteValue(ValueName, throwOnMissingValue: false);
    }

    /// <summary>Whether this launch asked to start in the tray, wherever the flag stands.</summary>
    public static bool StartsInTray(IReadOnlyList<string> args) =>
        args.Any(argument => string.Equals(argument, TrayFlag, StringComparison.OrdinalIgnoreCase));
}
