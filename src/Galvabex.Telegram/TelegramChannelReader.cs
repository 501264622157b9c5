using System.Runtime.CompilerServices;
using Galvabex.Data;
using static TdLib.TdApi;

namespace Galvabex.Telegram;

/// <summary>
/// The live <see cref="IChannelReader"/>: fetches the files attached to a channel's messages
/// through a <see cref="TelegramClient"/>.
/// </summary>
public sealed class TelegramChannelReader(TelegramClient client, long chatId) : IChannelReader
{
    /// <summary>
    /// How many times a file that Telegram had not finished fetching is asked for again.
    /// </summary>
    private const int DownloadAttempts = 3;

    /// <summary>
    /// Multiplied by the attempt number, so the second attempt waits 250 ms and the third 500 ms.
    /// </summary>
    private static readonly TimeSpan RetryPause = TimeSpan.FromMilliseconds(250);

    private readonly TelegramClient _client = client ?? throw new ArgumentNullException(nameof(client));
    private readonly long _chatId = chatId;

    /// <summary>Grants one lease per remote file at a time, so downloads of the same file do not overlap.</summary>
    private readonly FileDownloadArbiter _arbiter = new();

    /// <summary>
    /// Returns null when the message does not exist or carries no file, and throws IOException once
    /// every attempt has ended without a finished local copy.
    /// </summary>
    public async Task<ChannelDownload?> FetchAsync(
        long messageId, IProgress<long>? progress = null, CancellationToken cancellationToken = default)
    {
        Message message;
        try
        {
            message = await _client.SendAsync(
                    new GetMessage { ChatId = _chatId, MessageId = messageId }, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (TdlibException exception) when (exception.Code == 404)
        {
            // A missing message is reported as null rather than as an error, so the caller can
            // skip it.
            return null;
        }

        var file = CloudFile.From(message);
        if (file is null)
        {
            return null;
        }

        ChannelDownload? download = null;
        // The loop ends early as soon as one attempt yields a completed download.
        for (var attempt = 0; attempt < DownloadAttempts && download is null; attempt++)
        {
            if (attempt > 0)
            {
                // The pause grows with each attempt.
                await Task.Delay(RetryPause * attempt, cancellationToken).ConfigureAwait(false);
            }

            // Each attempt takes its own lease, so the pause before a retry does not hold other
            // downloads of the same file back.
            download = await _arbiter.WithLeaseAsync(
                    file.RemoteFileId,
                    token => DownloadAsync(file, progress, token),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        return download ?? throw new IOException(
            $"Telegram did not finish downloading file {file.RemoteFileId} of message {messageId}.");
    }

    public async Task ReleaseAsync(int fileId, CancellationToken cancellationToken = default)
    {
        try
        {
            // TDLib's DeleteFile removes the local copy; any TDLib error is swallowed, so
            // releasing a file twice does not throw.
            await _client.SendAsync(new DeleteFile { FileId = fileId }, cancellationToken).ConfigureAwait(false);
        }
        catch (TdlibException)
        {
            // A file that is gone is already released.
        }
    }

    private async Task<ChannelDownload?> DownloadAsync(
        CloudFile file, IProgress<long>? progress, CancellationToken cancellationToken)
    {
        // The watcher stops when the download returns or when the caller cancels.
        using var watching = new CancellationTokenSource();
        // Linking the caller's token means the watcher also stops when the caller cancels, not
        // only when the download returns.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(watching.Token, cancellationToken);
        var watcher = progress is null
            ? Task.CompletedTask
            : WatchProgressAsync(file.RemoteFileId, progress, linked.Token);
        try
        {
            // The synchronous flag makes TDLib answer only when the download has ended, so the
            // answer reflects the final state.
            var downloaded = await _client.SendAsync(
                    new DownloadFile { FileId = file.RemoteFileId, Priority = 1, Offset = 0, Limit = 0, Synchronous = true },
                    cancellationToken)
                .ConfigureAwait(false);
            var local = downloaded.Local;
            // An incomplete download or an empty path counts as unfinished, which makes FetchAsync
            // try again.
            return local is not { IsDownloadingCompleted: true, Path.Length: > 0 }
                ? null
                : new ChannelDownload(downloaded.Id, local.Path!, downloaded.Size > 0 ? downloaded.Size : local.DownloadedSize);
        }
        finally
        {
            // The watcher is stopped and awaited before leaving, so it never reports progress
            // after the download has returned.
            await watching.CancelAsync().ConfigureAwait(false);
            try
            {
                await watcher.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Our own exit from the wait above; the caller's cancellation reaches us another way.
            }
        }
    }

    private async Task WatchProgressAsync(int fileId, IProgress<long> progress, CancellationToken cancellationToken)
    {
        await foreach (var update in _client.Updates(cancellationToken).ConfigureAwait(false))
        {
            // Updates for other files share the same stream and are skipped.
            if (update is not Update.UpdateFile { File: { Id: var id } file } || id != fileId)
            {
                continue;
            }

            if (file.Local is { } local)
            {
                progress.Report(local.DownloadedSize);
            }
        }
    }
}
