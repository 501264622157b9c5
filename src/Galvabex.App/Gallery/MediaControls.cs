using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.Foundation;
using Windows.Media.Playback;

namespace Galvabex.App.Gallery;

/// <summary>
/// The transport bar drawn along the foot of a playing picture: a scrubber,
/// the two clocks beside it, the mute button with its volume slider, and the
/// full-screen toggle. One bar, taught from the one player it is attached to.
/// </summary>
internal sealed class MediaControls : Grid
{
    private const string PlayGlyph = "\uE768";
    private const string PauseGlyph = "\uE769";
    private const string MutedGlyph = "\uE74F";
    private const string SilentGlyph = "\uE992";
    private const string LowGlyph = "\uE993";
    private const string MediumGlyph = "\uE994";
    private const string HighGlyph = "\uE995";
    internal const string FullScreenGlyph = "\uE740";
    internal const string WindowedGlyph = "\uE73F";
    private const double FullVolume = 1.0;
    private const double VolumeSteps = SoundSettings.Steps;

    private readonly Border _panel;
    private readonly Slider _seek;
    private readonly Slider _volume;
    private readonly TextBlock _elapsed;
    private readonly TextBlock _remaining;
    private readonly Button _play;
    private readonly Button _speaker;
    private readonly Button _full;
    private readonly FontIcon _playIcon;
    private readonly FontIcon _speakerIcon;
    private readonly FontIcon _fullIcon;
    private MediaPlayer? _media;
    private MediaPlaybackSession? _session;
    private TimeSpan _duration;
    private bool _scrubbing, _holding, _fullScreen, _writing, _muted;
    private double _level = FullVolume;

    public MediaControls()
    {
        // The bar stays hidden until Attach and hides again on Detach.
        Visibility = Visibility.Collapsed;
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Bottom;
        Margin = new Thickness(0, 0, 0, 60);   // the foot of the frame, above the filmstrip

        _elapsed = NewClock(HorizontalAlignment.Left);
        _remaining = NewClock(HorizontalAlignment.Right);

        _seek = new Slider
        {
            Minimum = 0, Maximum = 1000, Value = 0,
            Height = 32, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 10, 0),
            // The Thumb's own tooltip would repeat the position above the
            // handle; the two clocks beside the bar already say as much.
            IsThumbToolTipEnabled = false,
        };
        _volume = new Slider
        {
            Minimum = 0, Maximum = VolumeSteps,
            Width = 72, Height = 32, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
            IsThumbToolTipEnabled = false,
        };
        Tint(_seek);
        Tint(_volume);

        (_play, _playIcon) = NewBarButton(PlayGlyph);
        (_speaker, _speakerIcon) = NewBarButton(HighGlyph);
        (_full, _fullIcon) = NewBarButton(FullScreenGlyph);

        _panel = new Border
        {
            Background = new SolidColorBrush(Palette.MediaViewChip),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(12, 8, 12, 8),
            RequestedTheme = ElementTheme.Dark,   // white on black, whatever the app theme
            Child = NewRows(),
        };
        Children.Add(_panel);

        _play.Click += (_, _) => PlayOrPause();
        _speaker.Click += (_, _) => ToggleMute();
        // The bar only asks for full screen. The owner decides and calls ShowFullScreen to update
        // the glyph.
        _full.Click += (_, _) => FullScreenRequested?.Invoke(this, EventArgs.Empty);
        _volume.ValueChanged += OnVolumeChanged;
        _seek.ValueChanged += OnSeekChanged;

        // Released or captured away, either way the scrub is over; hand back
        // to the player's own clock so the thumb stops standing still.
        _seek.AddHandler(PointerPressedEvent, new PointerEventHandler(OnSeekPressed), true);
        _seek.AddHandler(PointerReleasedEvent, new PointerEventHandler(OnSeekReleased), true);
        // A lost capture, for example when the window loses focus mid-drag, also ends the scrub.
        // Without it, _scrubbing would stay set and the thumb would stop following the player.
        _seek.AddHandler(PointerCaptureLostEvent, new PointerEventHandler(OnSeekReleased), true);

        // Only a held drag sets the level; letting go settles it and reports it.
        _volume.AddHandler(PointerPressedEvent, new PointerEventHandler(OnVolumePressed), true);
        _volume.AddHandler(PointerReleasedEvent, new PointerEventHandler(OnVolumeReleased), true);
        // The same applies to volume: a lost capture settles and reports the level just as a
        // release does.
        _volume.AddHandler(PointerCaptureLostEvent, new PointerEventHandler(OnVolumeReleased), true);

        UseWidth(300);
        ShowVolume();
        ShowTimes(TimeSpan.Zero, TimeSpan.Zero);
        // Labels and glyphs are set once here. Retext is called again when the language changes.
        Retext();
    }

    public event EventHandler? FullScreenRequested;

    /// <summary>Fires when the level or mute is changed by hand.</summary>
    public event EventHandler<Sound>? SoundChanged;

    /// <summary>The level this bar is showing: muted, else what the slider says.</summary>
    public Sound Sound => new(_level, _muted);

    /// <summary>
    /// The level the player is to open at, and this bar to keep. Applied to the
    /// attached player at once, and to any player attached later.
    /// </summary>
    public void UseSound(Sound sound)
    {
        // Levels from outside the bar are clamped to 0..1, so a stored 1.2 opens at 1.0.
        _level = Math.Clamp(sound.Level, 0, 1);
        _muted = sound.Muted;
        if (_media is { } player)
        {
            player.Volume = _level;
            player.IsMuted = _muted;
        }
        ShowVolume();
    }

    /// <summary>Fires when the player starts or stops being playing.</summary>
    public event EventHandler? PlaybackChanged;

    /// <summary>True while the attached picture is playing — the music, the film.</summary>
    public bool IsPlaying => _session?.PlaybackState == MediaPlaybackState.Playing;

    /// <summary>
    /// True while the attached medium is moving: opening, buffering and playing are
    /// the "running" states to a sleep inhibitor (idle and paused are not).
    /// </summary>
    public bool IsRunning => _session?.PlaybackState
        is MediaPlaybackState.Opening or MediaPlaybackState.Buffering or MediaPlaybackState.Playing;

    /// <summary>True while a player is wired to this bar.</summary>
    public bool IsAttached => _media is not null;

    public void Attach(MediaPlayer media)
    {
        ArgumentNullException.ThrowIfNull(media);
        // Unhooks the previous session first, so two players never feed one bar.
        Detach();
        _media = media;
        _session = media.PlaybackSession;
        // The duration may still be zero while the medium is opening. OnDurationChanged fills it
        // in later, and until then a release does not seek.
        _duration = _session.NaturalDuration;
        // The player opens at the bar's kept level, which carries the level from one video to the
        // next.
        media.Volume = _level;
        media.IsMuted = _muted;
        _session.PositionChanged += OnPositionChanged;
        _session.PlaybackStateChanged += OnStateChanged;
        _session.NaturalDurationChanged += OnDurationChanged;

        // Resetting the thumb for the new player must not be treated as a scrub, so OnSeekChanged
        // is told to skip it.
        _writing = true;
        _seek.Value = 0;
        _writing = false;
        ShowTimes(TimeSpan.Zero, _duration);
        ShowVolume();
        PaintPlay();
        Visibility = Visibility.Visible;
    }

    public void Detach()
    {
        if (_session is { } s)
        {
            s.PositionChanged -= OnPositionChanged;
            s.PlaybackStateChanged -= OnStateChanged;
            s.NaturalDurationChanged -= OnDurationChanged;
        }
        _session = null;
        _media = null;
        _duration = TimeSpan.Zero;
        // Raised after the session is cleared, so listeners reading IsPlaying or IsRunning see
        // false.
        PlaybackChanged?.Invoke(this, EventArgs.Empty);
        _scrubbing = false;
        _holding = false;
        Visibility = Visibility.Collapsed;
    }

    /// <summary>Toggles play and pause.</summary>
    public void PlayOrPause()
    {
        // When no player is attached, this does nothing.
        if (_media is not { } m || _session is not { } s)
            return;
        if (s.PlaybackState == MediaPlaybackState.Playing)
            m.Pause();
        else
            m.Play();
    }

    public void ShowFullScreen(bool on)
    {
        _fullScreen = on;
        PaintFullScreen();
    }

    /// <summary>Sizes the bar's panel to the width the frame allows.</summary>
    public void UseWidth(double available)
        => _panel.Width = ControlBarGeometry.PanelWidth(available);

    public void Retext()
    {
        PaintPlay();
        PaintSpeaker();
        PaintFullScreen();
        MediaViewer.Words(_seek, Text.ViewerPosition, Text.ViewerPosition);
        MediaViewer.Words(_volume, Text.ViewerVolume, Text.ViewerVolume);
    }

    // ---- construction ------------------------------------------------------

    private Grid NewRows()
    {
        var top = new Grid { Height = 32 };
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        top.Children.Add(_elapsed);
        top.Children.Add(_seek);
        top.Children.Add(_remaining);
        Grid.SetColumn(_elapsed, 0);
        Grid.SetColumn(_seek, 1);
        Grid.SetColumn(_remaining, 2);

        // The volume belongs with the speaker button, so the pair shares one row.
        var left = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };
        left.Children.Add(_speaker);
        left.Children.Add(_volume);

        // Play rides the centre of the whole panel; the pair either side of it
        // shares what is left and stands against the panel's corners.
        var bottom = new Grid { Height = 32 };
        bottom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bottom.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bottom.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bottom.Children.Add(left);
        bottom.Children.Add(_play);
        bottom.Children.Add(_full);
        Grid.SetColumn(left, 0);
        Grid.SetColumn(_play, 1);
        Grid.SetColumn(_full, 2);
        _full.HorizontalAlignment = HorizontalAlignment.Right;

        var rows = new Grid();
        rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rows.Children.Add(top);
        rows.Children.Add(bottom);
        Grid.SetRow(top, 0);
        Grid.SetRow(bottom, 1);
        return rows;
    }

    private static void Tint(Control slider)
    {
        var amber = new SolidColorBrush(Palette.Accent);
        slider.Resources["SliderTrackValueFill"] = amber;
        slider.Resources["SliderTrackValueFillPointerOver"] = amber;
        slider.Resources["SliderTrackValueFillPressed"] = amber;
        slider.Resources["SliderThumbBackground"] = amber;
        slider.Resources["SliderThumbBackgroundPointerOver"] = amber;
        slider.Resources["SliderThumbBackgroundPressed"] = amber;
    }

    private static TextBlock NewClock(HorizontalAlignment edge) => new()
    {
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
        FontSize = 12, Foreground = new SolidColorBrush(Palette.Night.WindowFg),
        VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = edge,
        // The clock against the bar's end, whichever end that is — so the
        // running edge and the remaining-time edge read the same in every locale.
        HorizontalTextAlignment = edge == HorizontalAlignment.Left
            ? TextAlignment.Start : TextAlignment.End,
        // Wide enough for 1:23:45, so a film's hour never shoves the bar along.
        MinWidth = 48,
    };

    /// <summary>A chrome button riding the media panel, wrapping a glyph.</summary>
    private static (Button Button, FontIcon Glyph) NewBarButton(string glyph)
    {
        var button = MediaViewer.NewChromeButton(glyph, 16);
        return (button, (FontIcon)button.Content);
    }

    // ---- what the bar shows ------------------------------------------------

    private void ShowTimes(TimeSpan position, TimeSpan duration)
    {
        _elapsed.Text = MediaClock.Elapsed(position);
        _remaining.Text = MediaClock.Remaining(position, duration);
    }

    private void ShowVolume()
    {
        _writing = true;
        // The inverse of the drag mapping: a level of 0.35 shows as 35 on the slider.
        _volume.Value = _level * VolumeSteps;
        _writing = false;
        PaintSpeaker();
    }

    private void PaintPlay()
    {
        var playing = IsPlaying;
        _playIcon.Glyph = playing ? PauseGlyph : PlayGlyph;
        MediaViewer.Words(_play,
            playing ? Text.ViewerPause : Text.ViewerPlay,
            playing ? Text.ViewerPauseWithKey : Text.ViewerPlayWithKey);
    }

    private void PaintSpeaker()
    {
        // Mute outranks the level: a muted bar shows the muted glyph whatever the slider says.
        _speakerIcon.Glyph = _muted ? MutedGlyph : ControlBarGeometry.Speaker(_level, _muted) switch
        {
            SpeakerLevel.Silent => SilentGlyph,
            SpeakerLevel.Low => LowGlyph,
            SpeakerLevel.Medium => MediumGlyph,
            _ => HighGlyph,
        };
        // The label names the action the button will take, not the current state.
        var label = _muted ? Text.ViewerUnmute : Text.ViewerMute;
        MediaViewer.Words(_speaker, label, label);
    }

    private void PaintFullScreen()
    {
        _fullIcon.Glyph = _fullScreen ? WindowedGlyph : FullScreenGlyph;
        MediaViewer.Words(_full,
            _fullScreen ? Text.ViewerLeaveFullScreen : Text.ViewerFullScreen,
            _fullScreen ? Text.ViewerLeaveFullScreenWithKey : Text.ViewerFullScreenWithKey);
    }

    private void ToggleMute()
    {
        _muted = !_muted;
        if (_media is { } m)
            m.IsMuted = _muted;
        PaintSpeaker();
        SoundChanged?.Invoke(this, Sound);
    }

    // ---- the hand on the volume slider -------------------------------------

    private void OnVolumeChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (_writing)
            return;
        // Programmatic ShowVolume writes are suppressed by _writing. Only a real
        // hold may set the level; any other change is undone once the
        // dispatcher has settled.
        if (!_holding)
        {
            // Any change not made by a held drag, such as a key press or a tap on the track, is
            // undone on a later dispatcher pass. The player's level then stays at what was last
            // reported, and only a release calls SoundChanged.
            DispatcherQueue.TryEnqueue(RestoreVolume);
            return;
        }
        // The slider's 0..100 maps to the player's 0..1, so 50 becomes 0.5. It is applied live but
        // not reported until release.
        _level = e.NewValue / VolumeSteps;
        // Dragging above zero unmutes. Dragging to zero keeps any mute as it is, so level 0 and
        // unmuted is a possible state.
        if (_level > 0)
            _muted = false;
        if (_media is { } m)
        {
            m.Volume = _level;
            m.IsMuted = _muted;
        }
        PaintSpeaker();
    }

    private void OnVolumePressed(object sender, PointerRoutedEventArgs e)
    {
        _holding = true;
    }

    private void OnVolumeReleased(object sender, PointerRoutedEventArgs e)
    {
        // Capture loss and release can both arrive for one drag; the guard reports the level only
        // once.
        if (!_holding)
            return;
        _holding = false;
        // The level is re-read from the slider and clamped to 0..1. For example, a slider value of
        // 35 gives a level of 0.35.
        _level = Math.Clamp(_volume.Value / VolumeSteps, 0, 1);
        if (_level > 0)
            _muted = false;
        if (_media is { } m)
        {
            m.Volume = _level;
            m.IsMuted = _muted;
        }
        PaintSpeaker();
        SoundChanged?.Invoke(this, Sound);
    }

    private void RestoreVolume()
    {
        // A hold may have begun between the queueing and this run; in that case the user's drag
        // wins.
        if (!_holding)
            ShowVolume();
    }

    // ---- the hand on the slider --------------------------------------------

    private void OnSeekChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        if (_writing)
            return;
        // Only the clocks follow a drag. The player seeks once, on release, rather than on every
        // step of the thumb.
        ShowTimes(ControlBarGeometry.SeekTime(e.NewValue, _duration, 1000), _duration);
    }

    private void OnSeekPressed(object sender, PointerRoutedEventArgs e) => _scrubbing = true;

    private void OnSeekReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_scrubbing)
            return;
        _scrubbing = false;
        // With no known duration there is no position to map the thumb to, so the release leaves
        // the player where it is.
        if (_session is { } s && _duration > TimeSpan.Zero)
            s.Position = ControlBarGeometry.SeekTime(_seek.Value, _duration, 1000);
    }

    // ---- the player's passing ----------------------------------------------

    /// <remarks>Threads: the session's; the queued work drops out once <see cref="Detach"/> has let the session go.</remarks>
    private void OnPositionChanged(MediaPlaybackSession session, object args)
    {
        // The position is read on the session's thread, at the moment of the event, and only the
        // captured value crosses to the UI thread.
        var position = session.Position;
        DispatcherQueue.TryEnqueue(() =>
        {
            // A position queued before Detach, or before a new Attach, may run after the session
            // has changed; matching by reference drops it. While scrubbing, the thumb belongs to
            // the hand, so player updates must not pull it back.
            if (!ReferenceEquals(_session, session) || _scrubbing)
                return;
            // _writing makes OnSeekChanged ignore this write, so it is not taken for a user move.
            _writing = true;
            // The seek slider always runs 0 to 1000 (set in the constructor), so the same 1000 is
            // passed here and to SeekTime. Changing one without the others puts the thumb and the
            // seek target out of step.
            _seek.Value = ControlBarGeometry.SeekValue(position, _duration, 1000);
            _writing = false;
            ShowTimes(position, _duration);
        });
    }

    /// <remarks>Threads: the session's; the queued work drops out once <see cref="Detach"/> has let the session go.</remarks>
    private void OnStateChanged(MediaPlaybackSession session, object args) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_session, session))
                return;
            PaintPlay();
            PlaybackChanged?.Invoke(this, EventArgs.Empty);
        });

    /// <remarks>Threads: the session's; the queued work drops out once <see cref="Detach"/> has let the session go.</remarks>
    private void OnDurationChanged(MediaPlaybackSession session, object args)
    {
        var duration = session.NaturalDuration;
        var position = session.Position;
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!ReferenceEquals(_session, session))
                return;
            _duration = duration;
            if (!_scrubbing)
                ShowTimes(position, duration);
        });
    }
}

/// <summary>
/// The previous/next within a list of pictures, stopping at either end.
/// Pure so it reads the way it runs.
/// </summary>
public static class MediaStep
{
    /// <summary>
    /// With no items the result is -1. Otherwise the index is first pulled into range, then stepped
    /// and clamped. For example, From(5, 1, 3) clamps 5 to 2, adds 1 to get 3, and clamps back to
    /// 2.
    /// </summary>
    public static int From(int index, int by, int count)
        => count <= 0 ? -1 : Math.Clamp(Math.Clamp(index, 0, count - 1) + by, 0, count - 1);

    /// <summary>
    /// This is false when a step would stay put at an end. For example, Exists(2, 1, 3) is false,
    /// while Exists(0, 1, 3) is true.
    /// </summary>
    public static bool Exists(int index, int by, int count)
        => count > 0 && From(index, by, count) != Math.Clamp(index, 0, count - 1);
}
