/*
 * Shows either an email address box or a code box, depending on the authorization state. Update
 * records which box is wanted and the address pattern used in the code prompt. Title, Description,
 * TakeFocus and Submit all read that flag, so they only reflect a new state after Update has run.
 * Submit trims the visible box's text and passes it to the host, or asks for input when the text
 * is empty.
 */
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Galvabex.App.Auth;

/// <summary>
/// Asks for an email address, then for the code Telegram sends to it.
/// </summary>
internal sealed class EmailStep : IntroStep
{
    private readonly TextBox _address;
    private readonly TextBox _code;
    /// <summary>
    /// Set only by Update, and false until a WaitEmailCode state arrives.
    /// </summary>
    private bool _wantsCode;
    /// <summary>
    /// Stays null until a WaitEmailCode state is seen, and is read only while _wantsCode is true.
    /// </summary>
    private string _pattern;

    public EmailStep(IntroPage host) : base(host)
    {
        _address = Field(ControlWidth, Strings.Of(Text.EmailAddressPlaceholder));
        _code = Field(ControlWidth, Strings.Of(Text.CodePlaceholder));
        _code.Visibility = Visibility.Collapsed;
        Add(_address, 0, ControlTop);
        // Both boxes sit at the same spot, so only visibility decides which one shows.
        Add(_code, 0, ControlTop);
    }

    public override string Title => Strings.Of(_wantsCode ? Text.EnterTheCode : Text.AddLoginEmail);
    public override string Description => _wantsCode ? AuthMessages.EmailCodePrompt(_pattern) : AuthMessages.EmailAddressPrompt;
    public override string ButtonText => Strings.Of(Text.ButtonNext);
    public override bool HasBack => true;

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Email, state);

    public override void Update(AuthState state)
    {
        switch (state)
        {
            case AuthState.WaitEmailAddress:
                _wantsCode = false;
                break;
            case AuthState.WaitEmailCode code:
                _wantsCode = true;
                _pattern = code.EmailAddressPattern;
                break;
            // Any other state leaves the flag, the pattern and both visibilities unchanged.
            default:
                return;
        }

        _address.Visibility = _wantsCode ? Visibility.Collapsed : Visibility.Visible;
        _code.Visibility = _wantsCode ? Visibility.Visible : Visibility.Collapsed;
    }

    public override void TakeFocus() => (_wantsCode ? _code : _address).Focus(FocusState.Programmatic);

    public override void Enable(bool enabled)
    {
        _address.IsEnabled = enabled;
        _code.IsEnabled = enabled;
    }

    public override void Submit()
    {
        if (_wantsCode)
        {
            var code = _code.Text.Trim();
            if (code.Length == 0)
            {
                Host.Say(Strings.Of(Text.TypeTheCodeTelegramEmailed));
                return;
            }

            Host.RunAsync((auth, token) => auth.CheckEmailCodeAsync(code, token));
            return;
        }

        var address = _address.Text.Trim();
        if (address.Length == 0)
        {
            Host.Say(Strings.Of(Text.TypeEmailAddress));
            return;
        }

        // The trimmed text is captured before the call, so edits made afterwards are not sent.
        Host.RunAsync((auth, token) => auth.SetEmailAddressAsync(address, token));
    }

    protected override void Paint(Palette palette)
    {
    }

    public override void Retext()
    {
        _address.PlaceholderText = Strings.Of(Text.EmailAddressPlaceholder);
        _code.PlaceholderText = Strings.Of(Text.CodePlaceholder);
    }
}
