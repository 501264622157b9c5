using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TdLib;
using static TdLib.TdApi;
using System.Linq;
using Object = TdLib.TdApi.Object;

namespace Galvabex.Telegram;

/// <summary>
/// A TDLib session: every response is dispatched by its <c>@extra</c> tag rather than by the
/// order it arrived in, and everything else is published as an update.
/// </summary>
/// <remarks>
/// TDLib delivers answers and updates through the same <c>td_receive</c> queue. A dedicated thread
/// reads that queue into an in-memory channel, and a dispatcher routes each message either to the
/// request waiting for its tag or to the update subscribers.
/// </remarks>
public sealed partial class TelegramClient : IDisposable
{
    /// <summary>
    /// Bounds each native receive call, and so how quickly the receive loop notices shutdown.
    /// </summary>
    private const double DefaultReceiveTimeoutSeconds = 1.0;

    private static readonly JsonSerializerSettings SerializerSettings = new()
    {
        // Null fields are left out of the request.
        NullValueHandling = NullValueHandling.Ignore,
    };

    private readonly ITdJsonClient _json;
    private readonly Converter _converter = new();
    private readonly Channel<string> _inbox;
    private readonly ConcurrentDictionary<string, PendingRequest> _pending = new(StringComparer.Ordinal);
    private readonly Thread _receiverThread;
    private readonly Task _dispatcher;
    private readonly UpdateBroadcaster _updates = new();
    private readonly CancellationTokenSource _shutdown = new();
    private readonly double _receiveTimeoutSeconds;
    private readonly TaskCompletionSource _closed = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Incremented atomically, so tags are unique for the life of the client and start at "1".
    /// </summary>
    private long _nextExtra;
    private long _unmatchedResponses;
    private long _unreadableMessages;
    private int _disposed;
    private Exception? _receiverFault;
    private string? _closeExtra;

    /// <summary>
    /// How long <see cref="Dispose"/> waits for TDLib to confirm its own shutdown.
    /// </summary>
    public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromSeconds(5);

    public TelegramClient()
        : this(new TdJsonClient())
    {
    }

    internal TelegramClient(ITdJsonClient json, double receiveTimeoutSeconds = DefaultReceiveTimeoutSeconds)
    {
        _json = json ?? throw new ArgumentNullException(nameof(json));
        _receiveTimeoutSeconds = receiveTimeoutSeconds;

        // Unbounded so the receive thread never waits on the dispatcher.
        _inbox = Channel.CreateUnbounded<string>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = true,
            // Keeps the dispatcher's continuations off the receive thread.
            AllowSynchronousContinuations = false,
        });

        // The dispatcher starts before the receive thread, so nothing the thread writes sits
        // unread for long.
        _dispatcher = Task.Run(DispatchLoopAsync);
        _receiverThread = new Thread(ReceiveLoop)
        {
            IsBackground = true,
            Name = "tdlib-receive",
        };
        _receiverThread.Start();
    }

    /// <summary>Messages that arrived without a pending request to answer them.</summary>
    public long UnmatchedResponses => Interlocked.Read(ref _unmatchedResponses);

    /// <summary>Messages that could not be deserialized at all.</summary>
    public long UnreadableMessages => Interlocked.Read(ref _unreadableMessages);

    /// <summary>Updates that a live subscriber did not receive because its queue was full.</summary>
    public long DroppedUpdates => _updates.Dropped;

    internal int SubscriberCount => _updates.SubscriberCount;

    /// <summary>
    /// Runs a TDLib function synchronously — <c>td_execute</c>. Only functions TDLib can execute
    /// synchronously work here; everything else has to go through <see cref="SendAsync{T}"/>.
    /// </summary>
    public static T Execute<T>(Function<T> query)
        where T : Object
    {
        ArgumentNullException.ThrowIfNull(query);

        // TDLib answers an empty string for functions that have no synchronous form.
        var answer = TdJsonClient.GlobalExecute(JsonConvert.SerializeObject(query, SerializerSettings));
        if (string.IsNullOrEmpty(answer))
        {
            throw new InvalidOperationException(
                $"TDLib has no synchronous form of {query.GetType().Name}; use SendAsync instead.");
        }

        return Unwrap<T>(JsonConvert.DeserializeObject<Object>(answer, new JsonConverter[] { new Converter() })
            ?? throw new InvalidOperationException("TDLib returned an empty answer."));
    }

    /// <summary>
    /// Sends one query and waits for the answer <b>with its own</b> <c>@extra</c> tag.
    /// </summary>
    public async Task<T> SendAsync<T>(Function<T> query, CancellationToken cancellationToken = default)
        where T : Object
    {
        ArgumentNullException.ThrowIfNull(query);
        // Checked again after registering, because Dispose can run between this check and the
        // registration.
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        cancellationToken.ThrowIfCancellationRequested();

        var extra = NextExtra();
        var payload = Serialize(query, extra);
        var pending = new PendingRequest();
        // Registered before Send so that an answer arriving immediately always finds its entry.
        _pending[extra] = pending;

        // A request recorded after the receive loop stopped or the client was disposed would never
        // be answered, so it is taken back out at once.
        var fault = Volatile.Read(ref _receiverFault);
        if (fault is not null || Volatile.Read(ref _disposed) != 0)
        {
            _pending.TryRemove(extra, out _);
            throw fault is null
                ? new ObjectDisposedException(nameof(TelegramClient))
                : new InvalidOperationException("The TDLib receive loop has stopped; the client has to be replaced.", fault);
        }

        // Cancellation removes the entry first; an answer arriving later is then counted as
        // unmatched instead of completing a cancelled task.
        var registration = cancellationToken.Register(() =>
        {
            if (_pending.TryRemove(extra, out var abandoned))
            {
                abandoned.Cancel(cancellationToken);
            }
        });

        try
        {
            _json.Send(payload);
            var answer = await pending.Task.ConfigureAwait(false);
            return Unwrap<T>(answer);
        }
        finally
        {
            // Removes the entry on every exit path, including when Send throws, so failed sends
            // leave nothing behind.
            _pending.TryRemove(extra, out _);
            registration.Unregister();
        }
    }

    /// <summary>The answer as the type asked for; TDLib's error becomes a <see cref="TdlibException"/>.</summary>
    internal static T Unwrap<T>(Object answer)
        where T : Object
    {
        return answer switch
        {
            Error error => throw new TdlibException(error.Code, error.Message),
            T expected => expected,
            _ => throw new InvalidOperationException(
                $"TDLib answered {answer.GetType().Name} where {typeof(T).Name} was expected."),
        };
    }

    /// <summary>Updates for as long as the caller keeps enumerating; the subscription ends when the enumeration ends.</summary>
    public IAsyncEnumerable<Update> Updates(CancellationToken cancellationToken = default)
    {
        return _updates.Subscribe(cancellationToken);
    }

    public void Dispose()
    {
        // Only the first call does any work; later and concurrent calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // Must run while the receive loop is still running, because the closed state reaches the
        // client only through it.
        TryCloseGracefully();

        _shutdown.Cancel();
        // The receive loop is blocked inside td_receive with its own short timeout, so this join is
        // bounded by that timeout.
        var receiverExited = _receiverThread.Join(CloseTimeout + TimeSpan.FromSeconds(2));
        // Completing the inbox lets the dispatcher's read loop end even when the receive thread
        // has not exited in time.
        _inbox.Writer.TryComplete();

        try
        {
            // Only waits a bounded time; a dispatcher still running afterwards is not awaited
            // further.
            _dispatcher.Wait(CloseTimeout);
        }
        catch (AggregateException)
        {
            // The dispatcher observed its own stopping conditions; nothing about it needs reporting separately.
        }

        // Anything still awaiting an answer must not be left waiting forever once reading has stopped.
        FailAllPending(Volatile.Read(ref _receiverFault) ?? new ObjectDisposedException(nameof(TelegramClient)));
        // Ends every update enumeration so subscribers do not wait forever after the client is
        // gone.
        _updates.Complete();

        // The native client is only released once the receive thread has left it.
        if (receiverExited)
        {
            // Skipped when the join timed out, because releasing the native client while the
            // thread may still be inside td_receive would be unsafe.
            _json.Dispose();
            _shutdown.Dispose();
        }
    }

    private static string Serialize(Object query, string extra)
    {
        // Serialized through a JObject so the @extra tag can be added without changing the TDLib
        // type.
        var json = JObject.Parse(JsonConvert.SerializeObject(query, SerializerSettings));
        json["@extra"] = extra;
        return json.ToString(Formatting.None);
    }

    /// <summary>
    /// Asks TDLib to shut down cleanly so the database is closed as TDLib intends. Best effort: a
    /// receiver that has already stopped, or a TDLib that never answers, just falls through.
    /// </summary>
    private void TryCloseGracefully()
    {
        // Without a running receiver the closed state can never arrive, so waiting would only cost
        // CloseTimeout.
        if (Volatile.Read(ref _receiverFault) is not null || _closed.Task.IsCompleted)
        {
            return;
        }

        var extra = NextExtra();
        // Recorded before sending, so the answer to Close is recognised and not counted as
        // unmatched.
        Volatile.Write(ref _closeExtra, extra);
        try
        {
            _json.Send(Serialize(new Close(), extra));
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (InvalidOperationException)
        {
            return;
        }

        // The wait ends early when Dispatch sees the closed authorization state, otherwise after
        // CloseTimeout.
        _closed.Task.Wait(CloseTimeout);
    }

    private string NextExtra()
    {
        return Interlocked.Increment(ref _nextExtra).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The only thread that calls TDLib's receive. It blocks in native code between calls, which is
    /// why this is a dedicated thread and not a pool thread.
    /// </summary>
    private void ReceiveLoop()
    {
        try
        {
            while (!_shutdown.IsCancellationRequested)
            {
                // Returns null when nothing arrived within the timeout, which lets the loop check
                // for shutdown.
                var message = _json.Receive(_receiveTimeoutSeconds);
                if (message is not null)
                {
                    // With an unbounded channel this write only fails once the channel is
                    // completed, and then the message is no longer needed.
                    _inbox.Writer.TryWrite(message);
                }
            }
        }
        catch (Exception exception)
        {
            // Recorded so that later sends and pending requests fail with the cause instead of a
            // plain disposal error.
            Volatile.Write(ref _receiverFault, exception);
        }
        finally
        {
            // Completing the inbox ends the dispatch loop, which then fails every pending request.
            _inbox.Writer.TryComplete();
        }
    }

    private async Task DispatchLoopAsync()
    {
        try
        {
            await foreach (var message in _inbox.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                Object? deserialized;
                try
                {
                    // A message that cannot be parsed is only counted, so one bad message does not
                    // stop dispatching.
                    deserialized = JsonConvert.DeserializeObject<Object>(message, new JsonConverter[] { _converter });
                }
                catch (JsonException)
                {
                    Interlocked.Increment(ref _unreadableMessages);
                    continue;
                }

                if (deserialized is null)
                {
                    Interlocked.Increment(ref _unreadableMessages);
                    continue;
                }

                Dispatch(deserialized);
            }
        }
        finally
        {
            // However this read loop ends — faulted, cancelled or disposed — nothing may be left
            // waiting for an answer that can no longer arrive.
            FailAllPending(Volatile.Read(ref _receiverFault) ?? new ObjectDisposedException(nameof(TelegramClient)));
            _updates.Complete();
        }
    }

    private void FailAllPending(Exception reason)
    {
        foreach (var extra in _pending.Keys)
        {
            // TryRemove guards against a request that completes or is cancelled while this loop
            // runs; each request is settled only once.
            if (_pending.TryRemove(extra, out var pending))
            {
                pending.Abandon(reason);
            }
        }
    }

    private void Dispatch(Object message)
    {
        var extra = message.Extra;
        if (!string.IsNullOrEmpty(extra))
        {
            // TryRemove makes sure that only one of answer, cancellation or failure settles a
            // request.
            if (_pending.TryRemove(extra, out var pending))
            {
                pending.Complete(message);
            }
            else if (!string.Equals(extra, Volatile.Read(ref _closeExtra), StringComparison.Ordinal))
            {
                // An answer nobody is waiting for — typically one whose caller was cancelled while
                // it was already in flight. Not an error, but not silently discarded either.
                Interlocked.Increment(ref _unmatchedResponses);
            }

            return;
        }

        // Messages without a tag are expected to be updates.
        if (message is not Update update)
        {
            // Counted rather than thrown, so a message without a tag that is not an update cannot
            // stop dispatching.
            Interlocked.Increment(ref _unmatchedResponses);
            return;
        }

        // The closed state confirms the shutdown that TryCloseGracefully waits for.
        if (update is Update.UpdateAuthorizationState { AuthorizationState: AuthorizationState.AuthorizationStateClosed })
        {
            _closed.TrySetResult();
        }

        _updates.Publish(update);
    }

    /// <summary>A query awaiting its answer, tagged so the receive loop can route the one message it wants.</summary>
    private sealed class PendingRequest
    {
        /// <summary>
        /// Asynchronous continuations keep callers' code off the dispatcher, which would otherwise
        /// stall routing.
        /// </summary>
        private readonly TaskCompletionSource<Object> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task<Object> Task => _completion.Task;

        public void Complete(Object result) => _completion.TrySetResult(result);

        public void Cancel(CancellationToken cancellationToken) => _completion.TrySetCanceled(cancellationToken);

        public void Abandon(Exception reason) => _completion.TrySetException(reason);
    }
}
