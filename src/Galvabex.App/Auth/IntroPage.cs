/*
 * Runs the sign-in screen: a 300-wide canvas column inside a scroller, with a waiting panel and a
 * Back button layered over it. Show takes each AuthState. The open step either takes the state in
 * place, or Swap replaces it with the step IntroFlow picks for that state and the current route.
 * Refresh then copies the step's title, description, button, link and Back into the shared
 * widgets. Steps send their requests through RunAsync, which needs the TelegramAuth given to Use,
 * holds Busy while a request runs and puts failures on the error line. A flood wait starts a
 * one-second timer that keeps the button off until the countdown ends, and unloading cancels the
 * page's token until it loads again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;

namespace Galvabex.App.Auth;

// =============================================================================
//  IntroPage
//
//  The sign-in screen.  Each login step is shown in turn in a fixed column,
//  with the title, the description, the error line, the button, the link and
//  Back around it.  While there is no step, a waiting screen shows instead.
//  The step that is shown follows the state of the login and the chosen route.
// =============================================================================
public sealed class IntroPage : Grid
{
    /// <summary>
    /// Canvas offsets, in pixels from the top of the 406-high column, of the main button and the
    /// link; Refresh moves the link to the step's own LinkTop whenever a link is shown.
    /// </summary>
    public const double ButtonTop = 302;
    public const double LinkTop = 368;

    private const string BackGlyph = "\uE72B";

    private readonly Canvas _column = new();
    private readonly ScrollViewer _scroller = new();
    private readonly TranslateTransform _slide = new();
    private readonly SolidColorBrush _surface = new();
    private readonly SolidColorBrush _titleInk = new();
    private readonly SolidColorBrush _subInk = new();
    private readonly SolidColorBrush _errorInk = new();
    private readonly SolidColorBrush _buttonFill = new();
    private readonly SolidColorBrush _buttonFillOver = new();
    private readonly SolidColorBrush _buttonFillDown = new();
    private readonly SolidColorBrush _buttonInk = new();
    private readonly TextBlock _title;
    private readonly TextBlock _description;
    private readonly TextBlock _error;
    private readonly HandButton _button;
    private readonly TextBlock _buttonLabel;
    private readonly ProgressRing _buttonRing;
    private readonly IntroLink _link;
    private readonly HandButton _back;
    private readonly StackPanel _waiting;
    private readonly ProgressRing _waitingRing;
    private readonly TextBlock _waitingText;
    private readonly HandButton _retry;
    /// <summary>
    /// Ticks once a second only while a flood wait runs; Refuse starts it, and ClearRefusal and
    /// Stop halt it.
    /// </summary>
    private readonly DispatcherTimer _refusal = new();

    /// <summary>
    /// A null step means the waiting panel shows in place of the column.
    /// </summary>
    private IntroStep? _step;
    /// <summary>
    /// Starts as Initializing, so until the first Show the waiting panel reads as connecting,
    /// because Waiting's switch falls to its default arm.
    /// </summary>
    private AuthState _state = new AuthState.Initializing();
    private IntroRoute _route;
    private ThemeMode _mode;
    private DateTimeOffset _refusedAt;
    /// <summary>
    /// Zero means no flood wait; any other value keeps the main button disabled through SetBusy and
    /// ClearRefusal.
    /// </summary>
    private int _refusedFor;
    /// <summary>
    /// Its token is passed to every RunAsync action; Stop cancels it on Unloaded, and Renew
    /// replaces it on the next Loaded.
    /// </summary>
    private CancellationTokenSource _life = new();

    public IntroPage()
    {
        _column.Width = 300;
        _column.Height = 406;
        _column.HorizontalAlignment = HorizontalAlignment.Center;
        _column.VerticalAlignment = VerticalAlignment.Top;
        // The column's own transform, so Slide can animate its X without touching layout.
        _column.RenderTransform = _slide;

        _title = Head(17, FontWeights.SemiBold, _titleInk);
        _description = Head(13, FontWeights.Normal, _subInk);
        _error = Head(13, FontWeights.Normal, _errorInk);

        _buttonLabel = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = _buttonInk,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

        _buttonRing = new ProgressRing
        {
            Width = 20,
            Height = 20,
            Foreground = _buttonInk,
            IsActive = false,
            Visibility = Visibility.Collapsed,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

        _button = new HandButton
        {
            Width = 300,
            Height = 42,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Background = _buttonFill,
            Content = new Grid { Children = { _buttonLabel, _buttonRing } },
        };
        // Points this button's template brushes at the page's shared brushes, so UseTheme
        // recolours it only by changing brush colours.
        DressButton(_button);
        _button.Click += (_, _) => Submit();

        // Starts empty; Refresh fills in the text from the step, or collapses the link when the
        // step has none.
        _link = new IntroLink(string.Empty, 300);
        _link.Pressed += (_, _) => Follow();

        var back = new FontIcon
        {
            Glyph = BackGlyph,
            FontFamily = new FontFamily("Segoe Fluent Icons"),
            FontSize = 20,
            Foreground = _subInk,
        };
        _back = new HandButton
        {
            Width = 56,
            Height = 56,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            Content = back,
            Visibility = Visibility.Collapsed,
        };
        ToolTipService.SetToolTip(_back, Strings.Of(Text.Back));
        // Back is visible only when the step has HasBack; the null check covers a click that lands
        // while no step is open.
        _back.Click += (_, _) => _step?.GoBack();

        _column.Children.Add(_title);
        _column.Children.Add(_description);
        _column.Children.Add(_error);
        _column.Children.Add(_button);
        _column.Children.Add(_link);
        // The fixed offsets are title 1, description 34, error 235, button 302 and link 368. Swap
        // inserts each step at index 0 and position 0,0, so these shared lines draw over the
        // step's own content.
        Canvas.SetTop(_title, 1);
        Canvas.SetTop(_description, 34);
        Canvas.SetTop(_error, 235);
        Canvas.SetTop(_button, ButtonTop);
        Canvas.SetTop(_link, LinkTop);

        _scroller.Content = _column;
        // Horizontal scrolling stays off for good; PlaceColumn turns vertical scrolling on or off
        // as the height changes.
        _scroller.HorizontalScrollMode = ScrollMode.Disabled;
        _scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        _scroller.ZoomMode = ZoomMode.Disabled;
        _scroller.HorizontalContentAlignment = HorizontalAlignment.Center;
        _scroller.VerticalContentAlignment = VerticalAlignment.Top;

        Background = _surface;
        Children.Add(_scroller);

        // Joining and signing out: a ring and what it is doing, in place of the
        // column.
        _waitingRing = new ProgressRing { Width = 42, Height = 42, IsActive = true, HorizontalAlignment = HorizontalAlignment.Center };
        _waitingText = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            Foreground = _subInk,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 20,
            MaxWidth = 300,
            Margin = new Thickness(0, 20, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        _retry = new HandButton
        {
            Width = 300,
            Height = 42,
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Background = _buttonFill,
            Margin = new Thickness(0, 20, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            Visibility = Visibility.Collapsed,
            Content = new TextBlock
            {
                Text = Strings.Of(Text.TryAgain),
                FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = _buttonInk,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        DressButton(_retry);
        // The page only raises RetryRequested and does not retry by itself; whoever handles the
        // event decides what retrying means.
        _retry.Click += (_, _) => RetryRequested?.Invoke(this, EventArgs.Empty);
        _waiting = new StackPanel { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        _waiting.Children.Add(_waitingRing);
        _waiting.Children.Add(_waitingText);
        _waiting.Children.Add(_retry);
        // Children draw in the order they are added, so Back, added last, sits above both the
        // scroller and the waiting panel.
        Children.Add(_waiting);
        Children.Add(_back);

        _refusal.Interval = TimeSpan.FromSeconds(1);
        _refusal.Tick += (_, _) => TickRefusal();

        // PlaceColumn runs on every size change, which keeps the column's top margin and scrolling
        // in step with the height.
        SizeChanged += (_, _) => PlaceColumn();
        KeyDown += OnKeyDown;
        // Loaded and Unloaded pair up: Stop cancels the lifetime token, and Renew, on the next
        // load, makes a new one and rebuilds the step.
        Loaded += (_, _) => Renew();
        Unloaded += (_, _) => Stop();

        // Hides the error line, applies the default ThemeMode, and shows the waiting panel, since
        // no step exists yet.
        Say(null);
        UseTheme(_mode);
        Refresh();
    }

    /// Fires when the retry button on the failure screen is pressed.
    public event EventHandler? RetryRequested;

    public TelegramAuth? Auth { get; private set; }
    public AuthState State => _state;
    public bool Busy { get; private set; }
    public IntroRoute Route => _route;

    public void Use(TelegramAuth auth)
    {
        ArgumentNullException.ThrowIfNull(auth);
        // Set only here; RunAsync refuses to send anything while it is still null.
        Auth = auth;
    }

    /// <summary>Shows a state: the open step takes it if it can, otherwise the matching step replaces it.</summary>
    public void Show(AuthState state)
    {
        ArgumentNullException.ThrowIfNull(state);
        _state = state;
        // When the open step accepts the state it is updated in place, so Swap is skipped. The
        // error line, any flood countdown and the busy state stay as they were, and no slide or
        // focus change happens.
        if (_step is { } open && open.Accepts(state))
        {
            open.Update(state);
            Refresh();
            return;
        }
        // StepFor returns null for states with no step, and Swap then leaves the waiting panel
        // showing.
        Swap(StepFor(state));
    }

    /// <summary>
    /// The title, the description, the button, the link and Back for the step
    /// in hand, or the waiting screen when there is none.
    /// </summary>
    public void Refresh()
    {
        var step = _step;
        Put(_title, step?.Title);
        Put(_description, step?.Description);

        // No button text, no button.
        Put(_buttonLabel, step?.ButtonText);
        // A step with no ButtonText gets no button at all, not an empty one.
        _button.Visibility = step?.ButtonText is null ? Visibility.Collapsed : Visibility.Visible;

        if (step?.LinkText is { } link)
        {
            _link.Text = link;
            _link.Visibility = Visibility.Visible;
            Canvas.SetTop(_link, step.LinkTop);
        }
        else
        {
            _link.Visibility = Visibility.Collapsed;
        }

        _back.Visibility = step is { HasBack: true } ? Visibility.Visible : Visibility.Collapsed;

        // The column and the waiting panel are never shown together.
        _scroller.Visibility = step is null ? Visibility.Collapsed : Visibility.Visible;
        _waiting.Visibility = step is null ? Visibility.Visible : Visibility.Collapsed;

        if (step is null)
        {
            Waiting();
        }
    }

    /// <summary>Shows an error line, or hides it when there is none.</summary>
    public void Say(string? error)
    {
        _error.Text = error ?? string.Empty;
        // Both null and an empty string hide the line.
        _error.Visibility = string.IsNullOrEmpty(error) ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Switches route.  The QR route asks for a code first, unless one is
    /// already waiting to be confirmed on another device.
    /// </summary>
    public void GoTo(IntroRoute route)
    {
        _route = route;
        // The route is stored first, so the next step choice already uses it. On the QR route with
        // no code waiting, a code is requested and the shown step stays as it is until a later
        // Show or Swap.
        if (route == IntroRoute.Qr && _state is not AuthState.WaitOtherDeviceConfirmation)
        {
            // The outcome is discarded; failures reach the user through the error line that
            // RunAsync writes.
            _ = RunAsync((auth, token) => auth.RequestQrCodeAsync(token));
            return;
        }
        Swap(StepFor(_state));
    }

    /// <summary>The button, and Return anywhere on the page.</summary>
    public void Submit()
    {
        // Ignored while Busy, so pressing Return repeatedly during a request sends nothing more.
        if (!Busy)
        {
            _step?.Submit();
        }
    }

    /// <summary>
    /// Like any request, a cancel is dropped while another request is still running.
    /// </summary>
    public void CancelLogin() => _ = RunAsync((auth, token) => auth.CancelLoginAsync(token));

    // -------------------------------------------------------------------------
    //  Talking to TDLib
    // -------------------------------------------------------------------------

    /// <summary>
    /// One operation against the login, with busy while it runs: the button's
    /// label swaps to a ring, and the button, the link and Back stop taking
    /// input.  A flood wait keeps the button off until the wait runs out.
    ///
    /// The caller supplies the action: the step widgets build the request,
    /// this page runs it and reports back.
    /// </summary>
    public async Task<IntroOutcome> RunAsync(Func<TelegramAuth, CancellationToken, Task> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        // Only one request runs at a time; a second one returns Dropped and leaves the error line
        // untouched.
        if (Busy)
        {
            return IntroOutcome.Dropped;
        }
        if (Auth is not { } auth)
        {
            // The window is shown only once the client is up, so this should not
            // happen; if it ever does, say something rather than going quietly.
            Say(Strings.Of(Text.TelegramNotStartedYet));
            return IntroOutcome.Dropped;
        }
        // Clears the previous error before each attempt, so a cancelled or successful request
        // leaves the line empty.
        Say(null);
        SetBusy(true);
        try
        {
            // The page's lifetime token is passed in; unloading the page cancels it, and the
            // request ends in the OperationCanceledException arm as Dropped.
            await action(auth, _life.Token);
            return IntroOutcome.Sent;
        }
        catch (TdlibException e)
        {
            // SecondsOf gives a number only for a flood wait. The explained message shows at once,
            // then TickRefusal replaces it each second with the countdown.
            var seconds = FloodWait.SecondsOf(e);
            Say(AuthMessages.Explain(e));
            if (seconds is { } s)
            {
                Refuse(s);
            }
            return IntroOutcome.Refused;
        }
        catch (OperationCanceledException)
        {
            return IntroOutcome.Dropped;
        }
        catch (InvalidOperationException e)
        {
            // The client closed under the request.
            Say(e.Message);
            return IntroOutcome.Dropped;
        }
        finally
        {
            // Runs after Refuse, so the button stays disabled: SetBusy enables it only when
            // _refusedFor is zero. For example, after a 30-second flood wait the ring goes away
            // but the button comes back only when the countdown reaches zero.
            SetBusy(false);
        }
    }

    /// <summary>
    /// The client this page signs in with, or null if there is none or it
    /// cannot be reached yet.
    /// </summary>
    public TelegramClient? TryClient()
    {
        try
        {
            // Reading Client can throw InvalidOperationException; that case is treated like having
            // no Auth and returns null.
            return Auth?.Client;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    // -------------------------------------------------------------------------
    //  Strings and themes
    // -------------------------------------------------------------------------

    public void Retext()
    {
        ToolTipService.SetToolTip(_back, Strings.Of(Text.Back));
        // The retry content was built as a TextBlock in the constructor; the type test re-finds it
        // so it can take the new language.
        if (_retry.Content is TextBlock text)
        {
            text.Text = Strings.Of(Text.TryAgain);
        }
        // The step retexts itself first, so the Refresh after it copies the new strings into the
        // shared title, description, button and link.
        _step?.Retext();
        Refresh();
    }

    public void UseTheme(ThemeMode mode)
    {
        _mode = mode;
        var p = Palette.For(mode);
        _surface.Color = p.WindowBg;
        _titleInk.Color = p.WindowFg;
        _subInk.Color = p.WindowSubTextFg;
        _errorInk.Color = p.AttentionFg;
        // The button fill is the accent colour in every mode, and its ink is always the night
        // palette's foreground, so the button looks the same in day and night.
        _buttonFill.Color = Palette.Accent;
        _buttonFillOver.Color = p.WindowActiveTextFg;
        _buttonFillDown.Color = p.DialogsBgActive;
        _buttonInk.Color = Palette.Night.WindowFg;
        _link.Paint(p.WindowActiveTextFg);
        // The ring gets a new brush each time, not one of the shared brushes the other widgets
        // use.
        _waitingRing.Foreground = new SolidColorBrush(Palette.Accent);

        _step?.UseTheme(mode);

        RequestedTheme = mode == ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark;   // scroller glyphs and thumb
    }

    // =============================================================================
    //  One page at a time
    // =============================================================================

    private IntroStep? StepFor(AuthState state) => IntroFlow.StepFor(state, _route) switch
    {
        IntroStepKind.Start => new StartStep(this),
        IntroStepKind.Qr => new QrStep(this),
        IntroStepKind.Phone => new PhoneStep(this),
        IntroStepKind.Code => new CodeStep(this),
        IntroStepKind.Password => new PasswordStep(this),
        IntroStepKind.Register => new RegisterStep(this),
        IntroStepKind.Email => new EmailStep(this),
        _ => null,
    };

    /// <summary>
    /// The old step gets Closing and is removed from the column before the new one is installed.
    /// The error line and any flood wait end, busy is reset, and the shared widgets are refreshed
    /// before the slide starts.
    /// </summary>
    private void Swap(IntroStep? next)
    {
        var previous = _step;
        if (previous is not null)
        {
            previous.Closing();
            _column.Children.Remove(previous);
        }

        _step = next;
        Say(null);
        // A flood countdown belongs to the step that caused it, so moving to another step stops
        // the timer and gives the button back unless a request is running.
        ClearRefusal();

        if (next is not null)
        {
            // The new step takes the current state and theme before it enters the tree, so its
            // first layout is already correct.
            next.Update(_state);
            next.UseTheme(_mode);
            // Index 0 puts the step below the shared title, description, error, button and link in
            // drawing order.
            _column.Children.Insert(0, next);
            Canvas.SetLeft(next, 0);
            Canvas.SetTop(next, 0);
        }

        // A new step always starts not busy, and SetBusy passes that on to it through Enable.
        SetBusy(false);
        Refresh();
        Slide();

        // Focus the new page once it has rendered.
        DispatcherQueue.TryEnqueue(() => _step?.TakeFocus());
    }

    // =============================================================================
    //  Busy
    // =============================================================================

    // The joining / signing out / failed screen.
    private void Waiting()
    {
        // Failed swaps the ring for the retry button and shows the failure's own message.
        // LoggingOut and Ready get fixed texts, and every other state reads as connecting.
        var failed = _state as AuthState.Failed;
        _waitingText.Text = _state switch
        {
            AuthState.LoggingOut => Strings.Of(Text.SigningOut),
            AuthState.Ready => Strings.Of(Text.SignedInFullStop),
            AuthState.Failed f => f.Message,
            _ => Strings.Of(Text.ConnectingEllipsis),
        };
        _waitingRing.IsActive = failed is null;
        _waitingRing.Visibility = failed is null ? Visibility.Visible : Visibility.Collapsed;
        _retry.Visibility = failed is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Follow()
    {
        // Like Submit, the link does nothing while a request runs.
        if (!Busy)
        {
            _step?.FollowLink();
        }
    }

    private void SetBusy(bool busy)
    {
        Busy = busy;
        _buttonLabel.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        _buttonRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        _buttonRing.IsActive = busy;
        // The main button needs both no running request and no flood wait; the link, Back and the
        // step only need no running request.
        _button.IsEnabled = !busy && _refusedFor == 0;
        _link.IsHitTestVisible = !busy;
        _back.IsEnabled = !busy;
        _step?.Enable(!busy);
    }

    // =============================================================================
    //  The flood wait: the button stays off and the error line counts down from
    //  when the refusal came in; when the wait runs out, the button comes back
    //  and the line clears.
    // =============================================================================
    private void Refuse(int seconds)
    {
        // The start time is recorded so each tick measures from the clock, not from a count of
        // ticks.
        _refusedAt = DateTimeOffset.UtcNow;
        // A wait of zero or less is raised to one second, because a zero here would read as no
        // refusal and re-enable the button at once.
        _refusedFor = Math.Max(1, seconds);
        _button.IsEnabled = false;
        _refusal.Start();
    }

    private void TickRefusal()
    {
        // The remaining seconds are taken from the recorded start, the length and the current
        // time. At zero the timer stops, the button returns and the line clears; otherwise the
        // line shows the seconds left.
        var left = Countdown.RemainingSeconds(_refusedAt, _refusedFor, DateTimeOffset.UtcNow);
        if (left == 0)
        {
            ClearRefusal();
            Say(null);
            return;
        }
        Say(AuthMessages.Flood(left));
    }

    private void ClearRefusal()
    {
        _refusal.Stop();
        _refusedFor = 0;
        // The button comes back only if no request is running; otherwise the finally in RunAsync
        // re-enables it.
        _button.IsEnabled = !Busy;
    }

    // =============================================================================
    //  Life with the page
    // =============================================================================

    private void Stop()
    {
        // The step stays in the column after Closing, and _refusedFor is not reset here; both are
        // dealt with when Renew swaps in a fresh step.
        _refusal.Stop();
        _step?.Closing();
        // Cancels whatever is still running for this page.
        if (!_life.IsCancellationRequested)
        {
            _life.Cancel();
        }
    }

    private void Renew()
    {
        // Unloaded and loaded again: re-arm, and rebuild the step.
        if (!_life.IsCancellationRequested)
        {
            return;
        }
        var old = _life;
        // The new source is stored before the old one is disposed, so _life never holds a disposed
        // source.
        _life = new CancellationTokenSource();
        old.Dispose();
        // Stop already closed the old step, so a new step is built for the current state and route
        // in its place.
        Swap(StepFor(_state));
    }

    private void PlaceColumn()
    {
        // IntroColumn works out the column's top margin from the page's current height.
        _column.Margin = new Thickness(0, IntroColumn.TopFor(ActualHeight), 0, 0);

        // Below the smallest window the whole column no longer fits, so the
        // scroller scrolls, vertically only.
        var scrolls = IntroColumn.Scrolls(ActualHeight);
        _scroller.VerticalScrollMode = scrolls ? ScrollMode.Enabled : ScrollMode.Disabled;
        _scroller.VerticalScrollBarVisibility = scrolls
            ? ScrollBarVisibility.Auto
            : ScrollBarVisibility.Disabled;
    }

    private void Slide()
    {
        // Steps swapped in before the page is loaded appear without animation.
        if (!IsLoaded)
        {
            return;
        }
        var duration = new Duration(TimeSpan.FromMilliseconds(200));
        // For 200 ms the column moves from 24 pixels right back to its place, easing out, while it
        // fades in from transparent.
        var move = new DoubleAnimation { From = 24, To = 0, Duration = duration, EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
        Storyboard.SetTarget(move, _slide);
        Storyboard.SetTargetProperty(move, "X");
        var fade = new DoubleAnimation { From = 0, To = 1, Duration = duration };
        Storyboard.SetTarget(fade, _column);
        Storyboard.SetTargetProperty(fade, "Opacity");

        var board = new Storyboard();
        board.Children.Add(move);
        board.Children.Add(fade);
        board.Begin();
    }

    private void OnKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        switch (e.Key)
        {
            // Return is always marked handled, even while busy, when Submit does nothing.
            case VirtualKey.Enter:
                Submit();
                e.Handled = true;
                break;
            case VirtualKey.Escape:
                // Escape is handled only when the step has Back and no request is running;
                // otherwise it is left for others to handle.
                if (_step?.HasBack == true && !Busy)
                {
                    _step.GoBack();
                    e.Handled = true;
                }
                break;
        }
    }

    // =============================================================================
    //  Widget helpers
    // =============================================================================

    private static void Put(TextBlock line, string? text)
    {
        // Unlike Say, an empty string keeps the line visible; only null hides it.
        line.Text = text ?? string.Empty;
        line.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
    }

    // =============================================================================
    //  Parts
    // =============================================================================

    private TextBlock Head(double size, Windows.UI.Text.FontWeight weight, Brush ink) => new()
    {
        Width = 300,
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
        FontSize = size,
        FontWeight = weight,
        Foreground = ink,
        TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.Wrap,
        LineHeight = 20,
    };

    /// <summary>Points the button template's brushes at the page's own, so the
    /// fill, hover, press and disabled looks follow the theme.</summary>
    private void DressButton(Control button)
    {
        // These keys override the button template's own brushes for this button only. Disabled
        // reuses the pressed fill, and the text uses one ink in every state.
        var bag = button.Resources;

        bag["ButtonBackground"] = _buttonFill;
        bag["ButtonBackgroundPointerOver"] = _buttonFillOver;
        bag["ButtonBackgroundPressed"] = _buttonFillDown;
        bag["ButtonBackgroundDisabled"] = _buttonFillDown;
        bag["ButtonForeground"] = _buttonInk;
        bag["ButtonForegroundPointerOver"] = _buttonInk;
        bag["ButtonForegroundPressed"] = _buttonInk;
        bag["ButtonForegroundDisabled"] = _buttonInk;
        bag["ButtonBorderBrush"] = _buttonFill;
        bag["ButtonBorderBrushPointerOver"] = _buttonFillOver;
        bag["ButtonBorderBrushPressed"] = _buttonFillDown;
        bag["ButtonBorderBrushDisabled"] = _buttonFillDown;
    }
}
