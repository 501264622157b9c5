/*
 * Maps a pose name to a fixed sign-in state and, for some names, the intro route to show it under.
 * For looks the name up in one table and returns null for a null or unknown name; Names lists that
 * table's keys.
 */
using Galvabex.App.Auth;
using Galvabex.Telegram;

namespace Galvabex.App.Diagnostics;

/// <summary>
/// The sign-in state posed under each name.
/// </summary>
public static class IntroPose
{
    private const string SampleQrLink = "tg://login?token=AQAAAAAAAAAABAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
    /// <summary>
    /// Shared by both code poses, which differ in delivery, resend option, code shape and hint.
    /// </summary>
    private const string SampleNumber = "+44 7700 900123";

    /// <summary>
    /// Matching ignores case, so "QR" finds the same step as "qr".
    /// </summary>
    public static PosedStep? For(string? name)
        => name is not null && Poses.TryGetValue(name, out PosedStep step) ? step : null;

    /// <summary>
    /// "start" and "phone" hold the same state and differ only by route. Names is built from this
    /// table, so it must stay declared after it.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, PosedStep> Poses = new Dictionary<string, PosedStep>(StringComparer.OrdinalIgnoreCase)
    {
        ["start"] = new(new AuthState.WaitPhoneNumber(), IntroRoute.Start),
        ["qr"] = new(new AuthState.WaitOtherDeviceConfirmation(SampleQrLink), IntroRoute.Qr),
        ["phone"] = new(new AuthState.WaitPhoneNumber(), IntroRoute.Phone),
        ["code"] = new(new AuthState.WaitCode(SampleNumber, CodeDelivery.TelegramApp, CodeDelivery.Sms, 60, 5, CodeShape.Digits, null), null),
        ["word"] = new(new AuthState.WaitCode(SampleNumber, CodeDelivery.Sms, null, 60, 0, CodeShape.Word, "PIN"), null),
        ["password"] = new(new AuthState.WaitPassword("the long one", true, "a**@e****e.com"), null),
        ["register"] = new(new AuthState.WaitRegistration("By signing up, you agree to the Terms of Service and confirm that you are at least 16 years old."), null),
        ["email"] = new(new AuthState.WaitEmailAddress(), null),
        ["failed"] = new(new AuthState.Failed("The TDLib client stopped. Restart Galvabex to sign in again."), null),
    };

    /// <summary>Every name a pose can be asked for.</summary>
    public static IReadOnlyList<string> Names { get; } = [.. Poses.Keys];
}

/// <summary>
/// A sign-in state and the route it is shown under — <c>null</c> where the state alone decides.
/// </summary>
public readonly record struct PosedStep(AuthState State, IntroRoute? Route);
