/*
 * Checks that SafeFileName turns names Windows refuses into usable ones, keeping the extension
 * within MaxLength, and that Disambiguate picks the first free " (n)" suffix using a taken-name
 * predicate.
 */
using Galvabex.Mirror;

namespace Galvabex.Tests.Mirror;

public sealed class SafeFileNameTests
{
    [Fact]
    public void ANameWindowsRefusesIsMadeOneItTakes()
    {
        // Each of < > : | ? becomes an underscore, and the trailing ". " is dropped.
        Assert.Equal("a_b__c_d_e.jpg", SafeFileName.Sanitize("a<b>:c|d?e.jpg. "));
        // A reserved device name gets an underscore before its extension.
        Assert.Equal("con_.txt", SafeFileName.Sanitize("con.txt"));
        Assert.Equal("_", SafeFileName.Sanitize(".."));
        Assert.Equal(string.Empty, SafeFileName.Sanitize(string.Empty));
        var longName = SafeFileName.Sanitize(new string('x', 300) + ".jpg");
        Assert.Equal((SafeFileName.MaxLength, true), (longName.Length, longName.EndsWith(".jpg", StringComparison.Ordinal)));
        // The layout's names go through it too.
        Assert.Equal(Path.Combine("2024-05", "what_.jpg"), MirrorLayout.RelativePathOf("2024-05-01", "what?.jpg", 0, "jpg"));
    }

    [Fact]
    public void ATakenNameGetsTheFirstFreeNumber()
    {
        HashSet<string> taken = ["a.jpg", "a (2).jpg", new string('x', 251) + ".jpg"];

        Assert.Equal("b.jpg", SafeFileName.Disambiguate("b.jpg", taken.Contains));
        Assert.Equal("a (3).jpg", SafeFileName.Disambiguate("a.jpg", taken.Contains));
        // The 255-character name is taken, so the stem shrinks from 251 to 247 characters to fit "
        // (2)" at the same length.
        Assert.Equal(new string('x', 247) + " (2).jpg", SafeFileName.Disambiguate(new string('x', 251) + ".jpg", taken.Contains));
    }
}
