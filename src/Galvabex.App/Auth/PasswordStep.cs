/*
 * Runs the password page of the sign-in: a masked field for the account password and, after
 * recovery is requested, a plain field in the same spot for the emailed code. _recovering switches
 * between these modes and decides the description, the link, which field gets focus and what
 * Submit sends. Each server call goes through Host.RunAsync and is skipped while Host.Busy is set.
 * A Refused outcome clears or refocuses the field, and only a Sent outcome from the recovery
 * request enters recovery mode. The hint and notes come from the last WaitPassword state given to
 * Update.
 */
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Windows.System;

namespace Galvabex.App.Auth;

// The account's own password, with its hint underneath. Forgot your password
// sends a code to the recovery address and a second field takes that code.
internal sealed class PasswordStep : IntroStep
{
    /// <summary>
    /// Both fields sit at PasswordTop, overlapping, and only one is visible at a time.
    /// </summary>
    private const double PasswordTop = 74;
    private const double NotesTop = 151;

    private readonly PasswordBox _password;
    private readonly TextBox _recovery;
    private readonly StackPanel _notes;
    private readonly TextBlock _hint;
    private readonly TextBlock _note;

    /// <summary>
    /// Stays null until Update sees a WaitPassword. While it is null, the link is hidden and no
    /// notes show.
    /// </summary>
    private AuthState.WaitPassword? _state;
    private bool _recovering;

    public PasswordStep(IntroPage host) : base(host)
    {
        _password = Secret(ControlWidth, Strings.Of(Text.PasswordPlaceholder));
        _recovery = Field(ControlWidth, Strings.Of(Text.RecoveryCodePlaceholder));
        _recovery.Visibility = Visibility.Collapsed;
        Add(_password, 0, PasswordTop);
        Add(_recovery, 0, PasswordTop);

        _hint = Line(string.Empty, 13, width: ControlWidth);
        _note = Line(string.Empty, 13, width: ControlWidth);

        // The panel is capped at IntroColumn.NotesHeight. The note trims with an ellipsis, and its
        // tooltip carries the full text.
        _notes = new StackPanel { Width = ControlWidth, MaxHeight = IntroColumn.NotesHeight, Orientation = Orientation.Vertical, Spacing = 6 };
        _note.TextTrimming = TextTrimming.CharacterEllipsis;
        ToolTipService.SetToolTip(_note, AuthMessages.NoRecovery);
        _notes.Children.Add(_hint);
        _notes.Children.Add(_note);
        Add(_notes, 0, NotesTop);
    }

    public override string? Title => Strings.Of(Text.PasswordTitle);

    public override string? Description =>
        _recovering
            ? AuthMessages.RecoveryPrompt(_state?.RecoveryEmailAddressPattern)
            : AuthMessages.PasswordPrompt;

    public override string? ButtonText => Strings.Of(Text.ButtonNext);

    /// <summary>
    /// In recovery mode the link always shows. Otherwise it appears only when the state reports a
    /// recovery address; with no state, or no address, it is null and hidden.
    /// </summary>
    public override string? LinkText => _recovering
        ? Strings.Of(Text.UnableToAccessEmail)
        : _state?.HasRecoveryEmailAddress is true
            ? Strings.Of(Text.ForgotPassword)
            : null;

    public override bool HasBack => true;

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Password, state);

    public override void Update(AuthState state)
    {
        // States of any other kind are ignored, which leaves the previous state and notes in
        // place.
        if (state is AuthState.WaitPassword password)
        {
            _state = password;
            ShowNotes();
        }
    }

    public override void TakeFocus() =>
        (_recovering ? (Control)_recovery : _password).Focus(FocusState.Programmatic);

    public override void Enable(bool enabled)
    {
        _password.IsEnabled = enabled;
        _recovery.IsEnabled = enabled;
    }

    public override void Submit()
    {
        if (_recovering)
        {
            // The code is trimmed, so whitespace alone counts as empty: the host repeats the
            // instruction and nothing is sent.
            var code = _recovery.Text.Trim();
            if (code.Length == 0)
            {
                Host.Say(Strings.Of(Text.TypeTheCodeTelegramEmailed));
                return;
            }

            Recover(code);
            return;
        }

        // The password is sent untrimmed, exactly as typed.
        var password = _password.Password;
        if (password.Length == 0)
        {
            Host.Say(AuthMessages.PasswordPrompt);
            return;
        }

        Check(password);
    }

    public override void FollowLink()
    {
        if (_recovering)
        {
            // In recovery mode the link makes no server call. It shows the no-email message in the
            // note and updates the tooltip so a trimmed line can still be read whole.
            _note.Text = AuthMessages.NoEmailAccess;
            ToolTipService.SetToolTip(_note, _note.Text);
            _note.Visibility = Visibility.Visible;
            return;
        }

        StartRecovery();
    }

    public override void Retext()
    {
        _password.PlaceholderText = Strings.Of(Text.PasswordPlaceholder);
        _recovery.PlaceholderText = Strings.Of(Text.RecoveryCodePlaceholder);
        ToolTipService.SetToolTip(_note, AuthMessages.NoRecovery);
        // ShowNotes shows no note while recovering, so this also clears a message that FollowLink
        // put up.
        ShowNotes();
    }

    protected override void Paint(Palette palette)
    {
        var grey = new SolidColorBrush(palette.WindowSubTextFg);
        _hint.Foreground = grey;
        _note.Foreground = grey;
    }

    /// <summary>
    /// Fire-and-forget from Submit. The Busy check drops a second submit while a call is still
    /// running.
    /// </summary>
    private async void Check(string password)
    {
        if (Host.Busy)
        {
            return;
        }

        if (await Host.RunAsync((auth, token) => auth.CheckPasswordAsync(password, token))
            == IntroOutcome.Refused)
        {
            // A refused password is cleared and focused for retyping.
            _password.Password = string.Empty;
            _password.Focus(FocusState.Programmatic);
        }
    }

    private async void Recover(string recoveryCode)
    {
        if (Host.Busy)
        {
            return;
        }

        if (await Host.RunAsync((auth, token) => auth.RecoverPasswordAsync(recoveryCode, token))
            == IntroOutcome.Refused)
        {
            // A refused code is kept and focused so it can be corrected.
            _recovery.Focus(FocusState.Programmatic);
        }
    }

    private async void StartRecovery()
    {
        // When Busy is set, the call short-circuits and no request goes out. Any outcome but Sent
        // leaves the page in password mode.
        if (Host.Busy || await Host.RunAsync((auth, token) =>
                auth.RequestPasswordRecoveryAsync(token)) != IntroOutcome.Sent)
        {
            return;
        }

        // The flag is set before ShowNotes and Host.Refresh, so both already see recovery mode;
        // ShowNotes then hides the hint and the note.
        _recovering = true;
        _password.Visibility = Visibility.Collapsed;
        _recovery.Visibility = Visibility.Visible;
        ShowNotes();
        Host.Refresh();
        _recovery.Focus(FocusState.Programmatic);
    }

    private void ShowNotes()
    {
        // The hint shows only outside recovery, and only when the state carries one.
        var hint = _recovering ? null : _state?.PasswordHint;
        _hint.Text = hint is null ? string.Empty : AuthMessages.Hint(hint);
        _hint.Visibility = hint is null ? Visibility.Collapsed : Visibility.Visible;

        // A null state matches this pattern as false, so the note needs a state that explicitly
        // reports no recovery address.
        var noRecovery = !_recovering && _state is { HasRecoveryEmailAddress: false };
        _note.Text = noRecovery ? AuthMessages.NoRecovery : string.Empty;
        _note.Visibility = noRecovery ? Visibility.Visible : Visibility.Collapsed;
    }
}
