namespace Galvabex.App.Gallery;

using global::Windows.Media.Playback;
using global::Windows.System;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Data;
using Galvabex.Data.Model;
using Galvabex.Telegram;
using Windows.Foundation;
using Windows.Storage.Streams;

/// <summary>
/// The full-window photo and video viewer. The mini-thumbnail shows straight away; the full size
/// comes from the preview file when one is cached and otherwise from Telegram. The picture zooms
/// under the wheel with Shift or the +/- keys and pans under a drag; the arrows step on, with the
/// keyboard alongside.
/// </summary>
public sealed class MediaViewer : Grid
{
  private const long ChannelWait = 30000L;
  private const string CloseGlyph = "\uE8BB";
  /// <summary>
  /// These are the main-row plus and minus keys, which VirtualKey has no names for, kept beside Add
  /// and Subtract on the number pad.
  /// </summary>
  private const VirtualKey PlusKey = (VirtualKey)187;
  private const VirtualKey MinusKey = (VirtualKey)189;
  private const string PreviousGlyph = "\uE76B";
  private const string NextGlyph = "\uE76C";

  private readonly Grid _stage = new();
  private readonly CompositeTransform _lens = new();
  private readonly Image _image;
  private readonly ViewerFooter _footer = new();

  private readonly TextBlock _note = new()
  {
    FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
    FontSize = 13,
    Foreground = new SolidColorBrush(Palette.Night.WindowFg),
  };

  private readonly Border _noteChip = new()
  {
    Background = new SolidColorBrush(Palette.MediaViewChip),
    CornerRadius = new CornerRadius(4),
    Padding = new Thickness(12, 8, 12, 8),
    HorizontalAlignment = HorizontalAlignment.Center,
    VerticalAlignment = VerticalAlignment.Center,
    Visibility = Visibility.Collapsed,
  };

  private readonly ProgressRing _spinner = new()
  {
    Width = 48,
    Height = 48,
    Foreground = new SolidColorBrush(Palette.Night.WindowFg),
    HorizontalAlignment = HorizontalAlignment.Center,
    VerticalAlignment = VerticalAlignment.Center,
    RequestedTheme = ElementTheme.Dark,
    IsHitTestVisible = false,
    IsActive = false,
    Visibility = Visibility.Collapsed,
  };

  private readonly Button _close;
  private readonly Button _previous;
  private readonly Button _next;
  private readonly MediaControls _controls = new();
  private readonly ViewerChrome _chrome;
  private readonly RectangleGeometry _frame = new();

  private Library? _library;
  private Func<IChannelReader?>? _channel;
  private Func<long, CancellationToken, Task<Stream?>>? _stream;
  private CancellationTokenSource? _loading;

  // The playback surface and the media it reads. They live together because they are disposed by
  // the same code.
  private MediaPlayerElement? _player;
  private Windows.Media.Core.MediaSource? _source;
  private Stream? _playing;
  private int? _videoWidth;
  private int? _videoHeight;
  private Func<bool>? _isFullScreen;
  private Action<bool>? _setFullScreen;
  private ThemeMode _mode;

  // The picture's natural size, read when it loads.
  private int? _photoWidth;
  private int? _photoHeight;

  // The rest that is owed from the last wheel movement too small to count.
  private int _wheelRest;

  // The rest that is owed from the wheel's last step through the pictures.
  private int _stepRest;

  /// <summary>Whether a video starts over when it ends, the viewer's option.</summary>
  private bool _loop;

  // A press on the picture, which a release in place turns into a close and a drag into a pan.
  private bool _pressing;
  private Point _pressedAt;
  private Point _panFrom;
  private Zoom _zoom = PhotoZoom.None;

  // The grid's actions and menu, and the runner a chosen action is handed to.
  private Func<string, CancellationToken, Task<IReadOnlyList<ItemAction>>>? _offered;
  private Action<ItemAction, string, int>? _run;
  private Action<GridMenuRequest>? _menu;
  private MediaRow? _showing;

  // Asked for a file copied out of the SQLite mirror when the message is no longer in the channel.
  // Null when there is no mirror behind the viewer, which then simply never asks.
  private Func<string, CancellationToken, Task<string?>>? _localCopy;

  // Where the picture is in the reading order, or -1 while nothing is showing.
  private int _index = -1;

  // Whether a video starts playing as soon as it is shown.
  private bool _autoplay = true;

  /// <summary>Whether the window beneath this one is in its full-screen mode, asked rather than remembered so it cannot disagree with the window.</summary>
  private bool IsFullScreen => _isFullScreen?.Invoke() ?? false;

  public MediaViewer()
  {
    Visibility = Visibility.Collapsed;
    Background = new SolidColorBrush(Palette.Night.MediaViewBg);
    IsTabStop = true;
    TabFocusNavigation = KeyboardNavigationMode.Cycle;

    _image = new Image
    {
      Stretch = Stretch.Uniform,
      RenderTransform = _lens,
      RenderTransformOrigin = new Point(0.5, 0.5),
    };
    // The natural size is known only once the bitmap has decoded, and the zoom is settled again by
    // it.
    _image.ImageOpened += (_, _) => Measure(_image.Source as BitmapImage);

    _stage.Children.Add(_image);
    _stage.SizeChanged += (_, _) =>
    {
      // The clip follows the stage's size, so a zoomed or panned picture never draws outside it.
      // The player and the zoom are fitted again for the new size.
      _frame.Rect = new Rect(0, 0, _stage.ActualWidth, _stage.ActualHeight);
      _stage.Clip = _frame;
      FitPlayer();
      Settle();
    };

    _noteChip.Child = _note;

    _close = NewCloseButton();
    _close.Click += (_, _) => Close();
    _previous = NewStepButton(PreviousGlyph, HorizontalAlignment.Left);
    _next = NewStepButton(NextGlyph, HorizontalAlignment.Right);

    // The toggle reads the window's state at click time, so it agrees with the window even when
    // full screen was changed elsewhere.
    _controls.FullScreenRequested += (_, _) => SetFullScreen(!IsFullScreen);
    _controls.SoundChanged += (_, sound) => SoundChanged?.Invoke(this, sound);
    _footer.Chosen += (_, action) => Run(action);
    _footer.MoreRequested += (_, _) => AskForMenu(MoreCorner());
    _footer.FullScreenRequested += (_, _) => SetFullScreen(!IsFullScreen);
    _footer.UseFullScreenButton(true);

    _chrome = new ViewerChrome(KeyboardOnChrome, _close, _previous, _next, _footer, _controls);
    _controls.PlaybackChanged += (_, _) =>
    {
      _chrome.Playing(_controls.IsRunning);
      PaintBackdrop();
    };

    Retext();
    _previous.Click += (_, _) => Step(-1);
    _next.Click += (_, _) => Step(1);

    Children.Add(_stage);
    Children.Add(_previous);
    Children.Add(_next);
    Children.Add(_noteChip);
    Children.Add(_spinner);
    Children.Add(_footer);
    Children.Add(_controls);
    // Last, so a press on Close is not also taken by the press-to-close the layer beneath it keeps.
    Children.Add(_close);

    // The bar lays itself out by the viewer's width, so a resize has to be told to it.
    SizeChanged += (_, _) => _controls.UseWidth(ActualWidth);

    // Handled on the grid, which sees what the buttons send up as handled as well, and so is also
    // what catches clicks on its own empty parts.
    AddHandler(PointerPressedEvent, new PointerEventHandler(OnPointerPressed), true);
    AddHandler(PointerMovedEvent, new PointerEventHandler(OnPointerMoved), true);
    AddHandler(PointerReleasedEvent, new PointerEventHandler(OnPointerReleased), true);
    AddHandler(PointerCaptureLostEvent, new PointerEventHandler(OnPointerGone), true);
    AddHandler(PointerExitedEvent, new PointerEventHandler(OnPointerLeft), true);
    AddHandler(PointerWheelChangedEvent, new PointerEventHandler(OnPointerWheelChanged), true);
    RightTapped += (_, e) =>
    {
      AskForMenu(e.GetPosition(this));
      e.Handled = true;
    };

    // Preview sees the key whatever has the focus, where KeyDown would not see the arrow keys
    // that move between the buttons themselves.
    PreviewKeyDown += OnPreviewKeyDown;

    // A second pressed handler, also seen when handled, so a press anywhere in the open viewer, on
    // a button or not, brings the keyboard back to the viewer.
    AddHandler(
      PointerPressedEvent,
      new PointerEventHandler((_, _) => TakeKeyboard()),
      true
    );
  }

  private static bool Held(VirtualKey key) =>
    InputKeyboardSource
      .GetKeyStateForCurrentThread(key)
      .HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);

  /// <summary>Close, in the top right corner over the picture.</summary>
  private static Button NewCloseButton()
  {
    var button = NewChromeButton(CloseGlyph, 13);
    button.HorizontalAlignment = HorizontalAlignment.Right;
    button.VerticalAlignment = VerticalAlignment.Top;
    button.Margin = new Thickness(20);
    return button;
  }

  /// <summary>
  /// An arrow over the edge of the picture. The whole bar is the button, so all of it is hit,
  /// while only the circle behind the glyph lights.
  /// </summary>
  private static Button NewStepButton(string glyph, HorizontalAlignment edge)
  {
    const double bar = 72;

    var clear = new SolidColorBrush(Colors.Transparent);
    var lit = new SolidColorBrush(Palette.MediaViewControlBg);
    var circle = new Border
    {
      Width = 32,
      Height = 32,
      CornerRadius = new CornerRadius(16),
      Background = clear,
      Child = new FontIcon
      {
        Glyph = glyph,
        FontSize = 20,
        FontFamily = new FontFamily("Segoe Fluent Icons"),
        Foreground = new SolidColorBrush(Palette.Night.WindowFg),
      },
    };

    var button = new HandButton
    {
      AllowFocusOnInteraction = false,
      Width = 160,
      HorizontalAlignment = edge,
      VerticalAlignment = VerticalAlignment.Stretch,
      Margin = new Thickness(0, bar, 0, 160),
      Padding = new Thickness(0),
      BorderThickness = new Thickness(0),
      Background = new SolidColorBrush(Colors.Transparent),
      HorizontalContentAlignment = HorizontalAlignment.Center,
      VerticalContentAlignment = VerticalAlignment.Center,
      RequestedTheme = ElementTheme.Dark,
      Visibility = Visibility.Collapsed,
      Content = circle,
    };
    Hollow(button);

    // The grey sits behind the arrow only: lighting the whole bar would grey over the part of the
    // picture the bar covers.
    var hovered = false;
    var focused = false;

    void Paint() => circle.Background = hovered || focused ? lit : clear;

    button.PointerEntered += (_, _) =>
    {
      hovered = true;
      Paint();
    };

    button.PointerExited += (_, _) =>
    {
      hovered = false;
      Paint();
    };

    button.GotFocus += (_, _) =>
    {
      focused = true;
      Paint();
    };

    button.LostFocus += (_, _) =>
    {
      focused = false;
      Paint();
    };

    return button;
  }

  /// <summary>Clears the button's own backgrounds and borders, so only the circle behind the arrow lights.</summary>
  private static void Hollow(Control control)
  {
    var clear = new SolidColorBrush(Colors.Transparent);
    control.Resources["ButtonBackground"] = clear;
    control.Resources["ButtonBackgroundPointerOver"] = clear;
    control.Resources["ButtonBackgroundPressed"] = clear;
    control.Resources["ButtonBackgroundDisabled"] = clear;
    control.Resources["ButtonBorderBrush"] = clear;
    control.Resources["ButtonBorderBrushPointerOver"] = clear;
    control.Resources["ButtonBorderBrushPressed"] = clear;
    control.Resources["ButtonBorderBrushDisabled"] = clear;
  }

  /// <summary>A round chrome button, grey under the pointer and while pressed.</summary>
  internal static HandButton NewChromeButton(string glyph, double glyphSize)
  {
    var button = NewChromeButtonCore(glyph, glyphSize);
    var lit = new SolidColorBrush(Palette.MediaViewControlBg);
    button.Resources["ButtonBackgroundPointerOver"] = lit;
    button.Resources["ButtonBackgroundPressed"] = lit;
    return button;
  }

  private static HandButton NewChromeButtonCore(string glyph, double glyphSize) =>
    new()
    {
      AllowFocusOnInteraction = false,
      Width = 32,
      Height = 32,
      Padding = new Thickness(0),
      BorderThickness = new Thickness(0),
      CornerRadius = new CornerRadius(16),
      Background = new SolidColorBrush(Colors.Transparent),
      RequestedTheme = ElementTheme.Dark,
      Content = new FontIcon
      {
        Glyph = glyph,
        FontSize = glyphSize,
        FontFamily = new FontFamily("Segoe Fluent Icons"),
        Foreground = new SolidColorBrush(Palette.Night.WindowFg),
      },
    };

  /// <summary>Paints the backdrop for the theme the rest of the window is shown in.</summary>
  public void UseTheme(ThemeMode mode)
  {
    _mode = mode;
    PaintBackdrop();
  }

  /// <summary>The buttons' words for the language just chosen.</summary>
  public void Retext()
  {
    // The arrows are glyphs with no text of their own, so what a screen reader or a tooltip
    // says for them has to be given here.
    Words(_previous, Text.ViewerPrevious, Text.ViewerPreviousWithKey);
    Words(_next, Text.ViewerNext, Text.ViewerNextWithKey);
    Words(_close, Text.Close, Text.ViewerCloseWithKey);

    _controls.Retext();
    _footer.Retext();

    // The position leads the line, so it has to be redone in the new words.
    Recaption();
  }

  /// <summary>The spoken name and the hover label of one control, set together.</summary>
  internal static void Words(FrameworkElement control, Text spoken, Text tooltip)
  {
    ToolTipService.SetToolTip(control, Strings.Of(tooltip));
    AutomationProperties.SetName(control, Strings.Of(spoken));
  }

  /// <summary>
  /// Hands the viewer the window's full-screen state, so the footer and the bar can show the matching button.
  /// </summary>
  public void UseWindow(Func<bool> isFullScreen, Action<bool> setFullScreen)
  {
    _isFullScreen = isFullScreen;
    _setFullScreen = setFullScreen;
    _controls.ShowFullScreen(IsFullScreen);
    _footer.ShowFullScreen(IsFullScreen);
  }

  private void SetFullScreen(bool on)
  {
    _setFullScreen?.Invoke(on);
    _controls.ShowFullScreen(IsFullScreen);
    _footer.ShowFullScreen(IsFullScreen);

    // The backdrop belongs to the state.
    PaintBackdrop();
    _chrome.Wake();
  }

  /// <summary>The position-and-name line, asked of the row on file rather than remembered beside it so the two cannot fall apart.</summary>
  private void Recaption()
  {
    var row = _showing;
    var library = _library;
    if (row is null || library is null)
    {
      return;
    }

    _footer.Say(
      ViewerCaption.Position(row.MessageKind, _index, library.Count),
      ViewerCaption.Line(row.FileName, row.CreatedAtMillis)
    );
  }

  /// <summary>Hands the viewer the grid's actions and menu, so the footer can offer them for the picture on screen.</summary>
  public void UseActions(
    Func<string, CancellationToken, Task<IReadOnlyList<ItemAction>>> offered,
    Action<ItemAction, string, int> run,
    Action<GridMenuRequest> menu
  )
  {
    _offered = offered;
    _run = run;
    _menu = menu;
  }

  private async Task OfferAsync(string id, int index, CancellationToken cancellationToken)
  {
    var offered = _offered;
    if (offered is null)
    {
      return;
    }

    IReadOnlyList<ItemAction> actions;
    try
    {
      actions = await offered(id, cancellationToken).ConfigureAwait(true);
    }
    catch (OperationCanceledException)
    {
      return;
    }
    catch (Exception)
    {
      // A failing provider leaves the footer with no actions rather than stopping the load.
      actions = [];
    }

    // A reader who has moved on has put these out of date.
    if (!cancellationToken.IsCancellationRequested && _index == index)
    {
      _footer.Offer(actions);
    }
  }

  private void Run(ItemAction action)
  {
    var showing = Showing;
    if (showing is not null)
    {
      _run?.Invoke(action, showing, _index);
    }
  }

  private void AskForMenu(Point at)
  {
    var showing = Showing;
    if (_menu is null || showing is null)
    {
      return;
    }

    // Position is this viewer's index, and the item is the one on screen.
    _menu(new GridMenuRequest(_index, new[] { showing }, false, at));
  }

  private Point MoreCorner() =>
    _footer.MoreButton.TransformToVisual(this).TransformPoint(new Point(0, 0));

  /// <summary>Happens when a video's sound is chosen or changed, for someone to remember it.</summary>
  public event EventHandler<Sound>? SoundChanged;

  /// <summary>
  /// Whether videos start playing on their own and whether they loop. The loop setting also reaches
  /// a video that is already playing.
  /// </summary>
  public void UseVideoSettings(bool autoplay, bool loop)
  {
    _autoplay = autoplay;
    _loop = loop;

    var player = _player?.MediaPlayer;
    if (player is not null)
    {
      player.IsLoopingEnabled = loop;
    }
  }

  /// <summary>The volume and pan a video is heard at.</summary>
  public void UseSound(Sound sound) => _controls.UseSound(sound);

  /// <summary>
  /// Happens when a message is neither in the channel nor in the mirror, carrying its id.
  /// </summary>
  public event EventHandler<string>? Vanished;

  /// <summary>The mirror's file for a message if it has one, for when the channel no longer has the message.</summary>
  public void UseMirror(Func<string, CancellationToken, Task<string?>> localCopy) =>
    _localCopy = localCopy;

  /// <summary>Happens when the viewer closes, carrying the position the picture is left at so the grid behind can be brought to it.</summary>
  public event EventHandler<int>? Closed;

  /// <summary>True while the viewer is on screen.</summary>
  public bool IsOpen => Visibility == Visibility.Visible;

  /// <summary>Puts the keyboard in the viewer while it is open.</summary>
  public void TakeKeyboard()
  {
    if (IsOpen)
    {
      Claim();
    }
  }

  /// <summary>Gives a key to the viewer's own handling, for a layer above that saw it first.</summary>
  public void HandleKey(KeyRoutedEventArgs e) => OnPreviewKeyDown(this, e);

  /// <summary>
  /// Takes the keyboard for the viewer. Focus from a pointer lands on the control under the pointer,
  /// which is not always this grid, so it is asked for again once the press has been processed.
  /// </summary>
  private void Claim()
  {
    // When focus succeeds straight away, no second try is queued.
    if (Focus(FocusState.Programmatic))
    {
      return;
    }

    // At low priority the retry runs after the press has finished moving focus. It is skipped when
    // the viewer has closed or already holds the keyboard in the meantime.
    DispatcherQueue.TryEnqueue(
      DispatcherQueuePriority.Low,
      () =>
      {
        if (IsOpen && !HasKeyboard())
        {
          Focus(FocusState.Programmatic);
        }
      }
    );
  }

  private bool HasKeyboard()
  {
    if (XamlRoot is null)
    {
      return false;
    }

    var focused =
      FocusManager.GetFocusedElement(XamlRoot) as DependencyObject;
    while (focused is not null)
    {
      if (focused == this)
      {
        return true;
      }

      focused = VisualTreeHelper.GetParent(focused);
    }

    return false;
  }

  /// <summary>
  /// Opens the viewer over <paramref name="library"/> at <paramref name="index"/>. Both are the
  /// grid's own: the library the picture is read from and the order the arrows turn.
  /// </summary>
  /// <param name="channel">
  /// Gives the channel reader full-size files come from, or null while none is connected.
  /// </param>
  public void Open(Library library, Func<IChannelReader?> channel, Func<long, CancellationToken, Task<Stream?>> stream, int index)
  {
    ArgumentNullException.ThrowIfNull(library);
    _library = library;
    _channel = channel;
    _stream = stream;
    Visibility = Visibility.Visible;
    Claim();
    Show(index);
  }

  /// <summary>Closes the viewer, abandoning whatever full-size fetch was still running.</summary>
  public void Close()
  {
    if (!IsOpen)
    {
      return;
    }

    // Full screen is left before the viewer hides, so the window does not stay full screen over
    // the grid.
    SetFullScreen(false);
    _chrome.Stop();
    Cancel();
    StopPlayer();
    Visibility = Visibility.Collapsed;
    _image.Source = null;
    _library = null;
    _channel = null;
    _stream = null;
    // This reports the index the viewer stood at. The index is not reset, so the grid can be
    // brought to it.
    Closed?.Invoke(this, _index);
  }

  private void Say(string? text)
  {
    _note.Text = text ?? string.Empty;
    _noteChip.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
  }

  /// <summary>The item on screen, or null while nothing is.</summary>
  public string? Showing =>
    _library is { } library && _index >= 0 && _index < library.Count
      ? library.Spine.IdAt(_index)
      : null;

  /// <summary>
  /// Carries the viewer on to follow the library that has just been rebuilt. What comes next is
  /// the same photograph wherever it is still there; where it is not, the nearest item still on
  /// hand is shown instead.
  /// </summary>
  public void FollowAfter(string? wasShowing)
  {
    if (!IsOpen || _library is not { } library)
    {
      return;
    }

    // An id no longer in the library gives -1, and ViewerFollow then picks the nearest item or -1.
    // A result of -1 closes the viewer.
    var to = wasShowing is null
      ? -1
      : Array.IndexOf(library.Spine.Id, wasShowing);

    var index = ViewerFollow.After(_index, to, library.Count);
    if (index == -1)
    {
      Close();
    }
    else
    {
      Show(index);
    }
  }

  /// <summary>Turns the arrows, the way an arrow key and the buttons do.</summary>
  public void Step(int by)
  {
    if (_library is null)
    {
      return;
    }

    // Step sends -1 when there is nowhere to go. Stepping onto the current index is also skipped,
    // so the item is not reloaded.
    var index = MediaStep.From(_index, by, _library.Count);
    if (index >= 0 && index != _index)
    {
      Show(index);
    }
  }

  private void Show(int index)
  {
    if (_library is null || index < 0 || index >= _library.Count)
    {
      return;
    }

    // Showing an item first abandons the previous load and playback. Every earlier async step
    // checks its token, so nothing it finishes lands on the new item.
    Cancel();
    StopPlayer();
    _index = index;
    _image.Source = null;
    Say(null);
    Spin(false);
    _showing = null;
    _footer.Clear();
    _photoWidth = null;
    _photoHeight = null;
    _zoom = PhotoZoom.None;
    _wheelRest = 0;
    _stepRest = 0;
    Settle();
    _chrome.Wake();
    Claim();
    // Each item gets its own token source, which Cancel disposes when the next item or the close
    // comes.
    _loading = new CancellationTokenSource();
    _ = LoadAsync(index, _loading.Token);
  }

  private async Task LoadAsync(int index, CancellationToken cancellationToken)
  {
    if (_library is null)
    {
      return;
    }

    // A window of one row at the index. An empty result means the item is gone, and nothing
    // further is shown.
    var rows = await _library.WindowAsync(index, 1, cancellationToken).ConfigureAwait(true);
    if (rows.Count == 0 || cancellationToken.IsCancellationRequested)
    {
      return;
    }

    var row = rows[0];

    // For the actions and the menu, brought up once the picture is what is on screen.
    _showing = row;
    Recaption();

    var preview = row.PreviewPath;
    // The cached preview goes up first, then the mini-thumbnail. Either one is replaced by the
    // full size when it comes.
    if (preview is { Length: > 0 } && File.Exists(preview))
    {
      ShowFile(preview, cancellationToken);
    }
    else if (row.MiniThumb is { Length: > 0 } mini)
    {
      await ShowBytesAsync(mini, cancellationToken).ConfigureAwait(true);
    }

    // Actions are offered before the channel wait, so the footer works even while Telegram is
    // still connecting.
    await OfferAsync(row.Id, index, cancellationToken).ConfigureAwait(true);

    // The full size comes from the channel, which is waited for when it has not connected yet.
    var channel = await AwaitChannelAsync(cancellationToken).ConfigureAwait(true);
    if (channel is null)
    {
      Say(Strings.Of(Text.NotConnectedToTelegram));
      return;
    }

    await ShowFullAsync(channel, row, cancellationToken).ConfigureAwait(true);
  }

  /// <summary>The channel, waited for a while when it is not yet connected, before "not connected" is said.</summary>
  private async Task<IChannelReader?> AwaitChannelAsync(CancellationToken cancellationToken)
  {
    var channel = _channel?.Invoke();
    if (channel is not null)
    {
      return channel;
    }

    // A load abandoned for another item says nothing over that item's note.
    cancellationToken.ThrowIfCancellationRequested();
    Say(Strings.Of(Text.ConnectingToTelegram));
    // The wait is up to 30 seconds, polling every 250 ms. A cancel during the delay throws out of
    // the method, which ends the load for a reader who has moved on.
    var deadline = Environment.TickCount64 + ChannelWait;
    while (Environment.TickCount64 < deadline && !cancellationToken.IsCancellationRequested)
    {
      await Task.Delay(250, cancellationToken).ConfigureAwait(true);
      var now = _channel?.Invoke();
      if (now is not null)
      {
        Say(null);
        return now;
      }
    }

    return null;
  }

  private async Task ShowFullAsync(
    IChannelReader channel,
    MediaRow row,
    CancellationToken cancellationToken
  )
  {
    if (IsVideo(row))
    {
      // A stream that played, or a load already cancelled, ends here. Only a stream that could not
      // be had falls back to a whole download.
      if (await PlayAsync(row, cancellationToken).ConfigureAwait(true) || cancellationToken.IsCancellationRequested)
      {
        return;
      }

      await PlayDownloadedAsync(channel, row, cancellationToken).ConfigureAwait(true);
      return;
    }

    try
    {
      var download = await channel.FetchAsync(
        row.MessageId,
        progress: null,
        cancellationToken
      ).ConfigureAwait(true);
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      if (download is null)
      {
        await NoLongerInChannelAsync(row, cancellationToken).ConfigureAwait(true);
        return;
      }

      var bitmap = new BitmapImage();
      // The file is read into the bitmap before the stream is disposed at the end of the scope.
      await using var stream = File.OpenRead(download.Path);
      await bitmap.SetSourceAsync(stream.AsRandomAccessStream());
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      _image.Source = bitmap;
    }
    catch (Exception) when (!cancellationToken.IsCancellationRequested)
    {
      // The mini-thumbnail stays up; the note says why no more came.
      Say(Strings.Of(Text.CouldNotFetchFullSize));
    }
  }

  /// <summary>
  /// The message is no longer in the channel. The mirror's copy shows instead when there is one;
  /// otherwise the item is reported as vanished.
  /// </summary>
  private async Task NoLongerInChannelAsync(MediaRow row, CancellationToken cancellationToken)
  {
    if (_localCopy is { } localCopy)
    {
      string? file;
      try
      {
        file = await localCopy(row.Id, cancellationToken).ConfigureAwait(true);
      }
      catch (Exception) when (!cancellationToken.IsCancellationRequested)
      {
        // The note says why no more came.
        Say(Strings.Of(Text.CouldNotFetchFullSize));
        return;
      }

      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      if (file is { Length: > 0 } && File.Exists(file))
      {
        // A video plays from the copy; a picture shows.
        if (IsVideo(row))
        {
          StartPlayer(row, File.OpenRead(file));
        }
        else
        {
          ShowFile(file, cancellationToken);
        }

        return;
      }
    }

    // Nothing behind the picture at all.
    Vanished?.Invoke(this, row.Id);
  }

  /// <summary>
  /// Plays the video as it streams out of the channel.
  /// </summary>
  /// <returns>True when a player was attached.</returns>
  private async Task<bool> PlayAsync(MediaRow row, CancellationToken cancellationToken)
  {
    if (_stream is null)
    {
      return false;
    }

    Spin(true);
    Stream? stream;
    try
    {
      stream = await _stream(row.MessageId, cancellationToken).ConfigureAwait(true);
    }
    catch (Exception) when (!cancellationToken.IsCancellationRequested)
    {
      Spin(false);
      return false;
    }

    // When the load was cancelled the spinner is left alone, because the next Show has already
    // reset it.
    if (stream is null || cancellationToken.IsCancellationRequested)
    {
      stream?.Dispose();
      if (!cancellationToken.IsCancellationRequested)
      {
        Spin(false);
      }

      return false;
    }

    StartPlayer(row, stream);
    return true;
  }

  /// <summary>
  /// A video that cannot be streamed is downloaded whole from the channel and played from the
  /// local copy.
  /// </summary>
  private async Task PlayDownloadedAsync(
    IChannelReader channel,
    MediaRow row,
    CancellationToken cancellationToken
  )
  {
    Spin(true);
    try
    {
      var download = await channel
        .FetchAsync(row.MessageId, progress: null, cancellationToken)
        .ConfigureAwait(true);
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      if (download is null)
      {
        Spin(false);
        await NoLongerInChannelAsync(row, cancellationToken).ConfigureAwait(true);
        return;
      }

      // From here the player owns the file stream, and StopPlayer disposes it.
      StartPlayer(row, File.OpenRead(download.Path));
    }
    catch (Exception) when (!cancellationToken.IsCancellationRequested)
    {
      Spin(false);
      Say(Strings.Of(Text.CouldNotFetchFullSize));
    }
  }

  private static bool IsVideo(MediaRow row) =>
    row.MessageKind == MessageKind.Video
    || (row.MimeType?.StartsWith("video/", StringComparison.OrdinalIgnoreCase) ?? false);

  /// <summary>
  /// Plays the video from the stream, with the picture hidden behind it, and hands the player to
  /// the transport bar.
  /// </summary>
  private void StartPlayer(MediaRow row, Stream source)
  {
    StopPlayer();

    var player = new MediaPlayerElement
    {
      Stretch = Stretch.Uniform,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center,
    };
    var mediaPlayer = new global::Windows.Media.Playback.MediaPlayer();

    // These arrive off the UI thread, and are carried over to it by their handlers.
    mediaPlayer.MediaFailed += OnMediaFailed;
    mediaPlayer.MediaOpened += OnMediaOpened;
    mediaPlayer.PlaybackSession.NaturalVideoSizeChanged += OnNaturalVideoSizeChanged;
    mediaPlayer.PlaybackSession.BufferingStarted += OnBufferingStarted;
    mediaPlayer.PlaybackSession.BufferingEnded += OnBufferingEnded;
    player.SetMediaPlayer(mediaPlayer);

    _player = player;
    _playing = source;
    _videoWidth = row.Width;
    _videoHeight = row.Height;
    FitPlayer();
    _stage.Children.Add(player);

    // With no MIME type, the stream is opened as MP4.
    _source = global::Windows.Media.Core.MediaSource.CreateFromStream(
      source.AsRandomAccessStream(),
      row.MimeType ?? "video/mp4"
    );

    player.Source = _source;

    // The picture is hidden behind the video it is replaced by.
    _image.Visibility = Visibility.Collapsed;
    PaintBackdrop();

    _zoom = PhotoZoom.None;
    Settle();

    // The bar is told the width before attaching, so it lays out for a player it has not seen
    // before.
    _controls.UseWidth(ActualWidth);
    _controls.Attach(mediaPlayer);
    _controls.ShowFullScreen(IsFullScreen);
    // While a video plays, the full-screen button is on the bar rather than the footer; StopPlayer
    // gives it back to the footer.
    _footer.UseFullScreenButton(false);
    Say(null);

    mediaPlayer.IsLoopingEnabled = _loop;

    if (_autoplay)
    {
      mediaPlayer.Play();
    }
  }

  /// <summary>
  /// Fits the player to the stage by the video's own proportions.
  /// </summary>
  private void FitPlayer()
  {
    if (_player is not { } player)
    {
      return;
    }

    var fit = VideoLayout.Fit(_stage.ActualWidth, _stage.ActualHeight, _videoWidth, _videoHeight);
    player.Width = fit.Width;
    player.Height = fit.Height;
  }

  private void OnNaturalVideoSizeChanged(MediaPlaybackSession session, object args)
  {
    // The size is read here, on the player's thread, before the hop to the UI thread.
    var width = (int)session.NaturalVideoWidth;
    var height = (int)session.NaturalVideoHeight;
    DispatcherQueue.TryEnqueue(() =>
    {
      // Events from a player that has since been replaced are dropped. They compare against the
      // session of the player now on screen, and a size of zero means none is known yet.
      if (_player?.MediaPlayer?.PlaybackSession != session || width <= 0 || height <= 0)
      {
        return;
      }

      _videoWidth = width;
      _videoHeight = height;
      FitPlayer();
    });
  }

  private void OnMediaFailed(global::Windows.Media.Playback.MediaPlayer sender, MediaPlayerFailedEventArgs args)
  {
    var error = args.Error;
    var code = args.ExtendedErrorCode?.HResult ?? 0;
    DispatcherQueue.TryEnqueue(() =>
    {
      // A failure from a player that has already been stopped or replaced leaves the current one
      // alone.
      if (_player?.MediaPlayer != sender)
      {
        return;
      }

      // An aborted playback is one that was stopped on purpose, and needs no note.
      if (error == global::Windows.Media.Playback.MediaPlayerError.Aborted)
      {
        return;
      }

      // The stream keeps its own reading of the fault, which says more than the platform's error code.
      var detail = (_playing as TelegramFileStream)?.Fault;
      StopPlayer();
      Spin(false);
      Say(PlaybackFailure.Describe(error, code, detail));
    });
  }

  private void OnMediaOpened(global::Windows.Media.Playback.MediaPlayer sender, object args) => SpinFor(sender, false);

  private void OnBufferingStarted(MediaPlaybackSession sender, object args) => SpinFor(sender.MediaPlayer, true);

  private void OnBufferingEnded(MediaPlaybackSession sender, object args) => SpinFor(sender.MediaPlayer, false);

  private void SpinFor(global::Windows.Media.Playback.MediaPlayer? sender, bool on) =>
    DispatcherQueue.TryEnqueue(() =>
    {
      // Buffering events from a player that is no longer on screen are ignored, so they cannot
      // turn the spinner on over another item.
      if (_player?.MediaPlayer == sender)
      {
        Spin(on);
      }
    });

  private void Spin(bool on)
  {
    _spinner.IsActive = on;
    _spinner.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
  }

  /// <summary>
  /// Ends the playback that is on screen: the platform player is paused and released first, and
  /// only then is the stream it read disposed.
  /// </summary>
  private void StopPlayer()
  {
    // Let go of the transport first, which holds handlers on this player.
    _controls.Detach();

    // Dissociating the MediaPlayer from its element is what releases it.
    if (_player is { } player)
    {
      if (player.MediaPlayer is { } mediaPlayer)
      {
        mediaPlayer.MediaFailed -= OnMediaFailed;
        mediaPlayer.MediaOpened -= OnMediaOpened;
        mediaPlayer.PlaybackSession.NaturalVideoSizeChanged -= OnNaturalVideoSizeChanged;
        mediaPlayer.PlaybackSession.BufferingStarted -= OnBufferingStarted;
        mediaPlayer.PlaybackSession.BufferingEnded -= OnBufferingEnded;
        // The order matters. The player is paused, its source is dropped, it is taken off the
        // stage and from its element, and only then disposed. The stream it reads is disposed
        // below, after all of this, so the player never reads a closed stream.
        mediaPlayer.Pause();
        player.Source = null;
        _stage.Children.Remove(player);
        player.SetMediaPlayer(null);
        mediaPlayer.Dispose();
      }
      else
      {
        _stage.Children.Remove(player);
      }

      _player = null;
    }

    // The media source and the stream are disposed after the player has let go of them. The
    // picture shown again is the one loaded before playback.
    _source?.Dispose();
    _source = null;
    _playing?.Dispose();
    _playing = null;
    _videoWidth = null;
    _videoHeight = null;
    _image.Visibility = Visibility.Visible;

    // The footer's full-screen button comes back with the picture.
    _footer.UseFullScreenButton(true);
    _footer.ShowFullScreen(IsFullScreen);
    PaintBackdrop();
  }

  /// <summary>
  /// The viewer's backdrop: the film colour behind a video in full screen, and the theme's own otherwise.
  /// </summary>
  private void PaintBackdrop()
  {
    // The film colour is used only while both conditions hold: a player exists and the window is
    // full screen. Every change to either one must call this again, which is why StartPlayer,
    // StopPlayer and SetFullScreen all repaint.
    var film = IsFullScreen && _player is not null;
    Background = new SolidColorBrush(film ? Palette.MediaViewFilmBg : Palette.For(_mode).MediaViewBg);
  }

  private void ShowFile(string path, CancellationToken cancellationToken)
  {
    try
    {
      // The token is checked before the bitmap, so an abandoned load never replaces the newer
      // item's picture.
      if (!cancellationToken.IsCancellationRequested)
        _image.Source = new BitmapImage(new Uri(path));
    }
    // The preview is a cache, and can go between the check above and the load.
    catch (Exception ex) when (ex is UriFormatException or FileNotFoundException) { }
  }

  private async Task ShowBytesAsync(byte[] bytes, CancellationToken cancellationToken)
  {
    // The mini-thumbnail's bytes are copied into a stream the bitmap can read.
    try
    {
      using var stream = new InMemoryRandomAccessStream();
      using var writer = new DataWriter(stream);
      writer.WriteBytes(bytes);
      await writer.StoreAsync();
      // The stream is detached before the writer is disposed, so disposing the writer does not
      // also close the stream the bitmap reads.
      writer.DetachStream();
      stream.Seek(0);

      var bitmap = new BitmapImage();
      await bitmap.SetSourceAsync(stream);
      if (!cancellationToken.IsCancellationRequested)
      {
        _image.Source = bitmap;
      }

    }
    catch (Exception) { }
  }

  private void Cancel()
  {
    _loading?.Cancel();
    _loading?.Dispose();
    _loading = null;
  }

  /// <summary>
  /// The picture's proportions, read once it has decoded.
  /// </summary>
  private void Measure(BitmapImage? bitmap)
  {
    if (bitmap is null || bitmap.PixelWidth <= 0 || bitmap.PixelHeight <= 0)
    {
      return;
    }

    _photoWidth = bitmap.PixelWidth;
    _photoHeight = bitmap.PixelHeight;
    Settle();
  }

  /// <summary>The zoom a press, a drag or the wheel leaves the picture at, brought back inside what it can show.</summary>
  private void Settle()
  {
    // The fit box is the picture's size on the stage at scale 1. Before the picture has been
    // measured, the sizes are null and the fit is whatever VideoLayout gives for no size.
    var box = VideoLayout.Fit(_stage.ActualWidth, _stage.ActualHeight, _photoWidth, _photoHeight);
    _zoom = PhotoZoom.Settled(_zoom, _stage.ActualWidth, _stage.ActualHeight, box.Width, box.Height);

    _lens.ScaleX = _zoom.Scale;
    _lens.ScaleY = _zoom.Scale;
    _lens.TranslateX = _zoom.PanX;
    _lens.TranslateY = _zoom.PanY;

    ShowArrows();
  }

  /// <summary>
  /// With Shift the wheel zooms the picture a notch at a time; without it the wheel steps through
  /// the pictures. <see cref="PointerPointProperties.MouseWheelDelta"/> is accumulated, so small
  /// deltas add up to a whole notch rather than each counting as one.
  /// </summary>
  private void OnPointerWheelChanged(object sender, PointerRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    if (!IsOpen)
    {
      return;
    }

    _chrome.Wake();
    // Wheeling over Close, the bar or the footer does nothing here, so their own controls keep the
    // wheel.
    var part = Chrome(e.OriginalSource);
    if (part == ChromePart.Resting)
    {
      return;
    }

    var properties = e.GetCurrentPoint(_stage).Properties;
    if (properties.IsHorizontalMouseWheel)
    {
      return;
    }

    // With no Shift, the wheel steps through the pictures; WheelThrough refuses when any other
    // modifier or any button is held.
    if (!e.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift))
    {
      WheelThrough(e, properties);
      return;
    }

    // A video is not zoomed, and neither is the picture under the arrows.
    if (_player is not null || part == ChromePart.Stepping)
    {
      return;
    }

    // The delta is added to what was left over, and only whole notches of 120 are taken out. A
    // delta of 40 three times makes one notch; a delta of -200 makes -1 notch and leaves -80 owed.
    // Integer division truncates toward zero, so the rest keeps the sign of the movement.
    _wheelRest += e.GetCurrentPoint(_stage).Properties.MouseWheelDelta;
    var notches = _wheelRest / WheelStep.Notch;
    _wheelRest -= notches * WheelStep.Notch;

    e.Handled = true;
    if (notches != 0)
    {
      // About the pointer, so the part of the picture under it stays there.
      var at = e.GetCurrentPoint(_stage).Position;
      Magnify(PhotoZoom.Scaled(_zoom.Scale, notches), at.X, at.Y);
    }
  }

  /// <summary>
  /// Steps through the pictures with the wheel, the way the grid does, when no key or button is held.
  /// </summary>
  private void WheelThrough(PointerRoutedEventArgs e, PointerPointProperties properties)
  {
    if (
      e.KeyModifiers != VirtualKeyModifiers.None
      || properties.IsLeftButtonPressed
      || properties.IsRightButtonPressed
      || properties.IsMiddleButtonPressed
      || properties.IsXButton1Pressed
      || properties.IsXButton2Pressed
    )
    {
      return;
    }

    // Stepping keeps its own rest apart from the zoom's, and Show clears both, so a part-notch
    // never carries over to the next item.
    var (steps, rest) = WheelStep.Add(_stepRest, properties.MouseWheelDelta);
    _stepRest = rest;
    e.Handled = true;
    if (steps != 0)
    {
      Step(steps);
    }
  }

  /// <summary>
  /// Sets the zoom about a point of the stage, so the part under it stays there. A video is not zoomed.
  /// </summary>
  private void Magnify(double to, double atX, double atY)
  {
    if (_player is not null)
    {
      return;
    }

    _zoom = PhotoZoom.Towards(_zoom, to, atX, atY, _stage.ActualWidth, _stage.ActualHeight);
    Settle();
  }

  private void Magnify(double to) =>
    Magnify(to, _stage.ActualWidth / 2, _stage.ActualHeight / 2);

  /// <summary>
  /// Shows each arrow only when there is an item that way and the picture is not zoomed.
  /// </summary>
  private void ShowArrows()
  {
    var count = _library?.Count ?? 0;
    // The arrows hide while the picture is zoomed, so a drag over the edges pans rather than
    // steps.
    var fitted = _zoom.IsFitted;

    _previous.Visibility =
      fitted && MediaStep.Exists(_index, -1, count) ? Visibility.Visible : Visibility.Collapsed;
    _next.Visibility =
      fitted && MediaStep.Exists(_index, 1, count) ? Visibility.Visible : Visibility.Collapsed;
  }

  /// <summary>
  /// Keys that close, step, zoom and play wherever the keyboard is in the viewer.
  /// </summary>
  private void OnPreviewKeyDown(object sender, KeyRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    if (!IsOpen)
    {
      return;
    }

    _chrome.Wake();

    // KeyAliases may turn other keys into arrows depending on Ctrl and Alt. The switch below sees
    // only the aliased key.
    var key = KeyAliases.Arrow(e.Key, Held(VirtualKey.Control), Held(VirtualKey.Menu));
    switch (key)
    {
      case VirtualKey.Escape:
        e.Handled = true;
        if (ViewerKeys.Escape(IsFullScreen) == EscapeAction.LeaveFullScreen)
        {
          // Escape leaves full screen first, with the picture still there.
          SetFullScreen(false);
        }
        else
        {
          Close();
        }

        break;

      case VirtualKey.F11 or VirtualKey.F:
        SetFullScreen(!IsFullScreen);
        e.Handled = true;
        break;

      case VirtualKey.Left or VirtualKey.Up:
        Step(-1);
        e.Handled = true;
        break;

      case VirtualKey.Right or VirtualKey.Down:
        Step(1);
        e.Handled = true;
        break;

      // Space plays or pauses a video, and steps on past a picture.
      case VirtualKey.Space:
        // A focused button keeps its own press, which is what a reader who has tabbed to one
        // asked for.
        if (IsOwnButton(e.OriginalSource))
        {
          return;
        }

        e.Handled = true;
        if (_controls.IsAttached)
        {
          _controls.PlayOrPause();
        }
        else
        {
          Step(1);
        }

        break;

      case VirtualKey.Add or PlusKey:
        Magnify(PhotoZoom.Scaled(_zoom.Scale, 1));
        e.Handled = true;
        break;

      case VirtualKey.Subtract or MinusKey:
        Magnify(PhotoZoom.Scaled(_zoom.Scale, -1));
        e.Handled = true;
        break;

      case VirtualKey.NumberPad0 or VirtualKey.Number0:
        Magnify(1);
        e.Handled = true;
        break;

      case VirtualKey.Home:
        Show(0);
        e.Handled = true;
        break;

      case VirtualKey.End:
        // With no library, this asks for index 0, and Show refuses it because there is nothing to
        // show.
        Show((_library?.Count ?? 1) - 1);
        e.Handled = true;
        break;
    }
  }

  private bool IsOwnButton(object source)
  {
    DependencyObject? element = source as DependencyObject;
    // The walk stops at the viewer itself, so buttons outside the viewer never count as its own.
    while (element is not null && element != this)
    {
      if (element is ButtonBase)
      {
        return true;
      }

      element = VisualTreeHelper.GetParent(element);
    }

    return false;
  }

  /// <summary>
  /// Whether a source lies within the viewer's chrome.
  /// </summary>
  private bool IsOwnChrome(object source) => Chrome(source) != ChromePart.None;

  private ChromePart Chrome(object source)
  {
    DependencyObject? element = source as DependencyObject;
    // The first chrome part met on the way up from the source decides the answer. The walk ends at
    // the viewer, so anything outside it is None.
    while (element is not null)
    {
      if (element == _previous || element == _next)
      {
        return ChromePart.Stepping;
      }

      if (element == _close || element == _controls || element == _footer)
      {
        return ChromePart.Resting;
      }

      if (element == this)
      {
        break;
      }

      element = VisualTreeHelper.GetParent(element);
    }

    return ChromePart.None;
  }

  /// <summary>
  /// Which part of the viewer's chrome a pointer event came from.
  /// </summary>
  private enum ChromePart
  {
    None,
    Stepping,
    Resting,
  }

  /// <summary>
  /// Whether the keyboard focus sits on the chrome by keyboard navigation, so the chrome stays on screen.
  /// </summary>
  private bool KeyboardOnChrome() =>
    XamlRoot is { } root
    && FocusManager.GetFocusedElement(root) is Control focus
    && focus.FocusState == FocusState.Keyboard
    && IsOwnChrome(focus);

  /// <summary>
  /// Starts a press that a release in place turns into a close and a drag into a pan of an
  /// enlarged picture.
  /// </summary>
  private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    _chrome.Wake();
    var point = e.GetCurrentPoint(this);
    // A press starts only with the left button and only away from the arrows, Close, the bar and
    // the footer. A press on the chrome therefore never closes the viewer or pans the picture.
    _pressing = point.Properties.IsLeftButtonPressed && !IsOwnChrome(e.OriginalSource);
    _pressedAt = point.Position;
    _panFrom = point.Position;

    if (_pressing)
    {
      CapturePointer(e.Pointer);
    }
  }

  private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    // The chrome is kept while the pointer is over it.
    _chrome.PointerOnChrome(Chrome(e.OriginalSource) == ChromePart.Resting);

    // A fitted picture is not panned, so a drag on it does nothing until the release decides
    // whether to close.
    if (!_pressing || _zoom.IsFitted)
    {
      return;
    }

    var position = e.GetCurrentPoint(this).Position;
    _zoom = PhotoZoom.Panned(_zoom, position.X - _panFrom.X, position.Y - _panFrom.Y);
    // Each move pans by the distance from the last move rather than from the press, so the pan
    // follows the pointer step by step.
    _panFrom = position;
    Settle();
  }

  private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    if (!_pressing)
    {
      return;
    }

    _pressing = false;
    // The capture taken on the press is let go here. The capture-lost handler then also clears the
    // press, which is already false.
    ReleasePointerCapture(e.Pointer);

    var position = e.GetCurrentPoint(this).Position;
    // Only a release that has not moved past the press threshold closes. A drag that moved further
    // leaves the viewer open, whether or not it panned.
    if (!LongPress.Escaped(_pressedAt.X, _pressedAt.Y, position.X, position.Y))
    {
      Close();
    }
  }

  /// <summary>
  /// A pointer leaving the viewer ends the press and lets the chrome go.
  /// </summary>
  private void OnPointerLeft(object sender, PointerRoutedEventArgs e)
  {
    ArgumentNullException.ThrowIfNull(e);

    // The chrome is set aside the moment the pointer leaves the viewer.
    var position = e.GetCurrentPoint(this).Position;
    // Exited also fires when the pointer moves onto a child, such as a button. Only a position
    // outside the viewer's bounds ends the press.
    if (position.X < 0 || position.Y < 0 || position.X >= ActualWidth || position.Y >= ActualHeight)
    {
      _pressing = false;
      _chrome.PointerOnChrome(false);
    }
  }

  /// <summary>
  /// Capture can end without a release arriving here, and that ends the press too.
  /// </summary>
  private void OnPointerGone(object sender, PointerRoutedEventArgs e) => _pressing = false;
}
