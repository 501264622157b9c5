using System;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using static Galvabex.App.Localisation.Strings;
using XamlMedia = Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Auth;

/// <summary>The step that asks for what Telegram sent — its title the number it was sent to.</summary>
/// <remarks>
/// The code is typed into boxes, one per character, or on one line where the server says it is a
/// word or a phrase. Under them a countdown runs once a second until the code may be asked for
/// again, and then a link says where it would go.
/// </remarks>
internal sealed class CodeStep : IntroStep
{
    /// <summary>Where the line under the boxes goes.</summary>
    private const double ResendTop = 170;

    private readonly TextBlock _wait;
    private readonly IntroLink _resend;
    private readonly TextBox _word;
    private CodeBoxes _boxes;
    private AuthState.WaitCode? _code;
    private bool _freeText;
    private bool _closed;

    /// <summary>
    /// Once a second, only while there is something to count.
    /// </summary>
    private readonly DispatcherTimer _tick = new()
    {
        Interval = TimeSpan.FromMilliseconds(Countdown.TickMilliseconds),
    };

    private DateTimeOffset _arrived = DateTimeOffset.UtcNow;

    public CodeStep(IntroPage host)
        : base(host)
    {
        // Five boxes until the server has a length for a code to have.
        _boxes = Boxes(CodeBoxLayout.DefaultBoxes);

        // One line instead of boxes when the server says the code is a word or a phrase.
        _word = Field(ControlWidth, AuthMessages.CodePlaceholder(CodeShape.Digits));
        _word.Visibility = Visibility.Collapsed;
        Add(_word, 0, ControlTop);

        _wait = Line(string.Empty, 13, ControlWidth, TextAlignment.Center);
        Add(_wait, 0, ResendTop);

        _resend = new IntroLink(string.Empty, ControlWidth) { Visibility = Visibility.Collapsed };
        _resend.Pressed += (_, _) => Resend();
        Add(_resend, 0, ResendTop);

        _tick.Tick += (_, _) => ShowWait();
    }

    public override string Title
    {
        get
        {
            var phone = PhoneFormat.Display(_code?.PhoneNumber);
            // Falls back to a plain prompt when there is no number to show.
            return string.IsNullOrEmpty(phone) ? Of(Text.EnterTheCode) : phone;
        }
    }

    /// <summary>Where the code was sent — tdesktop's <c>sentCodePhrase</c>.</summary>
    public override string Description =>
        AuthMessages.Delivery(_code?.Delivery ?? CodeDelivery.Other, _code?.Shape ?? CodeShape.Digits, _code?.BeginsWith);

    /// <summary>
    /// "Next" only for a word or a phrase — the boxes send the code themselves once they're full.
    /// </summary>
    public override string? ButtonText => _freeText ? Of(Text.ButtonNext) : null;

    public override bool HasBack => true;

    public override bool Accepts(AuthState state)
    {
        return IntroFlow.Accepts(IntroStepKind.Code, state);
    }

    public override void Update(AuthState state)
    {
        if (state is not AuthState.WaitCode code)
        {
            return;
        }

        _code = code;

        _freeText = CodeBoxLayout.IsFreeText(code.Shape);

        if (_freeText)
        {
            _word.PlaceholderText = AuthMessages.CodePlaceholder(code.Shape);
        }
        else
        {
            // As many boxes as the server gives the code characters, five where it names none.
            var boxes = CodeBoxLayout.BoxesFor(code.CodeLength);

            // The row is replaced only when its length changes, so a repeated state keeps what's
            // already typed.
            if (boxes != _boxes.Count)
            {
                // The old row goes before the new one is added, so only one row is ever on the
                // page.
                Children.Remove(_boxes);
                _boxes = Boxes(boxes);
                // A new row starts with empty brushes, so it needs the current palette straight
                // away.
                _boxes.Paint(Palette.For(Mode));
            }
        }

        _word.Visibility = _freeText ? Visibility.Visible : Visibility.Collapsed;
        _boxes.Visibility = _freeText ? Visibility.Collapsed : Visibility.Visible;

        // Each new state restarts the wait from now, since Telegram counts from when the request
        // arrived.
        Restart();
    }

    public override void TakeFocus()
    {
        if (_freeText)
        {
            _word.Focus(FocusState.Programmatic);
        }
        else
        {
            _boxes.TakeFocus();
        }
    }

    public override void Enable(bool enabled)
    {
        _boxes.Enable(enabled);
        _word.IsEnabled = enabled;
        _resend.IsHitTestVisible = enabled;
    }

    public override void Submit()
    {
        // A word or phrase is trimmed; the boxes' text is sent as typed.
        var text = _freeText ? _word.Text.Trim() : _boxes.Code;

        if (text.Length == 0)
        {
            Host.Say(Of(Text.TypeTheCodeTelegramSent));
            return;
        }

        Check(text);
    }

    public override void Closing()
    {
        // Marked closed so a resend finishing later can't restart the timer on a step that's gone.
        _closed = true;
        _tick.Stop();
    }

    public override void Retext()
    {
        _word.PlaceholderText = AuthMessages.CodePlaceholder(_code?.Shape ?? CodeShape.Digits);
        ShowWait();
    }

    protected override void Paint(Palette palette)
    {
        _boxes.Paint(palette);
        _wait.Foreground = new XamlMedia.SolidColorBrush(palette.WindowSubTextFg);
        _resend.Paint(palette.WindowActiveTextFg);
    }

    private async void Check(string code)
    {
        // Nothing new while a request is out.
        if (Host.Busy)
        {
            // Also stops the boxes from sending a second check while the first is out.
            return;
        }

        var outcome = await Host.RunAsync((auth, token) => auth.CheckCodeAsync(code, token));

        // A refused code is cleared, so the next one can be typed straight away.
        if (outcome is IntroOutcome.Refused)
        {
            _word.Text = string.Empty;
            _boxes.Clear();
            TakeFocus();
        }
    }

    /// <summary>
    /// Asks for the code again, and starts the next wait where that request went through.
    /// </summary>
    private async void Resend()
    {
        var outcome = await Host.RunAsync((auth, token) => auth.ResendCodeAsync(token));

        // Whether to restart is left to IntroFlow, given the outcome and whether the step has
        // closed meanwhile.
        if (IntroFlow.RestartsCountdown(outcome, _closed))
        {
            Restart();
        }
    }

    private void Restart()
    {
        // A closed step never starts its timer again.
        if (_closed)
        {
            return;
        }

        _arrived = DateTimeOffset.UtcNow;
        _tick.Stop();

        ShowWait();

        // The timer runs only when there's a wait; with none, ShowWait has already shown the
        // resend line.
        if (_code is { TimeoutSeconds: > 0 })
        {
            _tick.Start();
        }
    }

    /// <summary>The wait until the code can be asked for again and, once that's spent, where to go.</summary>
    /// <remarks>
    /// Three states: counting down, somewhere the code could still go, and nowhere left to send it.
    /// </remarks>
    private void ShowWait()
    {
        var code = _code;

        if (code is null)
        {
            _wait.Visibility = Visibility.Collapsed;
            _resend.Visibility = Visibility.Collapsed;
            return;
        }

        var seconds = Countdown.RemainingSeconds(_arrived, code.TimeoutSeconds, DateTimeOffset.UtcNow);

        // While any of the wait remains, the resend link stays hidden.
        if (seconds > 0)
        {
            _wait.Text = AuthMessages.WaitBeforeResend(seconds);
            _wait.Visibility = Visibility.Visible;
            _resend.Visibility = Visibility.Collapsed;
            return;
        }

        // The wait is spent, so no more ticks are needed until the next Restart.
        _tick.Stop();

        // Asking again is where the code goes if there's still somewhere it could — by SMS, by a
        // call — and the wait's own line once there isn't.
        var next = AuthMessages.Resend(code.NextDelivery);

        if (next is not null)
        {
            _resend.Text = next;
            _resend.Visibility = Visibility.Visible;
            _wait.Visibility = Visibility.Collapsed;
        }
        else
        {
            _wait.Text = AuthMessages.NoResend;
            _wait.Visibility = Visibility.Visible;
            _resend.Visibility = Visibility.Collapsed;
        }
    }

    private CodeBoxes Boxes(int count)
    {
        var boxes = new CodeBoxes(count);
        boxes.Completed += (_, code) => Check(code);
        Add(boxes, CodeBoxLayout.RowLeft(count, ControlWidth), ControlTop);
        return boxes;
    }
}
