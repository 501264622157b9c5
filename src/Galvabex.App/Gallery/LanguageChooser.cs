using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace Galvabex.App.Gallery;

/// <summary>An in place language picker</summary>
/// <remarks>
/// Every language is shown as its own row with a radio mark, so the reader sees all choices
/// without opening anything.
/// </remarks>
public sealed class LanguageChooser : StackPanel
{
    /// <summary>
    /// The ring is 20 across and the dot 10, so the dot leaves a 5 wide band of ring showing on
    /// each side.
    /// </summary>
    private const double RingSize = 20;

    private const double RingStroke = 2;

    private const double DotSize = 10;

    /// <summary>
    /// Kept in catalog order, which is the order the rows appear and the order Up and Down walk.
    /// </summary>
    private readonly List<Option> _options = [];

    /// <summary>Builds the selector and populates it from the fixed catalog</summary>
    public LanguageChooser()
    {
        Orientation = Microsoft.UI.Xaml.Controls.Orientation.Vertical;

        foreach (var language in Languages.All)
        {
            Add(language);
        }
    }

    /// <summary>Raised after the reader chooses a language, once per change</summary>
    public event EventHandler<Language>? Chosen;

    /// <summary>The current choice</summary>
    public Language Selected { get; private set; }

    /// <summary>Selects a language without raising <see cref="Chosen" /></summary>
    /// <param name="language">What should appear active</param>
    /// <remarks>Used to show a choice that is already applied</remarks>
    public void Select(Language language)
    {
        Selected = language;

        // Paint runs without checking for a change, so reselecting the current language still
        // repaints.
        Paint();
    }

    /// <summary>Paints the selector in the given theme</summary>
    /// <param name="mode">The theme to paint in</param>
    public void UseTheme(ThemeMode mode)
    {
        Mode = mode;

        Paint();
    }

    /// <summary>Called when the display language changes</summary>
    public void Retext()
    {
        // Each row's name, and the accessible name read from it, in the new language.
        foreach (var option in _options)
        {
            option.Label.Text = Strings.Of(Languages.NameOf(option.Language));
            AutomationProperties.SetName(option.Row, option.Label.Text);
        }

        Paint();
    }

    private ThemeMode Mode { get; set; }

    private void Add(Language language)
    {
        // Ring and dot share one Grid cell, so the dot sits centred inside the ring.
        var ring = new Ellipse {Width = RingSize, Height = RingSize, StrokeThickness = RingStroke, VerticalAlignment = VerticalAlignment.Center};
        var dot = new Ellipse {Width = DotSize, Height = DotSize, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center};

        var name = new TextBlock
        {
            Text = Strings.Of(Languages.NameOf(language)),
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            Margin = new(DotSize, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        var mark = new Grid {Width = RingSize, Height = RingSize};

        mark.Children.Add(ring);
        mark.Children.Add(dot);

        // A transparent rather than null background lets the whole row, gaps included, receive
        // pointer presses.
        var row = new HandPanel
        {
            Background = new SolidColorBrush(Colors.Transparent),
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Padding = new(4, 6, 12, 6),
            Margin = new(0, 2, 0, 2),
            IsTabStop = true,
            UseSystemFocusVisuals = true,
            CornerRadius = new(4)
        };

        row.Children.Add(mark);
        row.Children.Add(name);

        // The accessible name is the label text; Retext sets both again in a new language.
        AutomationProperties.SetName(row, name.Text);
        AutomationProperties.SetAccessibilityView(row, AccessibilityView.Content);

        row.PointerPressed += (_, _) => Choose(language);
        row.KeyDown += (_, e) => OnKey(language, e);

        _options.Add(new(language, row, ring, dot, name));

        Children.Add(row);
    }

    private void OnKey(Language language, KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            case Windows.System.VirtualKey.Enter or Windows.System.VirtualKey.Space:
            {
                Choose(language);
                e.Handled = true;

                break;
            }

            // Only Up and Down are handled; other keys stay unhandled and keep their normal
            // routing.
            case Windows.System.VirtualKey.Up or Windows.System.VirtualKey.Down:
            {
                Move(language, e.Key == Windows.System.VirtualKey.Down ? 1 : -1);
                e.Handled = true;

                break;
            }
        }
    }

    private void Move(Language from, int by)
    {
        var at = _options.FindIndex(option => option.Language == from);
        // Clamping stops at the ends instead of wrapping, so Up on the first row does nothing.
        var to = Math.Clamp(at + by, 0, _options.Count - 1);

        if (to == at)
        {
            return;
        }

        // Focus moves before Choose so the newly chosen row already holds keyboard focus when
        // Chosen is raised.
        _options[to].Row.Focus(FocusState.Keyboard);

        Choose(_options[to].Language);
    }

    private void Choose(Language language)
    {
        // Returning early keeps Chosen to one event per real change, even on repeated presses of
        // the same row.
        if (Selected == language)
        {
            return;
        }

        Selected = language;

        Paint();

        Chosen?.Invoke(this, language);
    }

    private void Paint()
    {
        var palette = Palette.For(Mode);
        var accent = new SolidColorBrush(Palette.Accent);
        var muted = new SolidColorBrush(palette.WindowSubTextFg);
        var text = new SolidColorBrush(palette.WindowFg);

        foreach (var option in _options)
        {
            var active = option.Language == Selected;

            option.Ring.Stroke = active ? accent : muted;
            // An unselected dot is filled transparent rather than hidden, so its layout never
            // shifts.
            option.Dot.Fill = active ? accent : new SolidColorBrush(Colors.Transparent);

            option.Label.Foreground = text;

            // Only the active row carries help text; the others are cleared so a screen reader
            // reports one selection.
            AutomationProperties.SetHelpText(option.Row, active ? Strings.Of(Text.ChooserSelected) : string.Empty);
        }
    }

    private sealed record Option(Language Language, StackPanel Row, Ellipse Ring, Ellipse Dot, TextBlock Label);
}
