using Galvabex.App.Localisation;
using Galvabex.Telegram;

namespace Galvabex.App.Auth;

/// <summary>
/// Whether the account counts as signed in, and how the menu, the account page and settings say
/// so.
/// </summary>
public static class SignInGate
{
    /// <summary>Signed in, so log out is on offer: a running sign-in that TDLib says is ready.</summary>
    public static bool CanLogOut(bool hasAuth, AuthState? state) => hasAuth && state is AuthState.Ready;

    /// <summary>The settings line: who is signed in, or that nobody is.</summary>
    public static string AccountLine(bool signedIn, string? account)
    {
        if (!signedIn)
        {
            return Strings.Of(Text.NotSignedIn);
        }

        // Ready comes before the account has been described, so there may be no name yet.
        return string.IsNullOrWhiteSpace(account)
            ? Strings.Of(Text.SignedInNoName)
            : Strings.Format(Text.SignedInAs, account);
    }

    /// <summary>The name on the cover: the account's own where it is known, otherwise the state.</summary>
    public static string CoverName(bool signedIn, string? name)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            return name;
        }

        return Strings.Of(signedIn ? Text.SignedIn : Text.NotSignedIn);
    }
}
