using System;
using Windows.UI.ViewManagement;

namespace Galvabex.App.Theme;

/// <summary>Tracks the Windows light/dark preference, which <see cref="ThemeChoice.MatchWindows"/> resolves against.</summary>
public sealed class SystemTheme : IDisposable
{
    private bool _disposed = false;
    private readonly UISettings _settings = new();

    public SystemTheme() => _settings.ColorValuesChanged += OnColorValuesChanged;

    /// <summary>Raised when the Windows colour settings change.</summary>
    public event EventHandler? Changed;

    /// <summary>The mode to paint, which a non-<see cref="ThemeChoice.MatchWindows"/> choice wins over the system outright.</summary>
    public ThemeMode Resolve(ThemeChoice choice) => choice switch
    {
        ThemeChoice.Night => ThemeMode.Night,
        ThemeChoice.Day => ThemeMode.Day,
        _ => IsWindowsDark() ? ThemeMode.Night : ThemeMode.Day,
    };

    /// <summary>True while the system is in dark mode.</summary>
    private bool IsWindowsDark()
    {
        try
        {
            // The background colour Windows reports for apps stands in for the light/dark switch.
            var background = _settings.GetColorValue(UIColorType.Background);
            // Rec. 709 luma weights; a black background gives 0 (dark), a white one gives 255
            // (light).
            var luminance = (0.2126 * background.R) + (0.7152 * background.G) + (0.0722 * background.B);
            return luminance / 255 < 0.5;
        }
        catch (Exception)
        {
            // If the setting can't be read, Auto falls back to night.
            return true;
        }
    }

    /// <summary>
    /// This may be raised off the UI thread; subscribers have to marshal before touching XAML.
    /// </summary>
    private void OnColorValuesChanged(UISettings sender, object args) => Changed?.Invoke(this, EventArgs.Empty);

    public void Dispose()
    {
        // Safe to call more than once; only the first call unhooks the handler.
        if (_disposed) return;
        _disposed = true;
        _settings.ColorValuesChanged -= OnColorValuesChanged;
    }
}
