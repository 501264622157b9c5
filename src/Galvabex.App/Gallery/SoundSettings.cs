using System;

namespace Galvabex.App.Gallery;

/// <summary>
/// Level runs from 0 to 1.
/// </summary>
public readonly record struct Sound(double Level, bool Muted);

/// <summary>
/// The volume and the mute, apart from the window, as the storage channel
/// holds them. Only the sound is written here; the pane plays the file with it.
/// </summary>
public static class SoundSettings
{
    public const string LevelKey = "volume";
    public const string MutedKey = "muted";

    /// The slider's units per whole level — kept whole so a stored level
    /// compares exactly with one read back.
    public const long Steps = 100;

    /// The sound a channel with nothing saved gets: full and unmuted.
    public static Sound Default { get; } = new(Level: 1, Muted: false);

    /// What the channel holds; an absent level is the default. The level is
    /// clamped to the range 0 to 1, and any non-zero flag is muted.
    public static Sound Parse(long? level, long? muted)
    {
        // Dividing by Steps turns stored ticks into a level: 50 becomes 0.5, 250 is clamped to 1,
        // and -3 to 0.
        var at = level is { } written ? Math.Clamp(written / (double)Steps, 0, 1) : Default.Level;
        // A missing flag counts as unmuted.
        return new(at, muted is { } flag && flag != 0);
    }

    /// The fader's position as stored — clamped to the same range Parse reads
    /// back, and rounded to the slider's own ticks, so a load answers with the
    /// same number.
    public static long StoreLevel(double level) =>
        (long)Math.Round(Math.Clamp(level, 0, 1) * Steps);

    public static long StoreMuted(bool muted) => muted ? 1 : 0;
}
