using System.Globalization;
using TdLib;

namespace Galvabex.Telegram;

/// <summary>
/// The thumbnails of a channel's photos and videos, fetched on demand into a folder of their own.
/// A preview's file name carries its shorter side, so what is on disk says how sharp it is
/// without decoding it.
/// </summary>
public sealed class TelegramPreviews(TelegramClient client, long chatId, string previewsDir)
{
    private readonly TelegramClient _client = client ?? throw new ArgumentNullException(nameof(client));
    private readonly string _previewsDir = previewsDir ?? throw new ArgumentNullException(nameof(previewsDir));

    /// <summary>
    /// The path of a preview of the message's picture whose shorter side is at least
    /// <paramref name="wanted"/> pixels where Telegram has one that large, else its largest; null
    /// when the message is gone or has no picture.
    /// </summary>
    /// <param name="id">The catalogue id of the file, which names the preview.</param>
    public async Task<string?> FetchAsync(long messageId, string id, int wanted, CancellationToken cancellationToken = default)
    {
        TdApi.Message message;
        try
        {
            message = await _client.SendAsync(new TdApi.GetMessage { ChatId = chatId, MessageId = messageId }, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (TdlibException exception) when (exception.Code == 404)
        {
            return null;
        }

        if (Choose(SizesOf(message), wanted) is not { } size)
        {
            return null;
        }

        var file = await _client.SendAsync(
                new TdApi.DownloadFile { FileId = size.FileId, Priority = 1, Offset = 0, Limit = 0, Synchronous = true },
                cancellationToken)
            .ConfigureAwait(false);
        if (file.Local is not { IsDownloadingCompleted: true, Path: { Length: > 0 } source })
        {
            return null;
        }

        Directory.CreateDirectory(_previewsDir);
        var invalid = Path.GetInvalidFileNameChars();
        var name = string.Concat(id.Select(c => invalid.Contains(c) ? '_' : c));
        var extension = Path.GetExtension(source) is { Length: > 0 } given ? given : ".jpg";
        var path = Path.Combine(_previewsDir, string.Create(CultureInfo.InvariantCulture, $"{name}.{size.Shortest}{extension}"));
        File.Copy(source, path, overwrite: true);
        return path;
    }

    /// <summary>The shorter side of the preview at <paramref name="path"/>, as its name gives it; 0 when there is none.</summary>
    public static int ShortestIn(string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return 0;
        }

        var stem = Path.GetFileNameWithoutExtension(path);
        return int.TryParse(stem[(stem.LastIndexOf('.') + 1)..], NumberStyles.None, CultureInfo.InvariantCulture, out var shortest)
            ? shortest
            : 0;
    }

    /// <summary>The smallest size at least <paramref name="wanted"/> on its shorter side, else the largest.</summary>
    internal static PreviewSize? Choose(IReadOnlyList<PreviewSize> sizes, int wanted) =>
        sizes.Where(size => size.Shortest >= wanted).OrderBy(size => size.Shortest).Cast<PreviewSize?>().FirstOrDefault()
        ?? sizes.OrderByDescending(size => size.Shortest).Cast<PreviewSize?>().FirstOrDefault();

    /// <summary>The renditions Telegram keeps of the message's picture: a photo's sizes, a video's or document's thumbnail.</summary>
    private static IReadOnlyList<PreviewSize> SizesOf(TdApi.Message message) => message.Content switch
    {
        TdApi.MessageContent.MessagePhoto { Photo.Sizes: { } sizes } =>
            [.. sizes.Where(size => size.Photo is not null).Select(size => new PreviewSize(size.Photo!.Id, size.Width, size.Height))],
        TdApi.MessageContent.MessageVideo { Video.Thumbnail: { File: { } file } thumbnail } =>
            [new PreviewSize(file.Id, thumbnail.Width, thumbnail.Height)],
        TdApi.MessageContent.MessageDocument { Document.Thumbnail: { File: { } file } thumbnail } =>
            [new PreviewSize(file.Id, thumbnail.Width, thumbnail.Height)],
        _ => [],
    };
}
