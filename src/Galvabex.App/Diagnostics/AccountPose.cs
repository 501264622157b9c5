using Galvabex.App.Gallery;

namespace Galvabex.App.Diagnostics;

/// <summary>
/// A sample account, its library and its drive, for posed screens.
/// </summary>
public static class AccountPose
{
    /// <summary>The account shown.</summary>
    public static AccountFace Face { get; } = new(
        "Alex Morgan", "447700900123", "alexmorgan", null, true, false);

    /// <summary>What the chat holds.</summary>
    public static LibraryTally InCloud { get; } = new(8412, 637, 48_318_220_288);

    /// <summary>What the folder holds now.</summary>
    public static LibraryTally InFolder { get; } = new(5_906, 402, 31_675_498_496);

    /// <summary>The drive, with its free space before the download.</summary>
    public static DiskSpace Drive { get; } = new("D:", 1_000_202_039_296, 512_105_037_824);
}
