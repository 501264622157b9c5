namespace Galvabex.App.Auth;

/// <summary>How one request from a step ended (<see cref="IntroPage.RunAsync"/>).</summary>
public enum IntroOutcome
{
    /// <summary>Telegram took the request; the next state arrives through <see cref="IntroPage.Show"/>.</summary>
    Sent,
    /// <summary>Telegram said no; the error line says why.</summary>
    Refused,
    /// <summary>Never made or given up: busy, no client, the page closed.</summary>
    Dropped,
}
