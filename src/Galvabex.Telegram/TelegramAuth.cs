using System.Collections.Concurrent;
using TdLib;
using TdLib.Bindings;
using TdApi = TdLib.TdApi;

namespace Galvabex.Telegram;

/**
 * The sign-in state machine a launcher drives to put a Telegram account behind this account type. An instance owns one
 * <see cref="TelegramClient"/> and is the whole interface a setup surface needs: <see cref="StartAsync"/>, <see cref="State"/> or
 * <see cref="Observe"/> to learn what to ask, then the method that answers the current state. No TDLib type crosses this boundary.
 *
 * TDLib drives the machine itself: it emits <c>updateAuthorizationState</c> whenever the application has to act, and <see cref="AuthState"/> is that answer
 * reduced to what a screen asks. The answers to send are the only thing the machine asks of the application.
 *
 * When the session ends - the account is logged out - the supervisor disposes the client and creates a new one rather than dying.
 */
public sealed class TelegramAuth : IAsyncDisposable
{
    readonly TelegramAuthOptions _options;
    readonly Func<TelegramClient> _clientFactory;

    readonly CancellationTokenSource _shutdown = new();
    /// <summary>
    /// Continuations run asynchronously, so StartAsync's caller does not resume inline on the
    /// supervisor's thread while it still holds work.
    /// </summary>
    readonly TaskCompletionSource _started = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Read and written only under _stateGate.
    /// </summary>
    readonly List<Action<AuthState>> _observers = [];
    readonly Lock _stateGate = new();
    readonly SemaphoreSlim _transitions = new(1, 1);

    TelegramClient? _client;
    Task? _supervisor;
    AuthState _state = new AuthState.Initializing();

    /// <summary>
    /// These flags are ints so Interlocked and Volatile can operate on them. Nonzero means set.
    /// </summary>
    int _parametersSent;
    int _restartRequested;
    CancellationTokenSource? _restartSignal;
    int _startCalled;
    int _disposed;

    public TelegramAuth(TelegramAuthOptions? options = null, Func<TelegramClient>? clientFactory = null)
    {
        _options = options ?? new TelegramAuthOptions();
        _clientFactory = clientFactory ?? (() => new TelegramClient());
    }

    public AuthState State { get { lock (_stateGate) return _state; } }

    /**
     * The running client once one exists. Every query the application makes of Telegram once it is signed in goes through this.
     */
    public TelegramClient Client
    {
        get
        {
            // This is null between sessions as well as before start, so callers after a log-out
            // can briefly get this exception.
            lock (_stateGate) return _client ?? throw new InvalidOperationException(
                "The TDLib client is not started. Call StartAsync first; after a log-out there is also a short window while the replacement client is being created.");
        }
    }

    /**
     * Start TDLib and wait until it has reported in once.
     *
     * Returns when TDLib has <i>spoken</i>, not when the account is signed in. <c>setTdlibParameters</c> is sent when TDLib <i>reports</i> that it wants
     * parameters, which is the first thing a fresh client does, so nothing here waits on the machine advancing.
     */
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        // The exchange makes starting one-shot even when two threads call StartAsync at once.
        if (Interlocked.Exchange(ref _startCalled, 1) != 0)
        {
            throw new InvalidOperationException("TelegramAuth has already been started.");
        }

        _supervisor = Task.Run(() => SuperviseAsync(_shutdown.Token), CancellationToken.None);
        // The token only abandons this wait. The supervisor keeps running until DisposeAsync.
        await _started.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /**
     * Be told whenever <see cref="State"/> changes, beginning with the current value, on the thread that made the change.
     *
     * The handler must return quickly.
     */
    public IDisposable Observe(Action<AuthState> onState)
    {
        ArgumentNullException.ThrowIfNull(onState);
        lock (_stateGate)
        {
            // The initial call happens under the same lock Publish takes. No change can fall
            // between registering and seeing the current value. The handler blocks every publisher
            // while it runs, which is why it must return quickly. It is registered only once that
            // call returns, so a handler that throws there is not left behind with no handle.
            onState(_state);
            _observers.Add(onState);
        }
        return new Subscription(this, onState);
    }

    // ===========================================================================================================================
    // The answers. Each is legal only when State is the machine asking for it; calling one at any other time makes TDLib reply with an error status, which is
    // thrown to the caller rather than swallowed.
    // ===========================================================================================================================

    /** Answer <see cref="AuthState.WaitPhoneNumber"/>. */
    public Task SendPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.SetAuthenticationPhoneNumber { PhoneNumber = phoneNumber }, cancellationToken);

    /** Answer <see cref="AuthState.WaitCode"/> with the code Telegram delivered. */
    public Task CheckCodeAsync(string code, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.CheckAuthenticationCode { Code = code }, cancellationToken);

    /** Ask Telegram to send the code a different way. Only meaningful during <see cref="AuthState.WaitCode"/>. */
    public Task ResendCodeAsync(CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.ResendAuthenticationCode(), cancellationToken);

    /**
     * Sign in with a QR code instead of a phone number, by having an already-signed-in Telegram app scan it. The link to show arrives as
     * <see cref="AuthState.WaitOtherDeviceConfirmation"/>.
     */
    public Task RequestQrCodeAsync(CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.RequestQrCodeAuthentication { OtherUserIds = [] }, cancellationToken);

    /** Answer <see cref="AuthState.WaitPassword"/>. */
    public Task CheckPasswordAsync(string password, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.CheckAuthenticationPassword { Password = password }, cancellationToken);

    /** Send Telegram's recovery email for an account whose two-step password the holder forgot. Only legal when <see cref="AuthState.WaitPassword.HasRecoveryEmailAddress"/> is true. */
    public Task RequestPasswordRecoveryAsync(CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.RequestAuthenticationPasswordRecovery(), cancellationToken);

    /**
     * The recovery path itself: <paramref name="recoveryCode"/> is the code Telegram mailed to the account's recovery address. Only meaningful after
     * <see cref="RequestPasswordRecoveryAsync"/>.
     */
    public Task RecoverPasswordAsync(string recoveryCode, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.RecoverAuthenticationPassword
        {
            RecoveryCode = recoveryCode,
            NewPassword = "",
            NewHint = "",
        }, cancellationToken);

    /** Set the name of a new account. Only legal when <see cref="AuthState.WaitRegistration"/>. */
    public Task RegisterAsync(string firstName, string lastName, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.RegisterUser { FirstName = firstName, LastName = lastName, DisableNotification = false }, cancellationToken);

    /** Answer <see cref="AuthState.WaitEmailAddress"/>. */
    public Task SetEmailAddressAsync(string emailAddress, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.SetAuthenticationEmailAddress { EmailAddress = emailAddress }, cancellationToken);

    /**
     * The code Telegram mailed to the address given in <see cref="SetEmailAddressAsync"/>.
     */
    public Task CheckEmailCodeAsync(string code, CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.CheckAuthenticationEmailCode
        {
            Code = new TdApi.EmailAddressAuthentication.EmailAddressAuthenticationCode { Code = code },
        }, cancellationToken);

    /**
     * Log the account out and let the supervisor replace the client with a fresh one.
     */
    public Task LogOutAsync(CancellationToken cancellationToken = default) =>
        SendAsync(new TdApi.LogOut(), cancellationToken);

    /** Equivalent to <see cref="LogOutAsync"/>. TDLib has no cancel query at an authentication step, so asking to stop and asking to log out are the same request. */
    public Task CancelLoginAsync(CancellationToken cancellationToken = default) => LogOutAsync(cancellationToken);

    // ===========================================================================================================================

    public async ValueTask DisposeAsync()
    {
        // Dispose is idempotent: only the first call proceeds.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }
        await _shutdown.CancelAsync().ConfigureAwait(false);
        if (_supervisor is not null)
        {
            // Awaiting the supervisor first means the client is disposed before the tokens and the
            // semaphore that its loops still use are disposed.
            try { await _supervisor.ConfigureAwait(false); } catch (OperationCanceledException) { }
        }
        _shutdown.Dispose();
        // Exchanging with null detaches the signal, so a Closed state arriving late finds nothing
        // to cancel.
        Interlocked.Exchange(ref _restartSignal, null)?.Dispose();
        _transitions.Dispose();
    }

    /// <summary>
    /// This reads the same guard ApplyAsync checks, so it drops back to false after every log-out.
    /// </summary>
    internal bool ParametersGuardArmed => Volatile.Read(ref _parametersSent) != 0;

    /// <summary>
    /// Both LoggingOut and Closing read as LoggingOut. Closed never reaches this switch through
    /// ApplyAsync, because it is handled there before mapping.
    /// </summary>
    internal static AuthState Map(TdApi.AuthorizationState state) => state switch
    {
        TdApi.AuthorizationState.AuthorizationStateWaitPhoneNumber => new AuthState.WaitPhoneNumber(),
        TdApi.AuthorizationState.AuthorizationStateWaitCode wait => new AuthState.WaitCode(
            PhoneNumber: wait.CodeInfo?.PhoneNumber,
            Delivery: DeliveryOf(wait.CodeInfo?.Type),
            NextDelivery: wait.CodeInfo?.NextType is { } next ? DeliveryOf(next) : null,
            TimeoutSeconds: wait.CodeInfo?.Timeout ?? 0,
            CodeLength: LengthOf(wait.CodeInfo?.Type),
            Shape: ShapeOf(wait.CodeInfo?.Type),
            BeginsWith: BeginsWithOf(wait.CodeInfo?.Type)),
        TdApi.AuthorizationState.AuthorizationStateWaitPassword password =>
            // The hint and the recovery address both arrive blank rather than absent when the holder set neither, so each is folded to null here.
            new AuthState.WaitPassword(
                PasswordHint: NullIfEmpty(password.PasswordHint),
                HasRecoveryEmailAddress: password.HasRecoveryEmailAddress,
                RecoveryEmailAddressPattern: NullIfEmpty(password.RecoveryEmailAddressPattern)),
        TdApi.AuthorizationState.AuthorizationStateWaitRegistration registration => new AuthState.WaitRegistration(registration.TermsOfService?.Text?.Text),
        TdApi.AuthorizationState.AuthorizationStateWaitEmailAddress => new AuthState.WaitEmailAddress(),
        TdApi.AuthorizationState.AuthorizationStateWaitEmailCode wait => new AuthState.WaitEmailCode(wait.CodeInfo?.EmailAddressPattern),
        TdApi.AuthorizationState.AuthorizationStateWaitOtherDeviceConfirmation confirm => new AuthState.WaitOtherDeviceConfirmation(confirm.Link),
        TdApi.AuthorizationState.AuthorizationStateReady => new AuthState.Ready(),
        TdApi.AuthorizationState.AuthorizationStateLoggingOut => new AuthState.LoggingOut(),
        TdApi.AuthorizationState.AuthorizationStateClosing => new AuthState.LoggingOut(),
        // Initializing is this app's own name for everything in front of the machine proper.
        //
        // The premium wait is the exception: this account type has no payments surface, so a required purchase is a failure to report, not a state to
        // wait in.
        TdApi.AuthorizationState.AuthorizationStateWaitPremiumPurchase => new AuthState.Failed(
            "Telegram is asking for a Premium purchase before this number can sign in. This app cannot make that purchase - sign in to Telegram on your phone, buy Premium there, and then try again here."),
        TdApi.AuthorizationState.AuthorizationStateWaitTdlibParameters => new AuthState.Initializing(),
        TdApi.AuthorizationState.AuthorizationStateClosed => new AuthState.Initializing(),
        // A state this build was not written against becomes a reported failure rather than a crash.
        _ => new AuthState.Failed("Unhandled TDLib authorization state " + state.GetType().Name + ". This build of Galvabex is older than the TDLib it is running against."),
    };

    // --- code geometry ----------------------------------------------------------------------------------

    static CodeDelivery DeliveryOf(TdApi.AuthenticationCodeType type) => type switch
    {
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeTelegramMessage => CodeDelivery.TelegramApp,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSms => CodeDelivery.Sms,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsWord => CodeDelivery.Sms,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsPhrase => CodeDelivery.Sms,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFirebaseAndroid => CodeDelivery.Firebase,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFirebaseIos => CodeDelivery.Firebase,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeCall => CodeDelivery.Call,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFlashCall => CodeDelivery.MissedCall,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeMissedCall => CodeDelivery.MissedCall,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFragment => CodeDelivery.Fragment,
        _ => CodeDelivery.Other,
    };

    /// <summary>
    /// The result is 0 when there is no code info, or for SMS word and phrase codes, which carry no
    /// length here.
    /// </summary>
    static int LengthOf(TdApi.AuthenticationCodeType? type) => type switch
    {
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeTelegramMessage t => t.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSms s => s.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeCall c => c.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeMissedCall m => m.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFragment f => f.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFirebaseAndroid f => f.Length,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeFirebaseIos f => f.Length,
        _ => 0,
    };

    /// <summary>
    /// A missing type reads as Digits.
    /// </summary>
    static CodeShape ShapeOf(TdApi.AuthenticationCodeType? type) => type switch
    {
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsWord => CodeShape.Word,
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsPhrase => CodeShape.Phrase,
        _ => CodeShape.Digits,
    };

    /// <summary>
    /// This is null for every delivery except SMS word and phrase, and also when the hint is blank.
    /// </summary>
    static string? BeginsWithOf(TdApi.AuthenticationCodeType? type) => type switch
    {
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsWord w => NullIfEmpty(w.FirstLetter),
        TdApi.AuthenticationCodeType.AuthenticationCodeTypeSmsPhrase p => NullIfEmpty(p.FirstWord),
        _ => null,
    };

    /// <summary>
    /// Blank and null both become null, so screens test only for null.
    /// </summary>
    static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;

    // --- send -------------------------------------------------------------------------------------------

    async Task<T> SendAsync<T>(TdApi.Function<T> query, CancellationToken cancellationToken) where T : TdApi.Object
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        return await Client.SendAsync(query, cancellationToken).ConfigureAwait(false);
    }

    // --- supervision ------------------------------------------------------------------------------------

    /// <summary>Wraps the whole loop so that a cancellation or crash before the first state still releases <see cref="StartAsync"/> instead of hanging it.</summary>
    async Task SuperviseAsync(CancellationToken cancellationToken)
    {
        try
        {
            await SuperviseCoreAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // This runs after every exit. If the loop already set a result, this does nothing.
            // Otherwise StartAsync ends with a cancellation instead of waiting forever.
            _started.TrySetCanceled();
        }
    }

    async Task SuperviseCoreAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            TelegramClient client;
            try
            {
                // If the factory throws, the failure is published and supervision ends. No further
                // client is attempted.
                client = _clientFactory();
            }
            catch (Exception exception)
            {
                // A dead supervisor with a hung StartAsync is worse than a reported failure. StartAsync must come back either way.
                Publish(new AuthState.Failed("TDLib could not be started: " + exception.Message));
                // StartAsync is still waiting on this, so release it before the supervisor gives
                // up.
                _started.TrySetResult();
                break;
            }
            // The field is written under the state lock, so Client's getter sees either no client
            // or a fully created one.
            lock (_stateGate) _client = client;
            try
            {
                await RunAsync(client, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // A shutdown or a restart; the check below tells them apart.
            }
            catch (Exception exception)
            {
                Publish(new AuthState.Failed("The TDLib session ended: " + exception.Message));
            }
            finally
            {
                // The field is cleared before Dispose, so Client never hands out a client that is
                // being torn down.
                lock (_stateGate) _client = null;
                client.Dispose();
                // If the session failed before the probe completed, StartAsync would otherwise
                // never be released.
                _started.TrySetResult();
            }

            // Reading and resetting the flag in one step means the next session starts with no
            // restart pending. A zero means a shutdown or an unplanned end, and then the loop
            // stops for good.
            if (Interlocked.Exchange(ref _restartRequested, 0) == 0)
            {
                return;
            }
        }
    }

    /**
     * One TDLib session: start pumping its updates, wait until the subscription is in place, ask for the current state, and report if nothing else ended it.
     */
    async Task RunAsync(TelegramClient client, CancellationToken cancellationToken)
    {
        using var restart = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Interlocked.Exchange(ref _restartSignal, restart)?.Dispose();
        // The pump is started before anything is sent to this client, so the states TDLib emits in
        // reply are read.
        var pump = Task.Run(() => PumpAsync(client, restart.Token), CancellationToken.None);
        // The probe must not be sent until the update pump is subscribed, so no update that
        // arrives after the probe can slip past unseen. This uses the outer token, because a
        // restart should not abort the wait.
        try
        {
            await WaitForSubscriptionAsync(client, cancellationToken).ConfigureAwait(false);

            // The probe answers "where am I right now?", which a pump that modelled only updates would miss whenever TDLib already knows. Its answer goes through
            // the same handler as the updates.
            await ProbeAsync(client, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The supervisor disposes this client next: the pump stops reading it first.
            restart.Cancel();
            await pump.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            throw;
        }
        _started.TrySetResult();

        // The pump also returns when the session closes for a log-out, which is told apart from a crash by _restartRequested.
        await pump.ConfigureAwait(false);
        // Reaching here without a shutdown and without a log-out means TDLib ended on its own.
        // That case is reported, not retried.
        if (!cancellationToken.IsCancellationRequested && Volatile.Read(ref _restartRequested) == 0)
        {
            Publish(new AuthState.Failed("The TDLib client stopped. Restart Galvabex; the local database is a cache and nothing is lost."));
        }
    }

    static async Task WaitForSubscriptionAsync(TelegramClient client, CancellationToken cancellationToken)
    {
        // TickCount64 is monotonic, so clock changes do not move the 10-second deadline. The loop
        // polls every millisecond until the pump's subscription shows up.
        var deadline = Environment.TickCount64 + (long)SubscriptionTimeout.TotalMilliseconds;
        while (client.SubscriberCount == 0)
        {
            if (Environment.TickCount64 > deadline)
            {
                throw new TimeoutException("The TDLib update subscription did not start.");
            }
            await Task.Delay(1, cancellationToken).ConfigureAwait(false);
        }
    }

    async Task PumpAsync(TelegramClient client, CancellationToken cancellationToken)
    {
        await foreach (var update in client.Updates(cancellationToken).ConfigureAwait(false))
        {
            if (update is TdApi.Update.UpdateAuthorizationState updateAuthorizationState)
            {
                await ApplyAsync(updateAuthorizationState.AuthorizationState, client).ConfigureAwait(false);
                // The state just applied was Closed. Leaving now lets RunAsync return so the
                // supervisor can dispose this client.
                if (Volatile.Read(ref _restartRequested) != 0)
                {
                    // The supervisor is about to dispose this client; reading further would only race it.
                    return;
                }
            }
        }
    }

    async Task ProbeAsync(TelegramClient client, CancellationToken cancellationToken)
    {
        TdApi.AuthorizationState state;
        try
        {
            state = await client.SendAsync(new TdApi.GetAuthorizationState(), cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // A shutdown, not a failure to report.
            throw;
        }
        catch (Exception exception)
        {
            Publish(new AuthState.Failed("TDLib did not answer getAuthorizationState: " + exception.Message));
            return;
        }
        await ApplyAsync(state, client).ConfigureAwait(false);
    }

    /// <summary>
    /// Act on a state and publish its interpretation. A state arrives both as an update and as the answer to the <c>GetAuthorizationState</c> probe, and
    /// the two frequently carry the SAME state. Those redeliveries must not re-trigger an action, because the one that hurts is <c>setTdlibParameters</c>,
    /// which is therefore sent only once per client. A later <c>AuthorizationStateClosed</c> (a log-out) clears the guard and asks for a restart.
    /// </summary>
    async Task ApplyAsync(TdApi.AuthorizationState state, TelegramClient client)
    {
        // The pump and the probe both land here, often with the same state. Holding the semaphore
        // makes the parameters guard check, the key load and the claim run for one delivery at a
        // time. It takes no token, so a shutdown cannot abandon a state halfway through.
        await _transitions.WaitAsync(CancellationToken.None).ConfigureAwait(false);
        try
        {
            switch (state)
            {
                case TdApi.AuthorizationState.AuthorizationStateWaitTdlibParameters:
                    // This is a redelivery for a client that already has its parameters. Sending
                    // them a second time is the action this guard exists to prevent.
                    if (Volatile.Read(ref _parametersSent) != 0)
                    {
                        return;
                    }
                    await SendParametersAsync(client).ConfigureAwait(false);
                    return;

                // Order matters here. The guard drops first so that the replacement client will
                // get its parameters. The restart flag rises before the pump is cancelled, so both
                // the pump and RunAsync see a restart rather than a crash.
                case TdApi.AuthorizationState.AuthorizationStateClosed:
                    // The session has ended; let the supervisor replace the client.
                    Volatile.Write(ref _parametersSent, 0);
                    Volatile.Write(ref _restartRequested, 1);
                    // This cancels the linked source the pump reads with, which ends the pump's
                    // update loop for this session.
                    Volatile.Read(ref _restartSignal)?.Cancel();
                    // Clearing the client here makes Client throw during the window before the
                    // supervisor installs the replacement.
                    lock (_stateGate) _client = null;
                    Publish(new AuthState.Initializing());
                    return;

                default:
                    Publish(Map(state));
                    return;
            }
        }
        finally
        {
            _transitions.Release();
        }
    }

    /// <summary>
    /// <c>setTdlibParameters</c> exactly once until the client is replaced.
    /// </summary>
    async Task SendParametersAsync(TelegramClient client)
    {
        var credentials = _options.Credentials;
        // Failing here does not touch the flag, so a later WaitTdlibParameters for this client can
        // try again.
        if (credentials.IsMissing)
        {
            Publish(new AuthState.Failed(TelegramCredentials.MissingMessage));
            return;
        }

        // Loaded before the claim below, because loading it is the part of this that can fail, and a failure here must leave the flag down so that a later
        // attempt may still send the parameters.
        byte[] key;
        try
        {
            key = DatabaseEncryptionKey.LoadOrCreate(_options.EncryptionKeyFile);
        }
        catch (Exception exception) when (exception is InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            Publish(new AuthState.Failed(exception.Message));
            return;
        }

        // Exactly once per client however many redeliveries of the state arrive - see ApplyAsync. Claimed only now that the key is in hand.
        if (Interlocked.CompareExchange(ref _parametersSent, 1, 0) != 0)
        {
            return;
        }

        var parameters = new TdApi.SetTdlibParameters
        {
            DatabaseDirectory = _options.DatabaseDirectory,
            FilesDirectory = _options.FilesDirectory,
            DatabaseEncryptionKey = key,
            UseFileDatabase = true,
            UseChatInfoDatabase = true,
            UseMessageDatabase = true,
            UseSecretChats = false,
            ApiId = credentials.ApiId,
            ApiHash = credentials.ApiHash,
            SystemLanguageCode = _options.SystemLanguageCode,
            DeviceModel = _options.DeviceModel,
            SystemVersion = _options.SystemVersion,
            ApplicationVersion = _options.ApplicationVersion,
        };

        try
        {
            // This uses the shutdown token rather than the session's restart token, so only
            // disposal cancels the send.
            await client.SendAsync(parameters, _shutdown.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // A cancellation is a shutdown. Rethrowing it keeps it from being published as a
            // rejected start-up.
            throw;
        }
        catch (Exception exception)
        {
            Publish(new AuthState.Failed("TDLib rejected its start-up parameters: " + exception.Message));
        }
    }

    /// <summary>
    /// Replace <see cref="State"/> and tell the observers.
    /// </summary>
    void Publish(AuthState next)
    {
        Action<AuthState>[] observers;
        lock (_stateGate)
        {
            // A state equal to the current one under == notifies nobody. Redelivered updates
            // therefore reach observers at most once per change.
            if (_state == next)
            {
                return;
            }
            _state = next;
            // Observers are called from a snapshot taken outside the lock. A handler may therefore
            // subscribe, unsubscribe or read State without deadlocking, and a handler added
            // mid-publish waits for the next change.
            observers = _observers.ToArray();
        }
        foreach (var observer in observers)
        {
            // One throwing observer is logged and skipped, so the others are still told and the
            // pump keeps running.
            try { observer(next); }
            catch (Exception exception) { TelegramLog.ObserverFailed(exception); }
        }
    }

    /** <see cref="Observe"/>'s IDisposable: stay subscribed as long as something holds the handle, and not a moment longer. */
    sealed class Subscription : IDisposable
    {
        readonly TelegramAuth _auth;
        readonly Action<AuthState> _observer;

        public Subscription(TelegramAuth auth, Action<AuthState> observer)
        {
            _auth = auth;
            _observer = observer;
        }

        public void Dispose()
        {
            lock (_auth._stateGate)
            {
                // List.Remove drops a single occurrence. If the same delegate was subscribed
                // twice, each handle removes one of them.
                _auth._observers.Remove(_observer);
            }
        }
    }

    static readonly TimeSpan SubscriptionTimeout = TimeSpan.FromSeconds(10);
}
