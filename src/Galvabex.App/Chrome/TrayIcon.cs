/*
 * Puts one icon in the notification area and turns its mouse events into two events. The
 * constructor creates a hidden, zero-sized window and registers it with the shell, which sends the
 * icon's mouse activity to that window as WM_TRAY. Procedure passes a left click to OpenRequested
 * and a right click to ShowMenu, which raises OpenRequested or QuitRequested. Create hands out the
 * icon only when the shell accepted it, and IsShowing then gates Say, UseTheme and Dispose. The
 * icon handle in _icon belongs to this object: UseTheme replaces it and Dispose frees it, and the
 * events run on the thread that created the window.
 */
using System.Runtime.InteropServices;
using Galvabex.App.Auth;
using Galvabex.App.Localisation;

namespace Galvabex.App.Chrome;

/// <summary>
/// The notification-area icon (Win32 Shell_NotifyIcon on a hidden window of its own): a click
/// opens the window, its menu opens or quits, and its tooltip says what is happening.
/// </summary>
public sealed class TrayIcon : IDisposable
{
    /// <summary>
    /// WM_TRAY is the first message number after WM_APP, which the application defines for itself;
    /// the shell sends it with the mouse message in the low word of lParam.
    /// </summary>
    private const int WM_APP = 0x8000, WM_TRAY = WM_APP + 1, WM_COMMAND = 0x0111, WM_NULL = 0;
    private const int WM_LBUTTONUP = 0x0202, WM_LBUTTONDBLCLK = 0x0203, WM_RBUTTONUP = 0x0205, WM_CONTEXTMENU = 0x007B;
    private const int NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2;
    private const int NIF_MESSAGE = 1, NIF_ICON = 2, NIF_TIP = 4;
    private const int MF_STRING = 0, TPM_RIGHTBUTTON = 0x2, TPM_RETURNCMD = 0x100, SM_SHUTTINGDOWN = 0x2000;
    private const int IMAGE_ICON = 1, LR_LOADFROMFILE = 0x10, LR_DEFAULTSIZE = 0x40;
    /// <summary>
    /// TrackPopupMenu with TPM_RETURNCMD returns zero when nothing is chosen, so neither command
    /// may use zero.
    /// </summary>
    private const int OpenCommand = 1, QuitCommand = 2;
    private const string WindowClass = "GalvabexTray";

    private readonly string _title;
    private readonly WndProc _procedure;
    private readonly nint _window;
    /// <summary>
    /// The icon handle this object loaded and must free; zero when no icon file could be loaded.
    /// </summary>
    private nint _icon;
    /// <summary>
    /// Starts at true because the constructor loads the night icon, so UseTheme(true) has nothing
    /// to change.
    /// </summary>
    private bool _night = true;

    private TrayIcon(string title)
    {
        _title = title;
        // Held in a field, so the collector never takes the procedure Windows keeps calling.
        _procedure = Procedure;
        var windowClass = new WNDCLASS { lpfnWndProc = Marshal.GetFunctionPointerForDelegate(_procedure), lpszClassName = WindowClass, hInstance = GetModuleHandle(null) };
        RegisterClass(ref windowClass);
        // The window is never shown; it exists only to receive the icon's callback messages and to
        // own its menu.
        _window = CreateWindowEx(0, WindowClass, title, 0, 0, 0, 0, 0, 0, 0, windowClass.hInstance, 0);
        // Without a window IsShowing stays false, so Create disposes this object and returns null.
        if (_window == 0) return;
        _icon = LoadIcon(_night);
        // IsShowing records whether the shell accepted the icon.
        IsShowing = Notify(NIM_ADD, title);
    }

    /// <summary>A click on the icon, or Open on its menu.</summary>
    public event EventHandler? OpenRequested;

    /// <summary>Quit on its menu.</summary>
    public event EventHandler? QuitRequested;

    /// <summary>Whether the icon is in the notification area, where it can bring the window back.</summary>
    public bool IsShowing { get; private set; }

    /// <summary>The icon, or null where there can be none: a window capture, another system, or a failure.</summary>
    public static TrayIcon? Create(string title, bool shooting)
    {
        // A window capture gets no tray icon.
        if (shooting || !OperatingSystem.IsWindows()) return null;
        try
        {
            var tray = new TrayIcon(title);
            if (tray.IsShowing) return tray;
            // The shell refused the icon, so the window and the icon handle are freed before null
            // is returned.
            tray.Dispose();
        }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException or ExternalException)
        {
        }
        return null;
    }

    /// <summary>Whether Windows is ending the session, when every window must be let close.</summary>
    public static bool SessionIsEnding()
    {
        if (!OperatingSystem.IsWindows()) return false;
        try { return GetSystemMetrics(SM_SHUTTINGDOWN) != 0; }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException) { return false; }
    }

    /// <summary>The tooltip: the title, and under it what is happening.</summary>
    public void Say(string? text)
    {
        // The newline puts the text on a second line under the title; Notify cuts the whole tip to
        // 127 characters.
        if (IsShowing) Notify(NIM_MODIFY, string.IsNullOrWhiteSpace(text) ? _title : _title + "\n" + text);
    }

    /// <summary>The icon for the night or the day theme.</summary>
    public void UseTheme(bool night)
    {
        if (night == _night || !IsShowing) return;
        _night = night;
        nint old = _icon;
        _icon = LoadIcon(night);
        // A null tip leaves NIF_TIP out, so the shell keeps the current tooltip and only the icon
        // changes.
        Notify(NIM_MODIFY, null);
        // The old handle is freed only after the shell holds the new one, so the notification area
        // never points at a freed icon.
        if (old != 0) DestroyIcon(old);
    }

    public void Dispose()
    {
        // The icon is removed from the shell before its window and its handle are destroyed.
        if (IsShowing) Notify(NIM_DELETE, null);
        IsShowing = false;
        if (_window != 0) DestroyWindow(_window);
        if (_icon != 0) DestroyIcon(_icon);
        // Zeroed so that a second Dispose does not free the same handle again.
        _icon = 0;
    }

    /// <summary>Assets/tray-night.ico or tray-day.ico beside the executable, else the program's icon.</summary>
    private static nint LoadIcon(bool night)
    {
        string themed = Path.Combine(AppContext.BaseDirectory, BrandMark.Folder, night ? "tray-night.ico" : "tray-day.ico");
        string? file = File.Exists(themed) ? themed : BrandMark.LocateIcon();
        // Zero when neither file exists or loading fails; the shell is then given no icon handle.
        return file is null ? 0 : LoadImage(0, file, IMAGE_ICON, 0, 0, LR_LOADFROMFILE | LR_DEFAULTSIZE);
    }

    private bool Notify(int message, string? tip)
    {
        // The window together with uID 1 names this one icon for the add, modify and delete calls
        // alike.
        var data = new NOTIFYICONDATA
        {
            cbSize = Marshal.SizeOf<NOTIFYICONDATA>(),
            hWnd = _window,
            uID = 1,
            uFlags = NIF_MESSAGE | NIF_ICON | (tip is null ? 0 : NIF_TIP),
            uCallbackMessage = WM_TRAY,
            hIcon = _icon,
            // The tip holds 127 characters and its end.
            szTip = tip is { Length: > 127 } ? tip[..127] : tip ?? string.Empty,
        };
        // The shell's answer: for NIM_ADD it decides IsShowing.
        return Shell_NotifyIcon(message, ref data);
    }

    private nint Procedure(nint window, int message, nint wParam, nint lParam)
    {
        if (message == WM_TRAY)
        {
            // For example, a right-button release arrives as 0x0205 in the low word and opens the
            // menu.
            switch ((int)lParam & 0xFFFF)
            {
                case WM_LBUTTONUP or WM_LBUTTONDBLCLK:
                    OpenRequested?.Invoke(this, EventArgs.Empty);
                    break;
                case WM_RBUTTONUP or WM_CONTEXTMENU:
                    ShowMenu();
                    break;
            }
            // Tray messages are handled here; every other message goes to the default procedure.
            return 0;
        }
        return DefWindowProc(window, message, wParam, lParam);
    }

    /// <summary>Open and Quit, at the pointer, in the language the window speaks now.</summary>
    private void ShowMenu()
    {
        nint menu = CreatePopupMenu();
        AppendMenu(menu, MF_STRING, OpenCommand, Strings.Of(Text.OpenGalvabex));
        AppendMenu(menu, MF_STRING, QuitCommand, Strings.Of(Text.QuitGalvabex));
        GetCursorPos(out POINT at);
        // The menu closes on a click elsewhere only while its owner is in front.
        SetForegroundWindow(_window);
        int chosen = TrackPopupMenu(menu, TPM_RIGHTBUTTON | TPM_RETURNCMD, at.X, at.Y, 0, _window, 0);
        // The empty message makes the owner process a message after tracking ends, so the next
        // time the menu opens it does not close at once.
        PostMessage(_window, WM_NULL, 0, 0);
        // The menu is destroyed before any event is raised, so a handler that quits leaves no menu
        // behind.
        DestroyMenu(menu);
        // A menu closed without a choice returns zero and raises nothing.
        if (chosen == OpenCommand) OpenRequested?.Invoke(this, EventArgs.Empty);
        else if (chosen == QuitCommand) QuitRequested?.Invoke(this, EventArgs.Empty);
    }

    private delegate nint WndProc(nint window, int message, nint wParam, nint lParam);

    /// <summary>
    /// Field order and types follow the Win32 layout exactly, because the pointer and class name
    /// are read from this memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASS
    {
        public uint style;
        public nint lpfnWndProc;
        public int cbClsExtra, cbWndExtra;
        public nint hInstance, hIcon, hCursor, hbrBackground;
        public string? lpszMenuName;
        public string lpszClassName;
    }

    /// <summary>
    /// cbSize, taken from Marshal.SizeOf, tells the shell how much of this layout it may read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NOTIFYICONDATA
    {
        public int cbSize;
        public nint hWnd;
        public int uID, uFlags, uCallbackMessage;
        public nint hIcon;
        /// <summary>
        /// 128 characters including the terminator, which is why Notify keeps at most 127.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
        public int dwState, dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
        public int uVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
        public int dwInfoFlags;
        public Guid guidItem;
        public nint hBalloonIcon;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT { public int X, Y; }

    /// <summary>
    /// Each text-taking call uses its Unicode entry point, matching the Unicode layouts of the
    /// structures.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "Shell_NotifyIconW")]
    private static extern bool Shell_NotifyIcon(int message, ref NOTIFYICONDATA data);
    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegisterClassW")]
    private static extern ushort RegisterClass(ref WNDCLASS windowClass);
    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateWindowExW")]
    private static extern nint CreateWindowEx(int exStyle, string className, string title, int style, int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);
    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "DefWindowProcW")]
    private static extern nint DefWindowProc(nint window, int message, nint wParam, nint lParam);
    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint window);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetModuleHandleW")]
    private static extern nint GetModuleHandle(string? module);
    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadImageW")]
    private static extern nint LoadImage(nint instance, string name, int type, int width, int height, int load);
    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(nint icon);
    [DllImport("user32.dll")]
    private static extern nint CreatePopupMenu();
    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "AppendMenuW")]
    private static extern bool AppendMenu(nint menu, int flags, nint id, string text);
    [DllImport("user32.dll")]
    private static extern bool DestroyMenu(nint menu);
    [DllImport("user32.dll")]
    private static extern int TrackPopupMenu(nint menu, int flags, int x, int y, int reserved, nint window, nint rect);
    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT point);
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint window);
    [DllImport("user32.dll", EntryPoint = "PostMessageW")]
    private static extern bool PostMessage(nint window, int message, nint wParam, nint lParam);
    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);
}
