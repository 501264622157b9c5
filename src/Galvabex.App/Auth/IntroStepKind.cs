namespace Galvabex.App.Auth;

/// <summary>The pages of the sign-in walk, and None where a state has no page (the waiting screen).</summary>
public enum IntroStepKind
{
    None,
    Start,
    Qr,
    Phone,
    Code,
    Password,
    Register,
    Email,
}
