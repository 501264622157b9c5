using Galvabex.Data.Model;
using TdLib;

namespace Galvabex.Telegram;

/// <summary>
/// The file a channel message carries, as the catalogue records it: which message, what kind,
/// and the TDLib file that holds its bytes.
/// </summary>
public sealed record CloudFile
{
    public required long MessageId { get; init; }

    public required MessageKind Kind { get; init; }

    /// <summary>Photos and videos; their caption names them, while a document keeps its own name.</summary>
    public bool IsMedia => Kind is not MessageKind.Document;

    public string? FileName { get; init; }

    public string? Caption { get; init; }

    public string? MimeType { get; init; }

    /// <summary>The TDLib file id of the bytes.</summary>
    public int RemoteFileId { get; init; }

    public long Size { get; init; }

    public int? Width { get; init; }

    public int? Height { get; init; }

    public int? DurationSeconds { get; init; }

    public byte[]? MiniThumb { get; init; }

    /// <summary>The file of a photo, video or document message; null for any other message.</summary>
    public static CloudFile? From(TdApi.Message message)
    {
        ArgumentNullException.ThrowIfNull(message);
        switch (message.Content)
        {
            // The largest size is the photo itself; the smaller ones are its thumbnails.
            case TdApi.MessageContent.MessagePhoto { Photo.Sizes: { Length: > 0 } sizes } photo:
                var largest = sizes.MaxBy(size => (long)size.Width * size.Height)!;
                return new CloudFile
                {
                    MessageId = message.Id,
                    Kind = MessageKind.Photo,
                    Caption = photo.Caption?.Text,
                    // Telegram stores every photo as a JPEG.
                    MimeType = "image/jpeg",
                    RemoteFileId = largest.Photo?.Id ?? 0,
                    Size = largest.Photo?.Size ?? 0,
                    Width = PositiveOrNull(largest.Width),
                    Height = PositiveOrNull(largest.Height),
                    MiniThumb = photo.Photo.Minithumbnail?.Data,
                };

            case TdApi.MessageContent.MessageVideo { Video: { } video } videoMessage:
                return new CloudFile
                {
                    MessageId = message.Id,
                    Kind = MessageKind.Video,
                    FileName = video.FileName,
                    Caption = videoMessage.Caption?.Text,
                    MimeType = video.MimeType,
                    RemoteFileId = video.Video_?.Id ?? 0,
                    Size = video.Video_?.Size ?? 0,
                    Width = PositiveOrNull(video.Width),
                    Height = PositiveOrNull(video.Height),
                    DurationSeconds = PositiveOrNull(video.Duration),
                    MiniThumb = video.Minithumbnail?.Data,
                };

            case TdApi.MessageContent.MessageDocument { Document: { } document } documentMessage:
                return new CloudFile
                {
                    MessageId = message.Id,
                    Kind = MessageKind.Document,
                    FileName = document.FileName,
                    Caption = documentMessage.Caption?.Text,
                    MimeType = document.MimeType,
                    RemoteFileId = document.Document_?.Id ?? 0,
                    Size = document.Document_?.Size ?? 0,
                    MiniThumb = document.Minithumbnail?.Data,
                };

            default:
                return null;
        }
    }

    /// <summary>TDLib gives 0 for what it does not know.</summary>
    private static int? PositiveOrNull(int value) => value > 0 ? value : null;
}
