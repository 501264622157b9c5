// Stand-in for one TDLib client instance and its link to the Telegram service (neither the native
// tdjson library nor the service can be had here): it answers this project's JSON requests from a
// StandInWorld, with TDLib's states, answers, updates and errors. Sign-in by phone, code, password,
// e-mail, registration or QR; chats, history, messages, counts, downloads written under the
// client's files folder, deletion, storage statistics, log-out and close; the signed-in session
// kept in the client's database folder. Written from this project's callers.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static TdLib.TdApi;
using Kind = TdLib.Bindings.StandInWorld.Kind;
using Object = TdLib.TdApi.Object;
using State = TdLib.TdApi.AuthorizationState;

namespace TdLib.Bindings;

internal sealed class StandInSession : IDisposable
{
    /// <summary>In the database folder while the session is signed in; holds the number it signed in with.</summary>
    private const string SessionFile = "standin.session";

    private static readonly string[] KindFolders = ["photos", "videos", "documents"];
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new() { NullValueHandling = NullValueHandling.Ignore });
    private static readonly JsonConverter[] Converters = [new Converter()];

    /// <summary>Wrong codes in a row that the service takes before it makes the number wait, and the wait in seconds.</summary>
    private const int WrongCodesAllowed = 5;
    private const int WaitAfterWrongCodes = 90;

    private static readonly CountryInfo[] CountryList =
    [
        .. "United Kingdom:44,United States:1,Canada:1,Germany:49,France:33,Spain:34,Italy:39,Netherlands:31,Poland:48,Ukraine:380,Portugal:351,Ireland:353"
            .Split(',').Select(entry => entry.Split(':'))
            .Select(entry => new CountryInfo { Name = entry[0], EnglishName = entry[0], CallingCodes = [entry[1]] }),
    ];

    private readonly StandInWorld _world;
    private readonly BlockingCollection<string> _outbox = new();
    private readonly Lock _gate = new();
    private readonly SemaphoreSlim _downloads = new(1, 1);
    private volatile State _state = new State.AuthorizationStateWaitTdlibParameters();
    private volatile bool _own;
    private volatile bool _closed;
    private string _database = "";
    private string _files = "";
    private string _phone = "";
    private string? _firstName;
    private string? _lastName;
    private int _codeKind;
    private bool _chatsLoaded;
    private bool _recoveryAsked;
    private int _wrongCodes;
    private long _waitUntil;
    private Timer? _otherDevice;
    private int _disposed;

    public StandInSession(StandInWorld world)
    {
        _world = world;
        _world.Join(this);
        Become(_state);
    }

    public void Send(string json)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        var extra = JObject.Parse(json).Value<string>("@extra");
        Object? answer;
        try
        {
            answer = Handle(JsonConvert.DeserializeObject<Object>(json, Converters)!, extra);
        }
        catch (JsonException exception)
        {
            answer = Fail(400, exception.Message);
        }
        if (answer is not null)
        {
            Push(answer, extra);
        }
    }

    /// <summary>Once closed, a wait is short: nothing more will come, and the client is about to stop reading.</summary>
    public string? Receive(double timeoutSeconds) =>
        _outbox.TryTake(out var message, TimeSpan.FromSeconds(_closed ? Math.Min(timeoutSeconds, 0.05) : timeoutSeconds)) ? message : null;

    /// <summary>A change in the world, passed on to a client signed in to the account it belongs to.</summary>
    public void Deliver(Update update)
    {
        if (!_closed && _own && _state is State.AuthorizationStateReady)
        {
            Push(update);
        }
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            _world.Leave(this);
            _otherDevice?.Dispose();
        }
    }

    private Object? Handle(Object query, string? extra)
    {
        lock (_gate)
        {
            if (query is GetAuthorizationState)
            {
                return _state;
            }
            if (_closed)
            {
                return Fail(500, "Request aborted");
            }
            switch (query)
            {
                case SetTdlibParameters parameters:
                    return Start(parameters);
                case Close:
                    Become(new State.AuthorizationStateClosing());
                    Become(new State.AuthorizationStateClosed());
                    return new Ok();
                case LogOut:
                    return LogOutNow(extra);
            }
            if (_state is State.AuthorizationStateWaitTdlibParameters)
            {
                return Fail(400, "Initialization parameters are needed: call setTdlibParameters first");
            }
            if (query is SetAuthenticationPhoneNumber or CheckAuthenticationCode or ResendAuthenticationCode or RequestQrCodeAuthentication
                or CheckAuthenticationPassword or RequestAuthenticationPasswordRecovery or RecoverAuthenticationPassword or RegisterUser
                or SetAuthenticationEmailAddress or CheckAuthenticationEmailCode)
            {
                return SignIn(query);
            }
            // The phone number step lists the countries before anybody is signed in.
            if (query is GetCountries)
            {
                return new Countries { Countries_ = CountryList };
            }
            if (_state is not State.AuthorizationStateReady)
            {
                return Fail(401, "Unauthorized");
            }
            return Serve(query, extra);
        }
    }

    // --- sign-in -----------------------------------------------------------------------------------

    private Object Start(SetTdlibParameters parameters)
    {
        if (_state is not State.AuthorizationStateWaitTdlibParameters)
        {
            return Fail(400, "Unexpected setTdlibParameters");
        }
        if (parameters.ApiId <= 0 || string.IsNullOrEmpty(parameters.ApiHash))
        {
            return Fail(400, "Valid api_id must be provided. Can be obtained at https://my.telegram.org");
        }

        _database = Path.GetFullPath(parameters.DatabaseDirectory is { Length: > 0 } database ? database : "tdlib");
        _files = parameters.FilesDirectory is { Length: > 0 } files ? Path.GetFullPath(files) : _database;
        Directory.CreateDirectory(_database);
        var session = Path.Combine(_database, SessionFile);
        if (System.IO.File.Exists(session))
        {
            SignedInAs(System.IO.File.ReadAllText(session));
            Become(new State.AuthorizationStateReady());
        }
        else
        {
            Become(new State.AuthorizationStateWaitPhoneNumber());
        }
        return new Ok();
    }

    private Object SignIn(Object query)
    {
        if (_state is State.AuthorizationStateReady or State.AuthorizationStateLoggingOut or State.AuthorizationStateClosing)
        {
            return Fail(400, "Unexpected authorization state");
        }

        var code = _world.Setting("code") ?? "12345";
        switch (query)
        {
            case SetAuthenticationPhoneNumber phone:
                if (Digits(phone.PhoneNumber).Length < 7)
                {
                    return Fail(400, "PHONE_NUMBER_INVALID");
                }
                SignedInAs(phone.PhoneNumber!);
                // A number with no account yet gets no code in a Telegram app.
                _codeKind = _own ? 0 : 1;
                if (_world.Setting("email") is not null)
                {
                    Become(new State.AuthorizationStateWaitEmailAddress());
                }
                else
                {
                    AskForCode();
                }
                return new Ok();

            case SetAuthenticationEmailAddress email when _state is State.AuthorizationStateWaitEmailAddress:
                if (email.EmailAddress?.IndexOf('@') is not > 0)
                {
                    return Fail(400, "EMAIL_ADDRESS_INVALID");
                }
                Become(new State.AuthorizationStateWaitEmailCode
                {
                    CodeInfo = new EmailAddressAuthenticationCodeInfo { EmailAddressPattern = Mask(email.EmailAddress) },
                });
                return new Ok();

            case CheckAuthenticationEmailCode { Code: EmailAddressAuthentication.EmailAddressAuthenticationCode emailCode }
                when _state is State.AuthorizationStateWaitEmailCode:
                if (emailCode.Code != code)
                {
                    return Fail(400, "CODE_INVALID");
                }
                AskForCode();
                return new Ok();

            case ResendAuthenticationCode when _state is State.AuthorizationStateWaitCode:
                if (_codeKind >= 2)
                {
                    return Fail(400, "Authentication code can't be resent");
                }
                _codeKind++;
                AskForCode();
                return new Ok();

            case CheckAuthenticationCode check when _state is State.AuthorizationStateWaitCode:
                if (Environment.TickCount64 < _waitUntil)
                {
                    return TooManyRequests();
                }
                if (check.Code != code)
                {
                    if (++_wrongCodes < WrongCodesAllowed)
                    {
                        return Fail(400, "PHONE_CODE_INVALID");
                    }
                    _wrongCodes = 0;
                    _waitUntil = Environment.TickCount64 + WaitAfterWrongCodes * 1000L;
                    return TooManyRequests();
                }
                _wrongCodes = 0;
                Identified();
                return new Ok();

            case RequestQrCodeAuthentication:
                // Another device of the account confirms the link shown after the seconds that qr= gives;
                // a world without qr= has no such device.
                SignedInAs(_world.Setting("phone") ?? "");
                var link = new State.AuthorizationStateWaitOtherDeviceConfirmation
                {
                    Link = "tg://login?token=" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
                };
                Become(link);
                _otherDevice?.Dispose();
                _otherDevice = !double.TryParse(_world.Setting("qr"), System.Globalization.CultureInfo.InvariantCulture, out var seconds) ? null : new Timer(_ =>
                {
                    lock (_gate)
                    {
                        if (_state == link)
                        {
                            Identified();
                        }
                    }
                }, null, TimeSpan.FromSeconds(seconds), Timeout.InfiniteTimeSpan);
                return new Ok();

            case CheckAuthenticationPassword password when _state is State.AuthorizationStateWaitPassword:
                if (password.Password != _world.Password)
                {
                    return Fail(400, "PASSWORD_HASH_INVALID");
                }
                Become(new State.AuthorizationStateReady());
                return new Ok();

            case RequestAuthenticationPasswordRecovery when _state is State.AuthorizationStateWaitPassword:
                if (_world.Setting("recovery") is null)
                {
                    return Fail(400, "PASSWORD_RECOVERY_NA");
                }
                _recoveryAsked = true;
                return new Ok();

            case RecoverAuthenticationPassword recover when _state is State.AuthorizationStateWaitPassword && _recoveryAsked:
                if (recover.RecoveryCode != code)
                {
                    return Fail(400, "CODE_INVALID");
                }
                _world.Password = string.IsNullOrEmpty(recover.NewPassword) ? null : recover.NewPassword;
                Become(new State.AuthorizationStateReady());
                return new Ok();

            case RegisterUser register when _state is State.AuthorizationStateWaitRegistration:
                if (string.IsNullOrWhiteSpace(register.FirstName))
                {
                    return Fail(400, "FIRSTNAME_INVALID");
                }
                (_firstName, _lastName) = (register.FirstName, register.LastName);
                Become(new State.AuthorizationStateReady());
                return new Ok();
        }
        return Fail(400, "Unexpected authorization state");
    }

    private void SignedInAs(string phone)
    {
        _phone = Digits(phone);
        _own = _world.Setting("phone") is not { } account || Digits(account) == _phone;
    }

    private void AskForCode()
    {
        var length = (_world.Setting("code") ?? "12345").Length;
        AuthenticationCodeType? TypeOf(int kind) => kind switch
        {
            0 => new AuthenticationCodeType.AuthenticationCodeTypeTelegramMessage { Length = length },
            1 => new AuthenticationCodeType.AuthenticationCodeTypeSms { Length = length },
            2 => new AuthenticationCodeType.AuthenticationCodeTypeCall { Length = length },
            _ => null,
        };
        Become(new State.AuthorizationStateWaitCode
        {
            CodeInfo = new AuthenticationCodeInfo
            {
                PhoneNumber = "+" + _phone,
                Type = TypeOf(_codeKind),
                NextType = TypeOf(_codeKind + 1),
                Timeout = _codeKind < 2 ? 60 : 0,
            },
        });
    }

    /// <summary>The code (or the other device) said who this is: what is asked next.</summary>
    private void Identified()
    {
        if (!_own)
        {
            Become(new State.AuthorizationStateWaitRegistration
            {
                TermsOfService = new TermsOfService { Text = new FormattedText { Text = "By signing up for this stand-in you agree not to mistake it for Telegram." } },
            });
        }
        else if (_world.Password is { } password)
        {
            var recovery = _world.Setting("recovery");
            Become(new State.AuthorizationStateWaitPassword
            {
                PasswordHint = _world.Setting("hint") ?? "",
                HasRecoveryEmailAddress = recovery is not null,
                RecoveryEmailAddressPattern = recovery is null ? "" : Mask(recovery),
            });
        }
        else
        {
            Become(new State.AuthorizationStateReady());
        }
    }

    /// <summary>
    /// Answers before it closes, as TDLib does: a client is replaced on its closed state, and an
    /// answer after that would never be read.
    /// </summary>
    private Object? LogOutNow(string? extra)
    {
        Become(new State.AuthorizationStateLoggingOut());
        // TDLib's logOut destroys all of the instance's local data; here only the session file and
        // the photos, videos and documents folders under the files folder are deleted, and nothing
        // at all is deleted when setTdlibParameters never set a database folder.
        if (_database.Length > 0)
        {
            System.IO.File.Delete(Path.Combine(_database, SessionFile));
            foreach (var folder in KindFolders.Select(kind => Path.Combine(_files, kind)).Where(Directory.Exists))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        Push(new Ok(), extra);
        Become(new State.AuthorizationStateClosing());
        Become(new State.AuthorizationStateClosed());
        return null;
    }

    private void Become(State state)
    {
        _state = state;
        if (state is State.AuthorizationStateReady)
        {
            System.IO.File.WriteAllText(Path.Combine(_database, SessionFile), _phone);
        }
        _closed = state is State.AuthorizationStateClosed;
        Push(new Update.UpdateAuthorizationState { AuthorizationState = state });
    }

    // --- the signed-in account ---------------------------------------------------------------------

    private Object? Serve(Object query, string? extra)
    {
        var now = _world.Now;
        // A number that had no account before this sign-in has no chats.
        var channels = _own ? now.Channels : System.Collections.Immutable.ImmutableDictionary<long, StandInWorld.Channel>.Empty;
        switch (query)
        {
            case LoadChats:
                // TDLib's loadChats loads the chat list in portions of its limit and gives 404
                // only once the whole list is loaded; here the first call counts as loading every
                // chat whatever its limit, and each later call gets 404.
                if (_chatsLoaded)
                {
                    return Fail(404, "Not Found");
                }
                _chatsLoaded = true;
                return new Ok();

            case GetChats chats:
                return new Chats
                {
                    ChatIds = [.. channels.Values.OrderByDescending(c => c.Posts.IsEmpty ? 0 : c.Posts.Keys.Last()).Take(chats.Limit).Select(c => c.ChatId)],
                };

            case GetSupergroup supergroup:
                return channels.Values.FirstOrDefault(c => c.SupergroupId == supergroup.SupergroupId) is { } group
                    ? new Supergroup { Status = group.Theirs ? new ChatMemberStatus.ChatMemberStatusMember() : new ChatMemberStatus.ChatMemberStatusCreator() }
                    : Fail(400, "Supergroup not found");

            case DownloadFile download:
                if (!now.Files.TryGetValue(download.FileId, out var post))
                {
                    return Fail(400, "Invalid file identifier");
                }
                // The priority, offset and limit of downloadFile are ignored here, unlike TDLib:
                // the whole file is always copied, and the semaphore lets only one of this
                // client's copies run at a time.
                _ = Task.Run(() => DownloadAsync(post, download.Synchronous ? extra : null));
                return download.Synchronous ? null : FileOf(post, _files);

            case DeleteFile delete:
                if (!now.Files.TryGetValue(delete.FileId, out var local))
                {
                    return Fail(400, "Invalid file identifier");
                }
                System.IO.File.Delete(LocalPathOf(local, _files));
                return new Ok();

            case GetStorageStatisticsFast:
                // TDLib's fast statistics also give the file count and the database sizes; here
                // only FilesSize is set, summed over the three kind folders.
                return new StorageStatisticsFast { FilesSize = LocalFiles().Sum(file => file.Length) };

            case OptimizeStorage:
                // TDLib's optimizeStorage spares files by its size, age, count, type and chat
                // arguments and returns what remains; here all those arguments are ignored, every
                // local copy in the kind folders is deleted, and the statistics returned are
                // empty.
                foreach (var file in LocalFiles())
                {
                    file.Delete();
                }
                return new StorageStatistics();

            case GetMe:
                return new User
                {
                    Id = 100_000_000 + StandInWorld.Hash(_phone) % 900_000_000,
                    FirstName = _own ? _world.Setting("first") ?? "" : _firstName,
                    LastName = _own ? _world.Setting("last") ?? "" : _lastName,
                    PhoneNumber = _phone,
                    Usernames = new Usernames { ActiveUsernames = _own && _world.Setting("username") is { } name ? [name] : [] },
                    IsPremium = _own && _world.Setting("premium") == "yes",
                    ProfilePhoto = _own && now.Avatar is { } avatar ? new ProfilePhoto { Small = FileOf(avatar, _files) } : null,
                };
        }

        // Everything else is about one chat.
        var chatId = query switch
        {
            GetChat q => q.ChatId,
            OpenChat q => q.ChatId,
            CloseChat q => q.ChatId,
            GetChatHistory q => q.ChatId,
            GetChatMessageCount q => q.ChatId,
            GetMessages q => q.ChatId,
            GetMessage q => q.ChatId,
            DeleteMessages q => q.ChatId,
            _ => (long?)null,
        };
        if (chatId is null)
        {
            // Any request that neither the switch above nor the chat switch below matches gets
            // error 400 here, where TDLib would answer it.
            return Fail(400, "The stand-in does not answer " + query.DataType);
        }
        if (!channels.TryGetValue(chatId.Value, out var channel))
        {
            return Fail(400, "Chat not found");
        }

        var posts = channel.Posts;
        switch (query)
        {
            case GetChat:
                return new Chat
                {
                    Id = channel.ChatId,
                    Type = new ChatType.ChatTypeSupergroup { SupergroupId = channel.SupergroupId },
                    Title = channel.Title,
                    LastMessage = posts.IsEmpty ? null : MessageOf(channel, posts.Values.Last(), _files),
                    CanBeDeletedForAllUsers = !channel.Theirs,
                };

            case GetChatHistory history:
                if (history.Limit <= 0)
                {
                    return Fail(400, "Parameter limit must be positive");
                }
                // The offset and only_local arguments of getChatHistory are ignored: history
                // always starts just below from_message_id, or at the newest post when it is 0, so
                // the newer messages that a negative offset asks for in TDLib never come.
                return new Messages
                {
                    Messages_ = [.. posts.Values.Reverse()
                        .Where(p => history.FromMessageId == 0 || p.MessageId < history.FromMessageId)
                        .Take(Math.Min(history.Limit, 100))
                        .Select(p => MessageOf(channel, p, _files))],
                };

            case GetChatMessageCount count:
                // Only the photo-and-video and document filters narrow the count here; any other
                // filter, a photo-only one for example, counts every post, unlike TDLib.
                // return_local is ignored too, so the count is never -1.
                return new Count
                {
                    Count_ = posts.Values.Count(p => count.Filter switch
                    {
                        SearchMessagesFilter.SearchMessagesFilterPhotoAndVideo => p.Kind is Kind.Photo or Kind.Video,
                        SearchMessagesFilter.SearchMessagesFilterDocument => p.Kind is Kind.Document,
                        _ => true,
                    }),
                };

            case GetMessages messages:
                return new Messages
                {
                    Messages_ = [.. messages.MessageIds.Select(id => posts.TryGetValue(id, out var p) ? MessageOf(channel, p, _files) : null!)],
                };

            case GetMessage message:
                return posts.TryGetValue(message.MessageId, out var one) ? MessageOf(channel, one, _files) : Fail(404, "Not Found");

            case DeleteMessages delete:
                if (channel.Theirs)
                {
                    return Fail(400, "MESSAGE_DELETE_FORBIDDEN");
                }
                try
                {
                    _world.Delete(channel.ChatId, delete.MessageIds);
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    return Fail(400, exception.Message);
                }
                return new Ok();
        }
        return new Ok();
    }

    /// <summary>Copies the file into the files folder, telling its progress; answers when done.</summary>
    private async Task DownloadAsync(StandInWorld.Post post, string? extra)
    {
        Object answer;
        await _downloads.WaitAsync().ConfigureAwait(false);
        try
        {
            var target = LocalPathOf(post, _files);
            if (!System.IO.File.Exists(target) || new FileInfo(target).Length != post.Size)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                await using var source = System.IO.File.OpenRead(post.Path);
                await using var copy = System.IO.File.Create(target);
                var buffer = new byte[256 * 1024];
                int read;
                while ((read = await source.ReadAsync(buffer).ConfigureAwait(false)) > 0)
                {
                    await copy.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
                    Push(new Update.UpdateFile
                    {
                        File = new TdApi.File { Id = post.FileId, Size = post.Size, Local = new LocalFile { Path = target, DownloadedSize = copy.Length } },
                    });
                }
            }
            answer = FileOf(post, _files);
            Push(new Update.UpdateFile { File = (TdApi.File)answer });
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            answer = Fail(400, exception.Message);
        }
        finally
        {
            _downloads.Release();
        }
        if (extra is not null)
        {
            Push(answer, extra);
        }
    }

    public static Message MessageOf(StandInWorld.Channel channel, StandInWorld.Post post, string? files)
    {
        var caption = new FormattedText { Text = post.Caption ?? "" };
        var file = FileOf(post, files);
        // TDLib's messages also carry a date, a sender and more; only the id, chat and content are
        // filled here, so the rest stay at their defaults.
        return new Message
        {
            Id = post.MessageId,
            ChatId = channel.ChatId,
            Content = post.Kind switch
            {
                Kind.Photo => new MessageContent.MessagePhoto
                {
                    Photo = new Photo { Sizes = [new PhotoSize { Photo = file, Width = post.Width, Height = post.Height }] },
                    Caption = caption,
                },
                Kind.Video => new MessageContent.MessageVideo
                {
                    Video = new Video { FileName = post.Name, MimeType = post.MimeType, SupportsStreaming = post.MimeType == "video/mp4", Video_ = file },
                    Caption = caption,
                },
                _ => new MessageContent.MessageDocument
                {
                    Document = new Document { FileName = post.Name, MimeType = post.MimeType, Document_ = file },
                    Caption = caption,
                },
            },
        };
    }

    /// <summary>The file as this client has it: its local copy, as far as it is written.</summary>
    private static TdApi.File FileOf(StandInWorld.Post post, string? files)
    {
        var local = files is null ? null : new FileInfo(LocalPathOf(post, files));
        var downloaded = local is { Exists: true } ? local.Length : 0;
        return new TdApi.File
        {
            Id = post.FileId,
            Size = post.Size,
            Local = new LocalFile
            {
                Path = downloaded > 0 ? local!.FullName : "",
                DownloadedSize = downloaded,
                IsDownloadingCompleted = local is { Exists: true } && downloaded == post.Size,
            },
        };
    }

    /// <summary>Where a file's copy goes: by its kind, its source's hash beside its name keeping two alike names apart.</summary>
    private static string LocalPathOf(StandInWorld.Post post, string files) =>
        Path.Combine(files, KindFolders[(int)post.Kind], $"{(uint)StandInWorld.Hash(post.Path):x8}_{post.Name}");

    private IEnumerable<FileInfo> LocalFiles() =>
        KindFolders.Select(kind => new DirectoryInfo(Path.Combine(_files, kind))).Where(folder => folder.Exists)
            .SelectMany(folder => folder.EnumerateFiles()).ToList();

    private static string Digits(string? text) => new([.. (text ?? "").Where(char.IsAsciiDigit)]);

    private static string Mask(string email) => email[..1] + "***" + email[email.IndexOf('@')..];

    private static Error Fail(int code, string message) => new() { Code = code, Message = message };

    /// <summary>TDLib's words for the service's flood wait: the seconds still to wait, rounded up.</summary>
    private Error TooManyRequests() => Fail(429, $"Too Many Requests: retry after {(_waitUntil - Environment.TickCount64 + 999) / 1000}");

    /// <summary>An answer carries its request's tag; an update carries none.</summary>
    private void Push(Object message, string? extra = null)
    {
        var json = JObject.FromObject(message, Serializer);
        if (extra is not null)
        {
            json["@extra"] = extra;
        }
        if (Volatile.Read(ref _disposed) == 0)
        {
            _outbox.Add(json.ToString(Formatting.None));
        }
    }
}
