using Microsoft.UI.Xaml;

namespace Galvabex.App.Shell;

/// <summary>What one of the windows gathers to ask with.</summary>
internal sealed record BoxQuestion(string Title, string Cancel)
{
    /// <summary>
    /// Plain text shown as the question; may be left out when a body carries the content.
    /// </summary>
    public string? Words { get; init; }

    /// <summary>What the window shows besides <see cref="Words"/>.</summary>
    public FrameworkElement? Body { get; init; }

    /// <summary>What says yes.</summary>
    public string? Confirm { get; init; }

    public bool Attention { get; init; }

    /// <summary>
    /// When set, the confirm choice rather than cancel is the default.
    /// </summary>
    public bool ConfirmByDefault { get; init; }

    public bool Wide { get; init; }
}
