using TdLib;
using Galvabex.App.Auth;
using Galvabex.App.Localisation;
using Galvabex.Data;
using Galvabex.Telegram;

namespace Galvabex.App.Sync;

/// <summary>
/// The Telegram connection for a running app. It signs in, describes the
/// account, finds the channel the library is kept in, reads it into the
/// library, watches it for new messages, and deletes from it on request.
/// </summary>
/// <remarks>
/// The client doesn't exist until we build it, so this service owns the
/// client's whole life: it builds <see cref="TelegramAuth"/>, waits for the
/// sign-in to be ready, reads and watches the channel until the session
/// stops, and then tears the client down.
///
/// <para/>
/// A client that fails is reported, and the loop waits for
/// <see cref="Retry"/> before it begins again.
/// </remarks>
public sealed class SyncService : IAsyncDisposable
{
    /// <summary>The settings key that remembers the chosen storage channel.</summary>
    public const string ChannelKey = "storage_chat_id";

    private readonly Func<long, Task<AccountLibrary?>> _useAccount;

    private readonly Func<IReadOnlyList<StorageChannelCandidate>, Task<StorageChannelCandidate?>> _choose;

    private readonly TelegramAuthOptions _options;

    private ChannelReader? _reader;

    private ChannelDeleter? _deleter;

    private ChannelWatcher? _watcher;

    private Task? _watching;

    private Task? _running;

    private AuthState? _authState;

    private SyncStatus? _status;

    private Func<SyncStatus>? _saying;

    private int _started;

    private readonly CancellationTokenSource _stopping = new();

    /// <summary>
    /// Capacity one: any number of Retry calls while the loop runs add up to a single pending
    /// retry, and a retry made before the failure is kept and lets the next wait pass at once.
    /// </summary>
    private readonly SemaphoreSlim _retry = new(0, 1);

    /// <summary>
    /// Capacity one, like _retry: asking again any number of times while no choice is awaited
    /// leaves one pending ask, which lets the next wait for a choice pass straight away.
    /// </summary>
    private readonly SemaphoreSlim _rechoose = new(0, 1);

    private static readonly TimeSpan GetMeRetryDelay = TimeSpan.FromSeconds(2);

    public SyncService(
        Func<long, Task<AccountLibrary?>> useAccount,
        Func<IReadOnlyList<StorageChannelCandidate>, Task<StorageChannelCandidate?>> choose,
        string? sessionDirectory = null)
    {
        _useAccount = useAccount ?? throw new ArgumentNullException(nameof(useAccount));
        _choose = choose ?? throw new ArgumentNullException(nameof(choose));
        _options = OptionsFor(sessionDirectory);
    }

    /// <summary>Raised with every new status line.</summary>
    public event EventHandler<SyncStatus>? StatusChanged;

    /// <summary>Raised when the library may have changed.</summary>
    public event EventHandler? LibraryChanged;

    /// <summary>Raised on every sign-in state change.</summary>
    public event EventHandler<AuthState>? AuthStateChanged;

    /// <summary>The sign-in of the running client; null while there is none.</summary>
    public TelegramAuth? Auth { get; private set; }

    /// <summary>Whether the current sign-in is one that can be logged out of.</summary>
    public bool SignedIn => SignInGate.CanLogOut(Auth is not null, _authState);

    /// <summary>The storage channel, once found.</summary>
    public long? ChatId { get; private set; }

    /// <summary>Whether the service is waiting for a channel to be chosen.</summary>
    public bool AwaitingChannelChoice { get; private set; }

    /// <summary>The account's own id; null until it has been described.</summary>
    public long? AccountId { get; private set; }

    /// <summary>The account's name, or its phone number when it has none.</summary>
    public string? Account { get; private set; }

    /// <summary>The number the account signed in with.</summary>
    public string? Phone { get; private set; }

    /// <summary>The account's first active username; null when it has none.</summary>
    public string? Username { get; private set; }

    /// <summary>Whether the account has Telegram Premium.</summary>
    public bool? IsPremium { get; private set; }

    /// <summary>The path of the account's small profile picture, or null when there's none.</summary>
    public string? AvatarPath { get; private set; }

    /// <summary>
    /// The size of the files TDLib keeps on this computer, or null when it
    /// can't be asked.
    /// </summary>
    public async Task<long?> CacheSizeAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (Auth?.Client is not { } client)
            {
                return null;
            }

            var statistics = await client.SendAsync(
                new TdApi.GetStorageStatisticsFast(),
                cancellationToken).ConfigureAwait(false);

            return statistics.FilesSize;
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or TdlibException) // stopping, or the account is gone
        {
            return null;
        }
    }

    /// <summary>
    /// Removes every file TDLib keeps on this computer. True when it's done;
    /// false when it couldn't be.
    /// </summary>
    public async Task<bool> ClearCacheAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            if (Auth?.Client is not { } client)
            {
                return false;
            }

            await client.SendAsync(
                new TdApi.OptimizeStorage
                {
                    Size = 0,
                    Ttl = 0,
                    Count = 0,
                    ImmunityDelay = 0,
                    FileTypes = [],
                    ChatIds = [],
                    ExcludeChatIds = [],
                    ReturnDeletedFileStatistics = false,
                    ChatLimit = 0,
                },
                cancellationToken).ConfigureAwait(false);

            return true;
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or TdlibException) // stopping, or the account is gone
        {
            return false;
        }
    }

    /// <summary>The storage channel as the app reads it, once there is one.</summary>
    public IChannelReader? Channel { get; private set; }

    /// <summary>The channel's thumbnails, once there is a channel.</summary>
    public TelegramPreviews? Previews { get; private set; }

    /// <summary>Whether the account can delete in the channel. False while there is no channel.</summary>
    public bool ChannelDeletable { get; private set; }

    /// <summary>Deletes the given items from the channel.</summary>
    /// <returns>What happened; null when there is no channel, or the service was disposed mid-pass.</returns>
    public async Task<ChannelDeleteReport?> DeleteFromChannelAsync(
        IReadOnlyList<string> ids,
        IProgress<int>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ids);

        if (_deleter is not { } deleter || ChatId is not { } chatId)
        {
            return null;
        }

        try
        {
            return await deleter.DeleteAsync(
                chatId, ids, progress, cancellationToken).ConfigureAwait(false);
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Opens a file message in the channel as a stream. Null when it can't be.</summary>
    /// <remarks>The caller disposes the stream.</remarks>
    public async Task<Stream?> OpenStreamAsync(
        long messageId, CancellationToken cancellationToken = default)
    {
        if (Auth is not { } auth || ChatId is not { } chatId)
        {
            return null;
        }

        TelegramClient client;

        try
        {
            client = auth.Client;
        }
        catch (InvalidOperationException)
        {
            return null;
        }

        return await TelegramFileStream.OpenAsync(
            client, chatId, messageId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Starts the connection loop; a second call doesn't start another.
    /// </summary>
    /// <remarks>
    /// The task of the connection loop, or a completed one when there is no loop.
    /// </remarks>
    public Task StartAsync()
    {
        // Interlocked.Exchange makes the check and the claim one step, so two racing callers can't
        // both start a loop; the loser returns the winner's task, or a completed one if it hasn't
        // been stored yet.
        if (Interlocked.Exchange(ref _started, 1) != 0)
        {
            return _running ?? Task.CompletedTask; // already started
        }

        return _running = RunLoopAsync(_stopping.Token);
    }

    /// <summary>Lets a failed connection loop begin again.</summary>
    public void Retry()
    {
        try
        {
            _retry.Release();
        }
        catch (SemaphoreFullException)
        {
            // A retry is already pending; one is the same as two.
        }
    }

    /// <summary>
    /// Logs the account out. The running client stays, and asks for a sign-in again.
    /// </summary>
    /// <returns>Null when it went through; otherwise why it didn't, in words.</returns>
    public async Task<string?> SignOutAsync(CancellationToken cancellationToken = default)
    {
        if (Auth is not { } auth)
        {
            return Strings.Of(Text.NotConnectedToTelegram);
        }

        try
        {
            await auth.LogOutAsync(cancellationToken).ConfigureAwait(false);

            return null;
        }
        catch (Exception exception) when (
            exception is InvalidOperationException or TdlibException) // stopping, or Telegram refused
        {
            return AuthMessages.Explain(exception);
        }
    }

    /// <summary>Asks again which channel is the storage channel.</summary>
    public void AskForChannelAgain()
    {
        try
        {
            _rechoose.Release();
        }
        catch (SemaphoreFullException)
        {
            // The question is already asked again; one ask is the same as two.
        }
    }

    private static TelegramAuthOptions OptionsFor(string? session)
    {
        if (session is not null)
        {
            return new TelegramAuthOptions
            {
                DatabaseDirectory = Path.Combine(session, "tdlib"),
                FilesDirectory = Path.Combine(session, "cache"),
                EncryptionKeyFile = Path.Combine(session, "tdlib.key"),
            };
        }

        return new TelegramAuthOptions();
    }

    /// <summary>
    /// The loop, until stopped: runs a client, reports what made it fail,
    /// and waits for <see cref="Retry"/> before the next one.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await RunClientAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break; // asked to stop
            }
            catch (Exception exception)
            {
                Report(exception.Message, false);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                break; // stopped while the client was ending
            }

            try
            {
                await _retry.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break; // asked to stop while waiting
            }
        }
    }

    /// <summary>
    /// One client: build it, start the sign-in, run a session each time the
    /// sign-in is ready, then tear the client down.
    /// </summary>
    private async Task RunClientAsync(CancellationToken cancellationToken)
    {
        Report(() => Strings.Of(Text.Connecting), true);

        var auth = new TelegramAuth(_options);

        Auth = auth;

        // The observer records the state for SignedIn before it raises the event, so handlers that
        // read SignedIn see the new state.
        using var observing = auth.Observe(state => { _authState = state; AuthStateChanged?.Invoke(this, state); });

        try
        {
            await auth.StartAsync(cancellationToken).ConfigureAwait(false);

            // Each pass is one session; when the sign-in leaves Ready the session ends and this
            // waits for it to be ready again, so a sign-out followed by a new sign-in reuses the
            // same client.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!await WaitForReadyAsync(auth, cancellationToken).ConfigureAwait(false))
                {
                    return; // the sign-in failed
                }

                await RunSessionAsync(auth, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // Auth and the state are cleared before the client is disposed, so callers such as
            // CacheSizeAsync find no client rather than one being torn down.
            Auth = null;
            _authState = null;

            await auth.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Until the sign-in is settled: true when it is ready, false when it failed.
    /// </summary>
    private static async Task<bool> WaitForReadyAsync(TelegramAuth auth, CancellationToken cancellationToken)
    {
        // Continuations run asynchronously so the awaiting loop doesn't resume inside the auth
        // observer's callback.
        var settled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        using var watching = auth.Observe(state =>
        {
            _ = state switch
            {
                AuthState.Ready => settled.TrySetResult(true),

                AuthState.Failed => settled.TrySetResult(false),

                _ => false,
            };
        });

        // Registered after the observer, so a state that settles the source first wins and
        // TrySetCanceled does nothing.
        using var release = cancellationToken.Register(() => settled.TrySetCanceled(cancellationToken));

        return await settled.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// One signed-in session: reads and watches the channel until the sign-in
    /// leaves the ready state or the loop is stopped, then clears what the
    /// session held.
    /// </summary>
    private async Task RunSessionAsync(TelegramAuth auth, CancellationToken cancellationToken)
    {
        using var session = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        using var watching = auth.Observe(state =>
        {
            if (state is AuthState.Ready)
            {
                return;
            }

            try
            {
                // Any state other than Ready ends the session. CancelAsync isn't awaited because
                // this runs inside the auth callback; ObjectDisposedException covers a state
                // change that arrives after the session has been disposed.
                _ = session.CancelAsync();
            }
            catch (ObjectDisposedException)
            {
                // the session is over already
            }
        });

        try
        {
            await ReadChannelAsync(auth, session.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // the session ended
        }
        catch (TdlibException exception)
        {
            Report(() => AuthMessages.Explain(exception), false);

            // A TDLib failure holds the session open, with its message on show, until the sign-in
            // changes or the loop stops; returning would end the session and begin another
            // straight away.
            await UntilCancelledAsync(session.Token).ConfigureAwait(false);
        }
        finally
        {
            // Runs on every exit from the session, so nothing from one account stays behind when
            // the next one signs in.
            await StopSessionAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Describes the account, opens its library, finds the channel, reads it,
    /// and watches it until the session stops.
    /// </summary>
    private async Task ReadChannelAsync(TelegramAuth auth, CancellationToken cancellationToken)
    {
        var client = auth.Client;

        await DescribeAccountAsync(client, cancellationToken).ConfigureAwait(false);

        if (AccountId is not { } accountId)
        {
            Report(() => Strings.Of(Text.AccountNotNamed), false);
            // Without an id no library can be opened, so the session idles until it ends instead
            // of ending and starting again at once.
            await UntilCancelledAsync(cancellationToken).ConfigureAwait(false);

            return;
        }

        if (await _useAccount(accountId).ConfigureAwait(false) is not { } owner)
        {
            await UntilCancelledAsync(cancellationToken).ConfigureAwait(false);

            return;
        }

        var db = owner.Database;

        // Until a channel is found or chosen, wait for the question to be asked again.
        long chat;

        while (true)
        {
            if (await ResolveChannelAsync(client, db, cancellationToken).ConfigureAwait(false)
                is { } found)
            {
                chat = found;
                break;
            }

            // Set before SayAgain so that anything listening to the status sees the flag already
            // raised.
            AwaitingChannelChoice = true;
            SayAgain();

            try
            {
                // Cancellation from the session leaves through here as OperationCanceledException;
                // the finally still clears AwaitingChannelChoice.
                await _rechoose.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                AwaitingChannelChoice = false;
            }
        }

        ChatId = chat;
        Channel = new TelegramChannelReader(client, chat);
        Previews = new(client, chat, owner.Previews);

        _reader = new(client, db.Media, db.Settings, db.Deletions);
        _deleter = new(client, db.Media, db.Deletions);
        ChannelDeletable = await _deleter.CanDeleteAsync(chat, cancellationToken).ConfigureAwait(false);
        Report(() => ChannelRead.Reading, true);

        var read = await _reader.ReadAsync(
            chat,
            false,
            new ReadTicker(this),
            cancellationToken).ConfigureAwait(false);

        Report(() => ChannelRead.Outcome(read), false);

        // Only a read that changed something tells the library, so an unchanged channel doesn't
        // trigger a refresh.
        if (read.Added > 0 || read.Linked > 0 || read.Vanished > 0)
        {
            LibraryChanged?.Invoke(this, EventArgs.Empty);
        }

        _watcher = new(client, _reader, db.Media);
        // Stored in _watching so StopSessionAsync can wait for it even if this method is left by
        // cancellation.
        _watching = WatchAsync(chat, cancellationToken);

        await _watching.ConfigureAwait(false);
    }

    /// <summary>
    /// Watches the channel until the session stops, polling the watcher's
    /// counters alongside.
    /// </summary>
    private async Task WatchAsync(long chatId, CancellationToken cancellationToken)
    {
        if (_watcher is not { } watcher)
        {
            return;
        }

        // The poller is started before the watcher and awaited in the finally, so it always ends
        // with the watch and its cancellation is swallowed inside PollAsync.
        var poller = PollAsync(cancellationToken);

        try
        {
            await watcher.WatchAsync(chatId, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // the session ended
        }
        finally
        {
            await poller.ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Clears everything the session held: the channel, the account, the
    /// watching task, and the reader.
    /// </summary>
    private async Task StopSessionAsync()
    {
        Channel = null;
        Previews = null;
        ChatId = null;
        _deleter = null;
        ChannelDeletable = false;
        AwaitingChannelChoice = false;
        AccountId = null;
        Account = null;
        Phone = null;
        Username = null;
        IsPremium = null;
        AvatarPath = null;

        // The field is cleared before the await, so a second stop doesn't wait on the same task.
        if (_watching is { } watching)
        {
            _watching = null;

            try
            {
                await watching.ConfigureAwait(false);
            }
            catch (Exception exception) when (
                exception is OperationCanceledException or TdlibException)
            {
                // gone with the session
            }
        }

        _watcher = null;

        if (_reader is { } reader)
        {
            _reader = null;

            try
            {
                // CancellationToken.None, because the session's token has usually been cancelled
                // by now and the reader still has to be closed.
                await reader.CloseAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception exception) when (
                exception is TdlibException or InvalidOperationException)
            {
                // TDLib wouldn't close it down: the session ends either way.
            }
        }
    }

    /// <summary>
    /// Every 250 ms, raises <see cref="LibraryChanged"/> when the watcher's
    /// counters have moved since the last tick.
    /// </summary>
    private async Task PollAsync(CancellationToken cancellationToken)
    {
        // The starting counts are taken as the baseline, so only changes after the watch begins
        // raise LibraryChanged.
        var last = (Recorded: _watcher?.Recorded ?? 0, Unlinked: _watcher?.Unlinked ?? 0);

        try
        {
            using var ticks = new PeriodicTimer(TimeSpan.FromMilliseconds(250));

            while (await ticks.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                var tick = (Recorded: _watcher?.Recorded ?? 0, Unlinked: _watcher?.Unlinked ?? 0);

                // Tuples compare by value; a change in either count raises one event for the tick,
                // so a burst of messages within 250 ms raises a single event.
                if (tick != last)
                {
                    last = tick;
                    LibraryChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // this session ended
        }
    }

    /// <summary>
    /// Describes the account; a failure that isn't a flood wait is tried once
    /// more after a short pause.
    /// </summary>
    private async Task DescribeAccountAsync(
        TelegramClient client, CancellationToken cancellationToken)
    {
        var failure = await TryDescribeAccountAsync(client, cancellationToken).ConfigureAwait(false);

        if (failure is null)
        {
            return;
        }

        // A flood wait isn't retried after two seconds, since the server has asked for a longer
        // pause; AccountId stays null and the session idles.
        if (FloodWait.SecondsOf(failure).HasValue)
        {
            return;
        }

        await Task.Delay(GetMeRetryDelay, cancellationToken).ConfigureAwait(false);
        await TryDescribeAccountAsync(client, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>One GetMe, and the account's identity taken from it; null when it went through, the failure otherwise.</summary>
    private async Task<TdlibException?> TryDescribeAccountAsync(
        TelegramClient client, CancellationToken cancellationToken)
    {
        try
        {
            var me = await client.SendAsync(
                new TdApi.GetMe(),
                cancellationToken).ConfigureAwait(false);

            string?[] identifier = [me.FirstName, me.LastName];
            // Blank name parts are dropped, so a first name alone gives "Ann" and not "Ann " with
            // a trailing space.
            var account = string.Join(' ', identifier.Where(static part => !string.IsNullOrWhiteSpace(part)));

            AccountId = me.Id;
            Account = string.IsNullOrWhiteSpace(account) ? me.PhoneNumber : account;
            Phone = me.PhoneNumber;
            Username = me.Usernames?.ActiveUsernames?.FirstOrDefault(static handle => !string.IsNullOrWhiteSpace(handle));
            IsPremium = me.IsPremium;

            AvatarPath = await AvatarOfAsync(client, me, cancellationToken).ConfigureAwait(false);

            return null;
        }
        catch (TdlibException exception)
        {
            // Identity fields are cleared on failure so a half-described account never stays
            // around from an earlier try.
            AccountId = null;
            Account = null;
            Phone = null;
            Username = null;
            IsPremium = null;
            AvatarPath = null;

            return exception;
        }
    }

    private static async Task<string?> AvatarOfAsync(
        TelegramClient client, TdApi.User me, CancellationToken cancellationToken)
    {
        if (me.ProfilePhoto?.Small is not { } small)
            return null;

        // A picture that is already on disk is used without asking TDLib to download it.
        if (PathIfCached(small) is { } cached)
            return cached;

        try
        {
            // Synchronous with Limit 0 waits for the whole file before it returns, so the path
            // that comes back is complete or missing.
            var file = await client.SendAsync(
                new TdApi.DownloadFile
                {
                    FileId = small.Id,
                    Priority = 1,
                    Offset = 0,
                    Limit = 0,
                    Synchronous = true,
                },
                cancellationToken).ConfigureAwait(false);

            return PathIfCached(file);
        }
        catch (TdlibException)
        {
            // no picture then
            return null;
        }
    }

    /// <summary>The local path of a fully downloaded file that exists on disk; null otherwise.</summary>
    internal static string? PathIfCached(TdApi.File file)
    {
        if (file.Local is { IsDownloadingCompleted: true, Path: { Length: > 0 } path } && File.Exists(path))
        {
            return path;
        }

        return null;
    }

    /// <summary>
    /// The storage channel: the remembered one while Telegram still knows it,
    /// otherwise the single unmistakable candidate, otherwise the one chosen
    /// from the candidates; null when there is none.
    /// </summary>
    private async Task<long?> ResolveChannelAsync(
        TelegramClient client,
        GalvabexDatabase db,
        CancellationToken cancellationToken)
    {
        if (await db.Settings.GetInt64Async(ChannelKey, cancellationToken).ConfigureAwait(false)
             is { } chosen)
        {
            if (await RefusalForAsync(client, chosen, cancellationToken).ConfigureAwait(false)
                 is not { } contradiction)
            {
                return chosen;
            }

            // Only a refusal that means the channel is gone makes us forget it
            // and search again; any other is thrown.
            if (!ChannelRecovery.ForgetsTheChannel(contradiction))
            {
                throw contradiction;
            }

            Report(AuthMessages.Explain(contradiction), true);
            // The remembered channel is forgotten before the search, so a crash during the search
            // doesn't bring the dead id back.
            await db.Settings.RemoveAsync(ChannelKey, cancellationToken).ConfigureAwait(false);
        }

        Report(() => ChannelSearch.Looking, true);

        var candidates = await new StorageChannelFinder(client).FindAsync(
            new SearchTicker(this),
            true,
            cancellationToken).ConfigureAwait(false);

        // A single unmistakable candidate is taken without asking.
        if (candidates is [{ IsUnmistakable: true } sure])
        {
            await db.Settings.SetInt64Async(ChannelKey, sure.ChatId, cancellationToken).ConfigureAwait(false);

            return sure.ChatId;
        }

        Report(() => ChannelSearch.Outcome(candidates.Count, false));

        // With no candidates there is nothing to choose, so the chooser isn't asked; the caller
        // waits for an ask again.
        if (candidates.Count == 0)
        {
            return null;
        }

        var chosenCandidate = await _choose(candidates).ConfigureAwait(false);

        if (chosenCandidate is null)
        {
            Report(() => ChannelSearch.Outcome(candidates.Count, true));

            return null;
        }

        await db.Settings.SetInt64Async(ChannelKey, chosenCandidate.ChatId, cancellationToken).ConfigureAwait(false);

        return chosenCandidate.ChatId;
    }

    /// <summary>What asking for this channel says: null when Telegram still knows it, and the refusal otherwise.</summary>
    private static async Task<TdlibException?> RefusalForAsync(
        TelegramClient client, long chatId, CancellationToken cancellationToken)
    {
        try
        {
            await client.SendAsync(new TdApi.GetChat { ChatId = chatId }, cancellationToken).ConfigureAwait(false);
            return null;
        }
        catch (TdlibException exception)
        {
            return exception;
        }
    }

    /// <summary>Completes when the token is cancelled, without throwing.</summary>
    private static async Task UntilCancelledAsync(CancellationToken cancellationToken)
    {
        var idle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        // The check after registering covers a token that was cancelled before Register;
        // TrySetResult makes completing twice harmless.
        using var reacts = cancellationToken.Register(() => idle.TrySetResult());

        if (cancellationToken.IsCancellationRequested)
        {
            idle.TrySetResult();
        }

        await idle.Task.ConfigureAwait(false);
    }

    /// <summary>Publishes the current status again, freshly worded when it can be.</summary>
    public void SayAgain()
    {
        var again = _saying;

        // With no rewording function, the last fixed status is published again; before any report
        // _status is null.
        Publish(again is null ? _status.GetValueOrDefault() : again(), _saying);
    }

    private void Report(string text, bool working)
    {
        Publish(new SyncStatus(text, working), null);
    }

    private void Report(SyncStatus status)
    {
        Publish(status, null);
    }

    private void Report(Func<string> say, bool working)
    {
        // The same function is kept, so SayAgain can word the status afresh, for example after the
        // language has changed.
        Publish(new SyncStatus(say(), working), () => new SyncStatus(say(), working));
    }

    private void Report(Func<SyncStatus> say)
    {
        Publish(say(), say);
    }

    private void Publish(SyncStatus status, Func<SyncStatus>? again)
    {
        _saying = again;
        _status = status;
        StatusChanged?.Invoke(this, status);
    }

    /// <summary>Stops the connection loop, waits for it to end, and releases what it used.</summary>
    public async ValueTask DisposeAsync()
    {
        // Cancelling ends the loop, which tears the client down; the semaphores are disposed only
        // after the loop has finished, so no wait uses them once disposed.
        await _stopping.CancelAsync().ConfigureAwait(false);

        if (_running is { } running)
        {
            try
            {
                await running.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // stopped
            }
        }

        _stopping.Dispose();
        _retry.Dispose();
        _rechoose.Dispose();
    }

    /// <summary>
    /// Shows the channel search's progress while it runs, no more often than
    /// <see cref="ChannelSearch.Worth"/> allows.
    /// </summary>
    private sealed class SearchTicker(SyncService sync) : IProgress<StorageChannelFinder.SearchReport>
    {
        private string _shown = ChannelSearch.Looking;

        private long _at = Environment.TickCount64;

        public void Report(StorageChannelFinder.SearchReport value)
        {
            if (value is null)
            {
                return;
            }

            var text = ChannelSearch.Progress(
                value.ChatsSeen, value.ChannelsExamined, value.ChatsToSee);

            // TickCount64 doesn't wrap, so the gap now - _at never goes negative.
            var now = Environment.TickCount64;

            if (!ChannelSearch.Worth(text, _shown, TimeSpan.FromMilliseconds(now - _at)))
            {
                return;
            }

            _shown = text;
            _at = now;
            sync.Report(text, true);
        }
    }

    /// <summary>
    /// Shows the channel read's progress while it runs, no more often than
    /// <see cref="ChannelSearch.Worth"/> allows.
    /// </summary>
    private sealed class ReadTicker(SyncService sync) : IProgress<int>
    {
        private string _shown = ChannelRead.Reading;

        private long _at = Environment.TickCount64;

        public void Report(int value)
        {
            var text = ChannelRead.Progress(value);

            var now = Environment.TickCount64;

            // The read progress uses the search's throttle rule, so both show progress at the same
            // pace.
            if (!ChannelSearch.Worth(text, _shown, TimeSpan.FromMilliseconds(now - _at)))
            {
                return;
            }

            _shown = text;
            _at = now;
            sync.Report(text, true);
        }
    }
}
