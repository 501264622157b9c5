using System.Linq;

namespace Galvabex.App.Gallery;

/// <summary>
/// The name a save dialog opens with — the original's, because an attachment's is its request id, a `.bin`, and a dialog that
/// starts there is asking its reader to rename the same file twice in succession.
/// <para>
/// The Windows picker keeps what is typed as given, so the spelling here is the whole of it. A name the camera wrote is left as it is,
/// and so is one somebody renamed.
/// </para>
/// </summary>
public static class SaveNames
{
    public static (string Name, string Extension) Suggest(string fileName, Data.Model.MessageKind kind)
    {
        // Only the last path segment is kept, and a null name becomes empty rather than throwing.
        var name = Mirror.SafeFileName.Sanitize(Path.GetFileName(fileName ?? string.Empty));
        var extension = Path.GetExtension(name);
        // An extension that fails the plain test is replaced by the kind's default rather than
        // kept.
        if (!IsPlainExtension(extension))
        {
            extension = kind is Data.Model.MessageKind.Video ? ".mp4" : ".jpg";
        }

        // The name is split so the picker can show the stem and the extension separately.
        return (Path.GetFileNameWithoutExtension(name), extension);
    }

    /// <summary>A dot, letters and digits, and nothing that would walk somewhere else when the name has it appended to a folder.</summary>
    public static bool IsPlainExtension(string? extension)
        => extension is { Length: >= 2 and <= 6 }
           && extension[0] is '.'
           && extension.Skip(1).All(char.IsAsciiLetterOrDigit);
}
