namespace Galvabex.App.Gallery;

/// <summary>What is shown for one account: its name, phone, username, avatar, sign-in state and
/// premium state. Pure data.</summary>
public sealed record AccountFace(string? Name, string? Phone, string? Username,
    string? AvatarPath, bool SignedIn, bool? Premium);
