namespace Galvabex.Telegram;

/// <summary>Abstraction over TDLib's AuthorizationState; lets callers pattern-match on the login flow.</summary>
public abstract record AuthState
{
    /// <summary>
    /// The constructor is private, so only the records nested here can derive from AuthState; this
    /// keeps the set of states closed, and a switch that covers every nested record handles every
    /// state a caller can receive. Each state is a record, so two instances of the same case with
    /// equal fields compare equal, which lets callers skip a state they have already handled.
    /// </summary>
    private AuthState()
    {
    }

    /// <summary>The client is still initializing.</summary>
    public sealed record Initializing : AuthState;

    /// <summary>Waiting for the user to enter their phone number.</summary>
    public sealed record WaitPhoneNumber : AuthState;

    /// <summary>Waiting for the user to enter the auth code Telegram sent.</summary>
    public sealed record WaitCode(
        string PhoneNumber,
        CodeDelivery Delivery,
        CodeDelivery? NextDelivery,
        int TimeoutSeconds,
        int CodeLength,
        CodeShape Shape,
        string BeginsWith) : AuthState;

    /// <summary>Waiting for the user to enter their 2FA password.</summary>
    public sealed record WaitPassword(
        string PasswordHint,
        bool HasRecoveryEmailAddress,
        string RecoveryEmailAddressPattern) : AuthState;

    /// <summary>Waiting for the user to register; carries the terms of service text.</summary>
    public sealed record WaitRegistration(string TermsOfServiceText) : AuthState;

    /// <summary>Waiting for the user to submit an email address.</summary>
    public sealed record WaitEmailAddress : AuthState;

    /// <summary>Waiting for the user to enter the code sent to their email.</summary>
    public sealed record WaitEmailCode(string EmailAddressPattern) : AuthState;

    /// <summary>Awaiting another logged-in device to confirm via the QR-style flow.</summary>
    public sealed record WaitOtherDeviceConfirmation(string Link) : AuthState;

    /// <summary>Authenticated and session is live.</summary>
    public sealed record Ready : AuthState;

    /// <summary>Locally logging out.</summary>
    public sealed record LoggingOut : AuthState;

    /// <summary>Unrecoverable failure; the client cannot be used.</summary>
    public sealed record Failed(string Message) : AuthState;
}
