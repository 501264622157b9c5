namespace Galvabex.App.Chrome;

/// <summary>What may be done with a question for the window's box.</summary>
public enum DialogAccess
{
    /// <summary>Ask it now.</summary>
    Ask,

    /// <summary>Bring the hidden window forward, then ask.</summary>
    Reveal,

    /// <summary>Nothing can be asked.</summary>
    Refuse,
}

/// <summary>Whether the window's box can ask a question now.</summary>
public static class DialogGate
{
    /// <summary>
    /// Refused with no XamlRoot, while the window is closing or quitting, or while another question
    /// is open; a hidden window is revealed first; otherwise asked.
    /// </summary>
    public static DialogAccess For(bool hasXamlRoot, bool hidden, bool closing, bool boxOpen) =>
        !hasXamlRoot || closing || boxOpen ? DialogAccess.Refuse
        : hidden ? DialogAccess.Reveal
        : DialogAccess.Ask;
}
