using Galvabex.Telegram;
using Galvabex.Tests.Data;

namespace Galvabex.Tests.Telegram;

/// <summary>
/// A stand-in Telegram world in a temporary folder (GALVABEX_TELEGRAM_STANDIN names it while this
/// lives) and the sign-ins made on it. Tests that use it carry [Collection("TelegramStandIn")].
/// </summary>
internal sealed class TelegramStandIn : IAsyncDisposable
{
    public const string Phone = "+44 7700 900123";
    public const string Code = "24680";

    /// <summary>How long a wait on the stand-in may take before the test fails; generous for a loaded machine.</summary>
    public static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

    private readonly List<TelegramAuth> _auths = [];
    private readonly TempFolder _root = new();

    /// <param name="settings">More lines of the world's account.txt, e.g. "password=...".</param>
    public TelegramStandIn(string settings = "")
    {
        World = Directory.CreateDirectory(Path.Combine(Root, "world")).FullName;
        File.WriteAllText(Path.Combine(World, "account.txt"), $"phone={Phone}\ncode={Code}\n{settings}");
        Environment.SetEnvironmentVariable("GALVABEX_TELEGRAM_STANDIN", World);
        ColdCache.Settle = TimeSpan.FromMilliseconds(10);
        // TelegramClient.Dispose waits on the pool for TDLib's closed state; on a machine of few
        // cores a pool that small is starved by it for a second at a time.
        ThreadPool.SetMinThreads(Math.Max(Environment.ProcessorCount, 16), Math.Max(Environment.ProcessorCount, 16));
    }

    public string Root => _root.Path;

    public string World { get; }

    public TelegramAuthOptions Options => new()
    {
        DatabaseDirectory = Path.Combine(Root, "tdlib"),
        FilesDirectory = Path.Combine(Root, "cache"),
        EncryptionKeyFile = Path.Combine(Root, "tdlib.key"),
        Credentials = TelegramCredentials.Of(12345, "made-up-hash"),
    };

    /// <summary>Puts a file in a channel (a sub-folder), written <paramref name="minutesAgo"/> minutes ago; returns its path.</summary>
    public string Post(string channel, string name, int minutesAgo = 0, int size = 3000)
    {
        var path = Path.Combine(Directory.CreateDirectory(Path.Combine(World, channel)).FullName, name);
        File.WriteAllBytes(path, [.. Enumerable.Range(0, size).Select(i => (byte)(i * 7 + name.Length))]);
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(-minutesAgo));
        return path;
    }

    /// <summary>A started TelegramAuth on this world, disposed with it.</summary>
    public async Task<TelegramAuth> StartAsync()
    {
        var auth = new TelegramAuth(Options);
        _auths.Add(auth);
        await auth.StartAsync();
        return auth;
    }

    /// <summary>A TelegramAuth signed in by phone number and code.</summary>
    public async Task<TelegramAuth> SignInAsync()
    {
        var auth = await StartAsync();
        using (auth.Observe(state => _ = AnswerAsync(auth, state)))
        {
            await WaitForAsync<AuthState.Ready>(auth);
        }
        return auth;
    }

    /// <summary>Answers a sign-in step as the sign-in page does: the number, the code, a name for a new account.</summary>
    public static Task AnswerAsync(TelegramAuth auth, AuthState state) => state switch
    {
        AuthState.WaitPhoneNumber => auth.SendPhoneNumberAsync(Phone),
        AuthState.WaitCode => auth.CheckCodeAsync(Code),
        AuthState.WaitRegistration => auth.RegisterAsync("Second", "Account"),
        _ => Task.CompletedTask,
    };

    /// <summary>The first state of kind <typeparamref name="T"/>, the current one included; a failure state fails the wait.</summary>
    public static async Task<T> WaitForAsync<T>(TelegramAuth auth) where T : AuthState
    {
        var seen = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (auth.Observe(state =>
               {
                   if (state is T wanted) seen.TrySetResult(wanted);
                   else if (state is AuthState.Failed failed) seen.TrySetException(new InvalidOperationException(failed.Message));
               }))
        {
            return await seen.Task.WaitAsync(Patience);
        }
    }

    /// <summary>Waits until <paramref name="done"/> holds, for at most <see cref="Patience"/>.</summary>
    public static async Task EventuallyAsync(Func<bool> done)
    {
        for (var deadline = DateTime.UtcNow + Patience; !done(); await Task.Delay(20))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The stand-in did not get there in time.");
        }
    }

    /// <summary>The storage channel of the signed-in account, as the finder names it.</summary>
    public static async Task<long> ChannelAsync(TelegramClient client) =>
        (await new StorageChannelFinder(client).FindAsync()).Single().ChatId;

    public async ValueTask DisposeAsync()
    {
        foreach (var auth in _auths)
        {
            await auth.DisposeAsync();
        }
        Environment.SetEnvironmentVariable("GALVABEX_TELEGRAM_STANDIN", null);
        _root.Dispose();
    }
}
