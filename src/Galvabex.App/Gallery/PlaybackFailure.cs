using System.Globalization;
using Windows.Media.Playback;

namespace Galvabex.App.Gallery;

/// <summary>
/// A sentence and a fix for each thing that can be wrong with a clip, in place of the viewer's silence.
/// <para>
/// Where the failure carries a native code the enum cannot name, the line carries that code, because it is the answer to "what failed".
/// </para>
/// </summary>
public static class PlaybackFailure
{
    /// <summary>
    /// Native HRESULTs as the player reports them; unchecked lets the high-bit values fit an int.
    /// </summary>
    private const int TopologyCodecNotFound = unchecked((int)0xc00d5212);
    private const int FileNotFound = unchecked((int)0x80070002);
    private const int PathNotFound = unchecked((int)0x80070003);
    private const int AccessDenied = unchecked((int)0x80070005);
    private const int UnsupportedContainer = unchecked((int)0xc00d36c4);

    /// <summary>What the viewer says — the gallery's overlay carries this line.</summary>
    public static string Describe(MediaPlayerError error, int extendedErrorCode, string? streamFault)
    {
        // The decoder's own words outrank the TOPOLOGY guess below it: H.265, raw YUV and unusual pixel
        // formats all fail without looking like a missing decoder, and each names itself.
        if (streamFault is { Length: > 0 } fault)
        {
            // Any non-empty decoder text is returned as is, ahead of every code check.
            return fault;
        }

        // Checked on the native code, not the enum, because this is the code that actually surfaced and it
        // is not one the enum has a member for.
        if (extendedErrorCode is FileNotFound or PathNotFound)
        {
            return Localisation.Strings.Of(Localisation.Text.VideoFileMissing);
        }

        if (extendedErrorCode is AccessDenied)
        {
            return Localisation.Strings.Of(Localisation.Text.VideoAccessDenied);
        }

        if (extendedErrorCode is UnsupportedContainer)
        {
            return Localisation.Strings.Of(Localisation.Text.VideoUnsupportedContainer);
        }

        if (extendedErrorCode is TopologyCodecNotFound)
        {
            return MissingCodec;
        }

        // Only reached when the native code matched none of the checks above; those lines carry no
        // code of their own.
        return error switch
        {
            MediaPlayerError.SourceNotSupported => MissingCodec,
            MediaPlayerError.NetworkError => WithCode(Localisation.Strings.Of(Localisation.Text.VideoNetworkError), extendedErrorCode),
            MediaPlayerError.Aborted => Localisation.Strings.Of(Localisation.Text.VideoAborted),
            MediaPlayerError.DecodingError => WithCode(Localisation.Strings.Of(Localisation.Text.VideoDecodingError), extendedErrorCode),
            _ => WithCode(Localisation.Strings.Of(Localisation.Text.VideoWouldNotPlay), extendedErrorCode),
        };
    }

    /// <summary>Its own door: the only thing wrong is the computer, and every other message would send the reader to the wrong one.</summary>
    private static string MissingCodec => Localisation.Strings.Of(Localisation.Text.VideoMissingCodec);

    private static string WithCode(string sentence, int extendedErrorCode)
    {
        // Zero means no native code surfaced, so the sentence stands alone instead of ending in
        // 0x00000000.
        return extendedErrorCode is 0
            ? sentence
            : Localisation.Strings.Format(Localisation.Text.VideoWithCode, sentence, string.Create(CultureInfo.InvariantCulture, $"0x{extendedErrorCode:X8}"));
    }
}
