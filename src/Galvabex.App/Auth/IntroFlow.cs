using System.Collections.Generic;
using Galvabex.Telegram;

namespace Galvabex.App.Auth;

/// <summary>
/// The login window's page turning, separated from the drawing so the rules can be
/// tested without a window: which step the current authorization state belongs on,
/// which step's Submit may run on a state, and whether a turn of the page restarts
/// the QR countdown.
/// </summary>
public static class IntroFlow
{
    /// <summary>The steps in page order.</summary>
    public static IReadOnlyList<IntroStepKind> Steps { get; } =
    [
        IntroStepKind.Start, IntroStepKind.Qr, IntroStepKind.Phone,
        IntroStepKind.Code, IntroStepKind.Password, IntroStepKind.Register,
        IntroStepKind.Email
    ];

    /// <summary>
    /// The step an authorization state belongs on. Waiting for the phone number or
    /// for another device's confirmation stays on the phone step when the phone
    /// route was chosen; the other states take their step regardless.
    /// </summary>
    public static IntroStepKind StepFor(AuthState state, IntroRoute route) => state switch
    {
        AuthState.WaitPhoneNumber when route == IntroRoute.Phone => IntroStepKind.Phone,
        AuthState.WaitPhoneNumber => IntroStepKind.Start,
        AuthState.WaitOtherDeviceConfirmation when route == IntroRoute.Phone => IntroStepKind.Phone,
        AuthState.WaitOtherDeviceConfirmation => IntroStepKind.Qr,
        AuthState.WaitCode => IntroStepKind.Code,
        AuthState.WaitPassword => IntroStepKind.Password,
        AuthState.WaitRegistration => IntroStepKind.Register,
        AuthState.WaitEmailAddress or AuthState.WaitEmailCode => IntroStepKind.Email,
        _ => IntroStepKind.None,
    };

    /// <summary>
    /// Whether a step's Submit may run on this state, so a click on a stale page
    /// cannot send its input against a state it was not meant for.
    /// </summary>
    public static bool Accepts(IntroStepKind step, AuthState state) => step switch
    {
        IntroStepKind.Start => state is AuthState.WaitPhoneNumber,
        IntroStepKind.Qr => state is AuthState.WaitOtherDeviceConfirmation,
        IntroStepKind.Phone => state is AuthState.WaitPhoneNumber or AuthState.WaitOtherDeviceConfirmation,
        IntroStepKind.Code => state is AuthState.WaitCode,
        IntroStepKind.Password => state is AuthState.WaitPassword,
        IntroStepKind.Register => state is AuthState.WaitRegistration,
        IntroStepKind.Email => state is AuthState.WaitEmailAddress or AuthState.WaitEmailCode,
        _ => false,
    };

    /// <summary>
    /// Whether the outcome means the QR countdown starts running: only an advance
    /// that did not close the window.
    /// </summary>
    public static bool RestartsCountdown(IntroOutcome outcome, bool closed) => outcome == IntroOutcome.Sent && !closed;
}
