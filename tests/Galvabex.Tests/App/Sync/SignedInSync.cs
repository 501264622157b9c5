using System.Runtime.CompilerServices;
using Galvabex.App.Sync;
using Galvabex.Data;
using Galvabex.Telegram;
using Galvabex.Tests.Telegram;

namespace Galvabex.Tests.App.Sync;

/// <summary>
/// A SyncService on the Telegram stand-in, signed in by phone and code as the sign-in page answers,
/// with each account's library opened in its own folder under the stand-in's data root, as the
/// window opens it.
/// </summary>
internal sealed class SignedInSync : IAsyncDisposable
{
    private readonly List<GalvabexDatabase> _opened = [];
    private int _changes;

    private SignedInSync(TelegramStandIn world)
    {
        World = world;
        Sync = new SyncService(OpenAccountAsync, candidates => Task.FromResult<StorageChannelCandidate?>(candidates[0]), world.Root);
        Sync.AuthStateChanged += (_, state) =>
        {
            State = state;
            if (Answering) _ = TelegramStandIn.AnswerAsync(Sync.Auth!, state);
        };
        Sync.LibraryChanged += (_, _) => Interlocked.Increment(ref _changes);
    }

    public TelegramStandIn World { get; }

    public SyncService Sync { get; }

    /// <summary>Each library opened, in the order the accounts signed in.</summary>
    public IReadOnlyList<GalvabexDatabase> Libraries => _opened;

    /// <summary>The library of the account signed in last.</summary>
    public GalvabexDatabase Library => _opened[^1];

    public int Changes => Volatile.Read(ref _changes);

    /// <summary>The last sign-in state the sync reported.</summary>
    public AuthState? State { get; private set; }

    /// <summary>Whether a sign-in step is answered; when not, the sign-in waits where it is.</summary>
    public bool Answering { get; set; } = true;

    /// <summary>
    /// Starts the sync, signs in, and returns once the channel's first read has changed the library
    /// and the watcher listens beside the sign-in (a file posted before would go unseen).
    /// </summary>
    public static async Task<SignedInSync> StartAsync(TelegramStandIn world)
    {
        var signed = new SignedInSync(world);
        _ = signed.Sync.StartAsync();
        await TelegramStandIn.EventuallyAsync(() => signed.Changes > 0 && signed.Sync.Auth?.Client.SubscriberCount > 1);
        return signed;
    }

    private async Task<AccountLibrary?> OpenAccountAsync(long userId)
    {
        var paths = AccountStorage.For(World.Root, userId);
        var database = await GalvabexDatabase.OpenAsync(paths.Database);
        _opened.Add(database);
        return new AccountLibrary(database, paths.Previews);
    }

    public async ValueTask DisposeAsync()
    {
        await Sync.DisposeAsync();
        foreach (var database in _opened)
        {
            database.Dispose();
        }
    }

    /// <summary>
    /// SyncService resolves the api pair from the environment, once a process: made-up values go
    /// there before anything resolves it.
    /// </summary>
    [ModuleInitializer]
    internal static void MadeUpCredentials()
    {
        if (Environment.GetEnvironmentVariable(TelegramCredentials.ApiIdVariable) is null)
        {
            Environment.SetEnvironmentVariable(TelegramCredentials.ApiIdVariable, "12345");
            Environment.SetEnvironmentVariable(TelegramCredentials.ApiHashVariable, "made-up-hash");
        }
    }
}
