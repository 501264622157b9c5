using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;

namespace Galvabex.App.Auth;

/// <summary>
/// The welcome: what Galvabex is for, and the button that starts signing in, by QR code first.
/// </summary>
internal sealed class StartStep : IntroStep
{
    public StartStep(IntroPage host) : base(host)
    {
    }

    public override string Description => Strings.Of(Text.IntroWelcome);
    public override string ButtonText => Strings.Of(Text.IntroSignIn);

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Start, state);

    // The QR code is the first way in offered; its page leads on to the phone number.
    public override void Submit() => Host.GoTo(IntroRoute.Qr);

    protected override void Paint(Palette palette)
    {
    }
}
