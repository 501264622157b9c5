using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;

namespace Galvabex.App.Shell;

/// <summary>
/// The day/night switch that answers itself.
/// </summary>
/// <remarks>
/// A rounded track with a knob that travels between its two ends when the state turns. The knob is the only thing that moves, so a reader watches the mode change.
/// </remarks>
internal sealed class NightSwitch : Grid
{
    private const double TrackHeight = 20;
    private const double TrackWidth = 40;
    private const double Inset = 2;
    private const double KnobSize = 16;

    /// <summary>
    /// How far the knob rides between the two ends, each way.
    /// </summary>
    private const double Travel = TrackWidth - Inset - KnobSize - Inset;

    private readonly Ellipse _knob;
    private readonly TranslateTransform _slide = new();

    /// <summary>The last ride, which holds the knob where it ended until it is stopped.</summary>
    private Storyboard? _travel;

    private readonly SolidColorBrush _trackFill = new();
    private readonly SolidColorBrush _trackEdge = new();
    private readonly SolidColorBrush _knobFill = new();

    public NightSwitch()
    {
        Width = TrackWidth;
        Height = TrackHeight;
        // The switch only shows a state; whatever hosts it takes the clicks, so the track and knob
        // must not swallow them.
        IsHitTestVisible = false;

        var track = new Rectangle
        {
            Width = TrackWidth,
            Height = TrackHeight,
            RadiusX = TrackHeight / 2,
            RadiusY = TrackHeight / 2,
            Fill = _trackFill,
            Stroke = _trackEdge,
            StrokeThickness = 1,
        };

        _knob = new Ellipse
        {
            Width = KnobSize,
            Height = KnobSize,
            Fill = _knobFill,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(Inset, 0, 0, 0),
            RenderTransform = _slide,
        };

        Children.Add(track);
        Children.Add(_knob);
    }

    /// <summary>
    /// Whether the state reads as on.
    /// </summary>
    public bool IsOn { get; private set; }

    /// <summary>
    /// Rides the knob to one end, or to the other, and animates it when the state turns.
    /// </summary>
    /// <param name="on">The state the knob answers for.</param>
    /// <param name="animate">Whether to travel, or to sit, which is what a fresh shell and a theme application from the settings screen each need.</param>
    public void Set(bool on, bool animate)
    {
        // Read before IsOn is overwritten, since the comparison decides whether there is a turn to
        // animate at all.
        var changed = IsOn != on;
        IsOn = on;

        var to = on ? Travel : 0;
        // A finished ride still holds X at its end; it lets go first, so the place set below shows.
        _travel?.Stop();
        // Setting the same state again, or asking not to animate, puts the knob at its end at
        // once, so a repeated call never replays the ride.
        if (!animate || !changed)
        {
            _slide.X = to;
            return;
        }

        var travel = new Storyboard();
        var ride = new DoubleAnimation
        {
            From = _slide.X,
            To = to,
            Duration = new Duration(TimeSpan.FromMilliseconds(120)),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        Storyboard.SetTarget(ride, _slide);
        Storyboard.SetTargetProperty(ride, "X");
        travel.Children.Add(ride);

        // Pins the final place on X once the ride ends, so the knob stays at its end after the
        // animation lets go.
        travel.Completed += (_, _) => _slide.X = to;
        _travel = travel;
        travel.Begin();
    }

    /// <summary>
    /// Takes the palette the mode hands back, so the track, the knob, and the words under them are one colour.
    /// </summary>
    public void Paint(Palette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);

        // The lit half is the accent in both modes, so it reads as engaged wherever it sits.
        _trackFill.Color = IsOn ? Palette.Accent : palette.WindowBgRipple;
        _trackEdge.Color = IsOn ? Palette.Accent : palette.InputBorderFg;
        // The knob takes the night foreground in both modes when on, so it stands out against the
        // accent track.
        _knobFill.Color = IsOn ? Palette.Night.WindowFg : palette.WindowSubTextFg;
    }
}
