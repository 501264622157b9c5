namespace Galvabex.Telegram;

using Galvabex.Data.Repositories;
using Galvabex.Data.Model;
using System.Runtime.CompilerServices;
using static TdLib.TdApi;

/// <summary>
/// Deletes the chosen items from the backup channel and records them in the
/// deletion journal. Remote first through <see cref="TelegramClient.SendAsync"/>,
/// the journal second: a batch is journalled only after its delete call has been
/// answered, so a batch that fails or is cancelled is left for a later run.
/// </summary>
public sealed class ChannelDeleter(
	TelegramClient client,
	MediaRepository media,
	DeletionJournal journal)
{
	/// <summary>
	/// The most messages one delete call takes.
	/// </summary>
	public const int Batch = 100;

	private readonly TelegramClient _client = client ?? throw new ArgumentNullException(nameof(client));
	private readonly MediaRepository _media = media ?? throw new ArgumentNullException(nameof(media));
	private readonly DeletionJournal _journal = journal ?? throw new ArgumentNullException(nameof(journal));

	/// <summary>
	/// Whether the chat lets this account delete messages for all users. An error
	/// from the client counts as no.
	/// </summary>
	public async Task<bool> CanDeleteAsync(long chatId, CancellationToken cancellationToken = default)
	{
		try
		{
			var chat = await _client
				.SendAsync(new GetChat { ChatId = chatId }, cancellationToken)
				.ConfigureAwait(false);
			return chat.CanBeDeletedForAllUsers;
		}
		catch (TdlibException)
		{
			// Only client errors mean no; a cancellation still propagates to the caller.
			return false;
		}
	}

	/// <param name="progress">
	/// Receives, after each confirmed batch, every id settled so far, counting
	/// those already gone before the call too.
	/// </param>
	public async Task<ChannelDeleteReport> DeleteAsync(
		long chatId,
		IReadOnlyList<string> ids,
		IProgress<int>? progress = null,
		CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(ids);

		// An empty request returns a zeroed report without querying the chat, and that report
		// counts as complete.
		if (ids.Count == 0)
			return new ChannelDeleteReport();

		// A refused chat sends nothing, so Left stays zero and NotAllowed alone keeps Complete
		// false.
		if (!await CanDeleteAsync(chatId, cancellationToken).ConfigureAwait(false))
			return new ChannelDeleteReport { Asked = ids.Count, NotAllowed = true };

		var links = await _media.LinksForIdsAsync(ids, cancellationToken).ConfigureAwait(false);
		// Ordinal keys: ids differing only in case are separate entries.
		var live = new Dictionary<string, ChannelLink>(links.Count, StringComparer.Ordinal);
		foreach (var link in links)
			live[link.Id] = link;
		var pending = new List<ChannelLink>(ids.Count);
		var alreadyGone = 0;
		// Ids with no stored link are taken as already deleted and are never sent.
		foreach (var id in ids)
			if (live.TryGetValue(id, out var link)) pending.Add(link);
			else alreadyGone++;

		var confirmed = new HashSet<string>(StringComparer.Ordinal);
		string? error = null;
		for (var start = 0; start < pending.Count; start += Batch)
		{
			// The last batch takes the remainder, so 250 pending links go out as 100, 100 and 50.
			var batch = pending.GetRange(start, Math.Min(Batch, pending.Count - start));
			try
			{
				// Checked before each send so a cancel between batches sends nothing more.
				cancellationToken.ThrowIfCancellationRequested();
				await _client.SendAsync(new DeleteMessages
				{
					ChatId = chatId,
					MessageIds = batch.Select(link => link.MessageId).ToArray(),
					Revoke = true,
				}, cancellationToken).ConfigureAwait(false);
			}
			catch (TdlibException exception)
			{
				// The first failing batch stops the loop, and later batches stay unsent.
				error = exception.Message;
				break;
			}
			catch (OperationCanceledException)
			{
				// The caller pulled out between batches. Stop, keep what was
				// confirmed, and leave the rest to a later run.
				break;
			}

			// Written uncancellable on purpose: the delete for this batch has
			// been answered, so the journal has to record it whatever the
			// caller does next.
			await _journal.RecordAsync(batch, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), CancellationToken.None)
				.ConfigureAwait(false);

			foreach (var link in batch)
				confirmed.Add(link.Id);
			// Already-gone ids count from the first report, so progress never starts at zero once
			// a batch lands.
			progress?.Report(pending.Count(link => confirmed.Contains(link.Id)) + alreadyGone);
		}

		// Kept in request order, and an id repeated in the request appears once per repeat.
		var deleted = ids.Where(id => !live.ContainsKey(id) || confirmed.Contains(id)).ToArray();
		return new ChannelDeleteReport
		{
			Asked = ids.Count,
			Deleted = deleted,
			AlreadyGone = alreadyGone,
			// Counted per request entry, as pending is, so a repeated id settles with its first copy.
			Left = pending.Count(link => !confirmed.Contains(link.Id)),
			Error = error,
		};
	}
}

/// <summary>
/// Outcome of one <see cref="ChannelDeleter.DeleteAsync"/> call.
/// </summary>
public sealed record ChannelDeleteReport
{
	public int Asked { get; init; }
	/// <summary>Ids gone after the call, this run's and earlier ones, in request order.</summary>
	public IReadOnlyList<string> Deleted { get; init; } = Array.Empty<string>();
	public int AlreadyGone { get; init; }
	public int Left { get; init; }
	/// <summary>The chat does not allow deleting for all users; nothing was sent.</summary>
	public bool NotAllowed { get; init; }
	/// <summary>The error that stopped a batch, if any.</summary>
	public string? Error { get; init; }

	/// <summary>
	/// A batch error leaves Left above zero, so it also makes this false.
	/// </summary>
	public bool Complete => Left == 0 && !NotAllowed;
}
