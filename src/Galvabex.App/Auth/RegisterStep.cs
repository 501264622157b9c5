using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Auth;

/// <summary>
/// A number with no account yet: the new account's first and last name, and under the button what
/// signing up agrees to, Telegram's terms in the note's tooltip.
/// </summary>
internal sealed class RegisterStep : IntroStep
{
    // First name, gap, last name: the same pitch as the phone step's rows.
    private const double LastNameTop = ControlTop + 67;
    private const double TermsTop = 356;

    private readonly TextBox _first;
    private readonly TextBox _last;
    private readonly TextBlock _terms;

    private string? _termsText;

    public RegisterStep(IntroPage host) : base(host)
    {
        _first = Field(ControlWidth, Strings.Of(Text.FirstNamePlaceholder));
        _last = Field(ControlWidth, Strings.Of(Text.LastNamePlaceholder));
        Add(_first, 0, ControlTop);
        Add(_last, 0, LastNameTop);

        // Two lines at most, so the note stays inside the column; the tooltip carries the terms.
        _terms = Line(string.Empty, 13, ControlWidth);
        _terms.MaxHeight = 40;
        _terms.TextTrimming = TextTrimming.CharacterEllipsis;
        Add(_terms, 0, TermsTop);
    }

    public override string Title => Strings.Of(Text.RegisterTitle);
    public override string Description => Strings.Of(Text.RegisterDescription);
    public override string ButtonText => Strings.Of(Text.SignUp);
    public override bool HasBack => true;

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Register, state);

    public override void Update(AuthState state)
    {
        if (state is AuthState.WaitRegistration registration)
        {
            _termsText = registration.TermsOfServiceText;
            ShowTerms();
        }
    }

    public override void TakeFocus() => _first.Focus(FocusState.Programmatic);

    public override void Enable(bool enabled)
    {
        _first.IsEnabled = enabled;
        _last.IsEnabled = enabled;
    }

    public override void Submit()
    {
        // Names are trimmed; only the first is required, as Telegram requires.
        var first = _first.Text.Trim();
        var last = _last.Text.Trim();
        if (first.Length == 0)
        {
            Host.Say(Strings.Of(Text.FirstNameRequired));
            return;
        }

        _ = Host.RunAsync((auth, token) => auth.RegisterAsync(first, last, token));
    }

    public override void Retext()
    {
        _first.PlaceholderText = Strings.Of(Text.FirstNamePlaceholder);
        _last.PlaceholderText = Strings.Of(Text.LastNamePlaceholder);
        ShowTerms();
    }

    protected override void Paint(Palette palette)
    {
        _terms.Foreground = new SolidColorBrush(palette.WindowSubTextFg);
    }

    private void ShowTerms()
    {
        // With no terms sent there is nothing to point at, and the note says so instead.
        var none = string.IsNullOrWhiteSpace(_termsText);
        _terms.Text = none ? AuthMessages.NoTerms : AuthMessages.TermsAcceptance;
        ToolTipService.SetToolTip(_terms, none ? null : _termsText);
    }
}
