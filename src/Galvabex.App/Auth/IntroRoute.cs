namespace Galvabex.App.Auth;

/// <summary>
/// The way in the person chose: the welcome page before any choice, the QR code, or the phone
/// number. Start is the default, so a fresh page opens on the welcome.
/// </summary>
public enum IntroRoute
{
    Start,
    Qr,
    Phone,
}
