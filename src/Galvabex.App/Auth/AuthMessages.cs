using System;
using Galvabex.App.Localisation;
using Galvabex.Telegram;
using static Galvabex.App.Localisation.Strings;

namespace Galvabex.App.Auth;

/// <summary>What the intro asks and the words it gives back.</summary>
public static class AuthMessages
{
    /// <summary>
    /// No way to ask for a new one, said in its place.
    /// </summary>
    public static string NoResend => Of(Text.NoResend);

    /// <summary>
    /// Asked on its own step, after code and email have passed.
    /// </summary>
    public static string PasswordPrompt => Of(Text.PasswordPrompt);

    /// <summary>
    /// Shown where the intro offered a recovery account the server didn't keep.
    /// </summary>
    public static string NoRecovery => Of(Text.NoRecoveryEmail);

    /// <summary>
    /// Shown for recovery that rested on mail the intro couldn't deliver anyway.
    /// </summary>
    public static string NoEmailAccess => Of(Text.NoEmailAccess);

    /// <summary>
    /// The step's title when it's asking for an address to mail the code to.
    /// </summary>
    public static string EmailAddressPrompt => Of(Text.EmailAddressPrompt);

    /// <summary>
    /// Asked where the server still wants the person to agree to something.
    /// </summary>
    public static string TermsAcceptance => Of(Text.TermsAcceptance);

    /// <summary>
    /// No account can be made where the server asked for an agreement it can't be given.
    /// </summary>
    public static string NoTerms => Of(Text.NoTerms);

    /// <summary>Where a code was sent.</summary>
    public static string Delivery(CodeDelivery delivery) => Of(delivery switch
    {
        CodeDelivery.TelegramApp                     => Text.DeliveryTelegramApp,
        CodeDelivery.Sms                             => Text.DeliverySms,
        CodeDelivery.Call or CodeDelivery.MissedCall  => Text.DeliveryCall,
        CodeDelivery.Fragment                        => Text.DeliveryFragment,
        _                                            => Text.DeliveryOther,
    });

    /// <summary>
    /// Where one arrived, said as the code looks.
    /// </summary>
    public static string Delivery(CodeDelivery delivery, CodeShape shape, string? beginsWith) => shape switch
    {
        CodeShape.Word   => Beginning(Of(Text.DeliveryWord), beginsWith),
        CodeShape.Phrase => Beginning(Of(Text.DeliveryPhrase), beginsWith),
        _                => Delivery(delivery),
    };

    /// <summary>
    /// The field's placeholder.
    /// </summary>
    public static string CodePlaceholder(CodeShape shape) => Of(shape switch
    {
        CodeShape.Word   => Text.CodePlaceholderWord,
        CodeShape.Phrase => Text.CodePlaceholderPhrase,
        _                => Text.CodePlaceholder,
    });

    /// <summary>
    /// Where the code would be sent if asked for again — null where nothing could be.
    /// </summary>
    public static string? Resend(CodeDelivery? next) => next switch
    {
        CodeDelivery.Sms or CodeDelivery.Firebase   => Of(Text.ResendBySms),
        CodeDelivery.Call or CodeDelivery.MissedCall => Of(Text.ResendByCall),
        not null                                    => Of(Text.ResendAgain),
        _                                           => null,
    };

    /// <summary>The wait the request still owes (<c>getNotice(6, count)</c>).</summary>
    public static string WaitBeforeResend(int secondsRemaining) =>
        Format(Text.WaitBeforeResend, Countdown.Clock(secondsRemaining));

    /// <summary>The password's hint, as Telegram supplied it.</summary>
    public static string Hint(string passwordHint) => Format(Text.PasswordHint, passwordHint);

    /// <summary>
    /// Where the code could be sent instead, when there's an address it can go to.
    /// </summary>
    public static string RecoveryPrompt(string? recoveryEmailAddressPattern) =>
        string.IsNullOrEmpty(recoveryEmailAddressPattern)
            ? Of(Text.RecoveryPrompt)
            : Format(Text.RecoveryPromptWithAddress, recoveryEmailAddressPattern);

    /// <summary>
    /// Where to look for the code just requested.
    /// </summary>
    public static string EmailCodePrompt(string? emailAddressPattern) =>
        string.IsNullOrEmpty(emailAddressPattern)
            ? Of(Text.EmailCodePrompt)
            : Format(Text.EmailCodePromptWithAddress, emailAddressPattern);

    /// <summary>
    /// Telegram refusing to hear from the number again for a while.
    /// </summary>
    public static string Flood(int seconds) => Format(Text.FloodWait, Duration(seconds));

    /// <summary>A span of time, as Telegram sends it — seconds.</summary>
    public static string Duration(int seconds)
    {
        // Telegram's seconds are never negative on purpose, but a negative one is read as zero so
        // the plural and the wording stay sensible.
        var total = Math.Max(0, seconds);

        // Under a minute it's said in seconds exactly, since rounding would turn 45 into "1
        // minute".
        if (total < 60)
        {
            return Plural(total, Text.DurationSecondsOne, Text.DurationSecondsFew, Text.DurationSecondsMany);
        }

        if (total < 3600)
        {
            // Rounded up, so a wait is never said as shorter than it is: 61 seconds reads as 2
            // minutes, 120 as 2.
            return Plural((total + 59) / 60, Text.DurationMinutesOne, Text.DurationMinutesFew, Text.DurationMinutesMany);
        }

        // From an hour on, also rounded up: 3601 seconds reads as 2 hours, 7200 as 2.
        return Plural((total + 3599) / 3600, Text.DurationHoursOne, Text.DurationHoursFew, Text.DurationHoursMany);
    }

    /// <summary>
    /// What Telegram's own name for a failure becomes in this language, where there are words for
    /// it.
    /// </summary>
    /// <remarks>
    /// A flood wait is said first, with its time. An error that isn't Telegram's own keeps its
    /// message; one of Telegram's reads in this language where there are words for it, and by the
    /// name Telegram gave it otherwise.
    /// </remarks>
    public static string Explain(Exception? error)
    {
        // A missing error still gets a sentence, so the caller never shows an empty line.
        if (error is null)
        {
            return Of(Text.SomethingWentWrong);
        }

        // Checked before the type, so a flood wait is told with its time whichever exception
        // carries it.
        if (FloodWait.SecondsOf(error) is { } seconds)
        {
            return Flood(seconds);
        }

        // Anything not from TDLib keeps its own message, since there is no Telegram name to look
        // up.
        if (error is not TdlibException exception)
        {
            return error.Message;
        }

        // An unknown Telegram name is still shown, inside a sentence, rather than dropped.
        return Known(exception.ErrorMessage) is { } text
            ? Of(text)
            : Format(Text.TelegramRefused, exception.ErrorMessage);
    }

    /// <summary>
    /// The words for Telegram's own name for what went wrong, where there are any.
    /// </summary>
    private static Text? Known(string message) => message switch
    {
        "PHONE_NUMBER_INVALID"      => Text.ErrorPhoneNumberInvalid,
        "PHONE_NUMBER_BANNED"       => Text.ErrorPhoneNumberBanned,
        "PHONE_NUMBER_FLOOD"        => Text.ErrorPhoneNumberFlood,
        "PHONE_NUMBER_OCCUPIED"     => Text.ErrorPhoneNumberOccupied,
        "PHONE_CODE_INVALID"        => Text.ErrorPhoneCodeInvalid,
        "CODE_INVALID"              => Text.ErrorPhoneCodeInvalid,
        "PHONE_CODE_EXPIRED"        => Text.ErrorPhoneCodeExpired,
        "PHONE_CODE_EMPTY"          => Text.TypeTheCodeTelegramSent,
        "PASSWORD_HASH_INVALID"     => Text.ErrorPasswordWrong,
        "PASSWORD_RECOVERY_NA"      => Text.ErrorPasswordRecoveryNotAvailable,
        "PASSWORD_RECOVERY_EXPIRED" => Text.ErrorPasswordRecoveryExpired,
        "CODE_HASH_INVALID"         => Text.ErrorSignInExpired,
        "EMAIL_ADDRESS_INVALID"     => Text.ErrorEmailAddressInvalid,
        "EMAIL_NOT_ALLOWED"         => Text.ErrorEmailNotAllowed,
        "FIRSTNAME_INVALID"         => Text.ErrorFirstNameInvalid,
        "LASTNAME_INVALID"          => Text.ErrorLastNameInvalid,
        "AUTH_RESTART"              => Text.ErrorAuthRestart,
        "Chat not found"            => Text.ErrorChatNotFound,
        "CHAT_NOT_FOUND"            => Text.ErrorChatNotFound,
        "Unexpected getAuthorizationState" => Text.ErrorUnexpectedState,
        "Unexpected authorization state"   => Text.ErrorUnexpectedState,
        _ => null,
    };

    /// <summary>The sentence, with what the code begins with where that's known.</summary>
    private static string Beginning(string sentence, string? beginsWith) =>
        string.IsNullOrEmpty(beginsWith) ? sentence : Format(Text.BeginsWith, sentence, beginsWith);
}
