namespace Galvabex.App.Gallery;

/// <summary>
/// The speaker glyph's waves for a volume: none, one, two or three.
/// </summary>
public enum SpeakerLevel
{
    Silent,
    Low,
    Medium,
    High
}
