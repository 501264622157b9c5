// Stand-in for the Telegram service's side of one account (no Telegram service is reachable here):
// the account's settings, its channels and their messages, read from the folder named by the
// environment variable GALVABEX_TELEGRAM_STANDIN and kept in step with it while clients run.
// Each sub-folder is a channel titled by its name, each file in it a message (a photo, video or
// document by its type) captioned with its date, time and name. Written from this project's callers.
using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using static TdLib.TdApi;

namespace TdLib.Bindings;

internal sealed class StandInWorld
{
    public const string Variable = "GALVABEX_TELEGRAM_STANDIN";

    /// <summary>
    /// Lines of key=value: phone, code, password, hint, recovery (the recovery e-mail), email (any
    /// value: a login e-mail must be set up first), first, last, username, premium (yes),
    /// others (channels, comma-separated, that are other people's: uncaptioned, not deletable)
    /// and qr (seconds before another device confirms a QR sign-in).
    /// </summary>
    public const string SettingsFile = "account.txt";

    /// <summary>An image beside the settings that is the account's profile photo.</summary>
    public const string AvatarFile = "avatar.jpg";

    private static readonly TimeSpan ScanEvery = TimeSpan.FromMilliseconds(250);
    private static readonly Dictionary<string, StandInWorld> Worlds = new(StringComparer.Ordinal);

    private readonly Lock _gate = new();
    private readonly List<StandInSession> _sessions = [];
    private readonly Dictionary<string, int> _fileIds = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _settings;
    private readonly Timer _scanner;
    private Snapshot _now = new(ImmutableDictionary<long, Channel>.Empty, ImmutableDictionary<int, Post>.Empty, null);

    private StandInWorld(string? folder)
    {
        Folder = folder;
        _settings = folder is not null && System.IO.File.Exists(Path.Combine(folder, SettingsFile))
            ? System.IO.File.ReadAllLines(Path.Combine(folder, SettingsFile))
                .Select(line => line.Split('=', 2))
                .Where(pair => pair.Length == 2 && !pair[0].TrimStart().StartsWith('#'))
                .ToDictionary(pair => pair[0].Trim().ToLowerInvariant(), pair => pair[1].Trim())
            : [];
        Password = Setting("password");
        _scanner = new Timer(_ => Scan());
        Scan();
    }

    public string? Folder { get; }

    /// <summary>Changed by a password recovery; an empty new password removes it.</summary>
    public string? Password { get; set; }

    public Snapshot Now => Volatile.Read(ref _now);

    /// <summary>The world of the folder the environment names now; every client of one folder shares it.</summary>
    public static StandInWorld Current()
    {
        var folder = Environment.GetEnvironmentVariable(Variable);
        var key = string.IsNullOrWhiteSpace(folder) ? "" : Path.GetFullPath(folder);
        lock (Worlds)
        {
            if (!Worlds.TryGetValue(key, out var world))
            {
                Worlds[key] = world = new StandInWorld(key.Length == 0 ? null : key);
            }
            return world;
        }
    }

    public string? Setting(string key) => _settings.GetValueOrDefault(key) is { Length: > 0 } value ? value : null;

    public void Join(StandInSession session)
    {
        lock (_gate)
        {
            _sessions.Add(session);
            _scanner.Change(ScanEvery, ScanEvery);
        }
        Scan();
    }

    public void Leave(StandInSession session)
    {
        lock (_gate)
        {
            _sessions.Remove(session);
            if (_sessions.Count == 0)
            {
                _scanner.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
    }

    /// <summary>Deletes the messages' files from the folder; every client is told which went.</summary>
    public void Delete(long chatId, long[] messageIds)
    {
        var gone = new List<long>();
        lock (_gate)
        {
            var now = _now;
            if (!now.Channels.TryGetValue(chatId, out var channel))
            {
                return;
            }
            try
            {
                foreach (var id in messageIds)
                {
                    if (channel.Posts.TryGetValue(id, out var post))
                    {
                        System.IO.File.Delete(post.Path);
                        gone.Add(id);
                    }
                }
            }
            finally
            {
                var files = now.Files.RemoveRange(gone.Select(id => channel.Posts[id].FileId));
                Volatile.Write(ref _now, now with
                {
                    Channels = now.Channels.SetItem(chatId, channel with { Posts = channel.Posts.RemoveRange(gone) }),
                    Files = files,
                });
            }
        }
        Tell([Deleted(chatId, gone)]);
    }

    /// <summary>Reads the folder again, and tells the clients what was added and removed since the last time.</summary>
    private void Scan()
    {
        if (Folder is null)
        {
            return;
        }

        var updates = new List<Update>();
        lock (_gate)
        {
            var before = _now;
            var known = before.Channels.Values.SelectMany(c => c.Posts.Values).ToDictionary(p => p.Path, StringComparer.Ordinal);
            var others = (Setting("others") ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var channels = ImmutableDictionary.CreateBuilder<long, Channel>();
            try
            {
                foreach (var directory in Directory.EnumerateDirectories(Folder))
                {
                    var title = Path.GetFileName(directory);
                    if (title.StartsWith('.'))
                    {
                        continue;
                    }
                    var theirs = others.Contains(title, StringComparer.OrdinalIgnoreCase);
                    var posts = ImmutableSortedDictionary.CreateBuilder<long, Post>();
                    foreach (var path in Directory.EnumerateFiles(directory).Order(StringComparer.Ordinal))
                    {
                        if (Path.GetFileName(path).StartsWith('.'))
                        {
                            continue;
                        }
                        // Files of the same millisecond whose names hash alike take the next free id.
                        var post = PostOf(path, theirs, known);
                        while (posts.ContainsKey(post.MessageId))
                        {
                            post = post with { MessageId = post.MessageId + 1 };
                        }
                        posts[post.MessageId] = post;
                    }
                    var supergroupId = 1_000_000_000 + Hash(title) % 1_000_000_000;
                    channels[-1_000_000_000_000 - supergroupId] = new Channel(-1_000_000_000_000 - supergroupId, supergroupId, title, theirs, posts.ToImmutable());
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A folder changing while it is read is read again next time.
                return;
            }

            var avatarPath = Path.Combine(Folder, AvatarFile);
            var avatar = System.IO.File.Exists(avatarPath) ? PostOf(avatarPath, true, known) : null;
            var now = new Snapshot(channels.ToImmutable(), channels.Values.SelectMany(c => c.Posts.Values)
                .Append(avatar).OfType<Post>().ToImmutableDictionary(post => post.FileId), avatar);
            Volatile.Write(ref _now, now);

            foreach (var channel in now.Channels.Values)
            {
                var old = before.Channels.GetValueOrDefault(channel.ChatId)?.Posts ?? ImmutableSortedDictionary<long, Post>.Empty;
                updates.AddRange(channel.Posts.Values.Where(post => !old.ContainsKey(post.MessageId))
                    .Select(post => new Update.UpdateNewMessage { Message = StandInSession.MessageOf(channel, post, null) }));
            }
            foreach (var channel in before.Channels.Values)
            {
                var still = now.Channels.GetValueOrDefault(channel.ChatId)?.Posts ?? ImmutableSortedDictionary<long, Post>.Empty;
                var gone = channel.Posts.Keys.Where(id => !still.ContainsKey(id)).ToList();
                if (gone.Count > 0)
                {
                    updates.Add(Deleted(channel.ChatId, gone));
                }
            }
        }
        Tell(updates);
    }

    private static Update Deleted(long chatId, List<long> ids) =>
        new Update.UpdateDeleteMessages { ChatId = chatId, MessageIds = [.. ids], IsPermanent = true, FromCache = false };

    private void Tell(IReadOnlyList<Update> updates)
    {
        StandInSession[] sessions;
        lock (_gate)
        {
            sessions = [.. _sessions];
        }
        foreach (var update in updates)
        {
            foreach (var session in sessions)
            {
                session.Deliver(update);
            }
        }
    }

    /// <summary>
    /// One file as a message. Its id follows the file's time, so it is the same after a restart and a
    /// later file has a higher one.
    /// </summary>
    private Post PostOf(string path, bool theirs, Dictionary<string, Post> known)
    {
        var info = new FileInfo(path);
        var millis = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds();
        if (known.TryGetValue(path, out var same) && same.Millis == millis && same.Size == info.Length)
        {
            return same;
        }

        if (!_fileIds.TryGetValue(path, out var fileId))
        {
            _fileIds[path] = fileId = _fileIds.Count + 1;
        }
        var extension = info.Extension.ToLowerInvariant();
        var kind = extension is ".jpg" or ".jpeg" ? Kind.Photo : extension is ".mp4" or ".mov" or ".m4v" ? Kind.Video : Kind.Document;
        var (width, height) = kind == Kind.Photo ? JpegSize(path) : (0, 0);
        var date = DateTimeOffset.FromUnixTimeMilliseconds(millis).ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return new Post((millis << 10) | (Hash(info.Name) & 0x3FF), fileId, path, info.Name, kind,
            MimeTypes.GetValueOrDefault(extension, "application/octet-stream"), info.Length, millis, width, height,
            theirs ? null : $"{date}\n{millis.ToString(CultureInfo.InvariantCulture)}\n{info.Name}");
    }

    private static readonly Dictionary<string, string> MimeTypes = new()
    {
        [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif",
        [".webp"] = "image/webp", [".heic"] = "image/heic", [".mp4"] = "video/mp4", [".mov"] = "video/quicktime",
        [".m4v"] = "video/x-m4v", [".pdf"] = "application/pdf", [".txt"] = "text/plain", [".zip"] = "application/zip",
    };

    /// <summary>The width and height a JPEG's frame header gives; zero when there is none.</summary>
    private static (int Width, int Height) JpegSize(string path)
    {
        try
        {
            using var reader = new BinaryReader(System.IO.File.OpenRead(path));
            if (reader.ReadByte() != 0xFF || reader.ReadByte() != 0xD8)
            {
                return (0, 0);
            }
            while (reader.ReadByte() == 0xFF)
            {
                var marker = reader.ReadByte();
                var length = reader.ReadByte() << 8 | reader.ReadByte();
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                {
                    reader.ReadByte();
                    var height = reader.ReadByte() << 8 | reader.ReadByte();
                    return (reader.ReadByte() << 8 | reader.ReadByte(), height);
                }
                reader.BaseStream.Seek(length - 2, SeekOrigin.Current);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
        return (0, 0);
    }

    /// <summary>FNV-1a: the same for the same text in every run, unlike string.GetHashCode.</summary>
    public static long Hash(string text)
    {
        var hash = 14695981039346656037UL;
        foreach (var b in Encoding.UTF8.GetBytes(text))
        {
            hash = (hash ^ b) * 1099511628211UL;
        }
        return (long)(hash & long.MaxValue);
    }

    public enum Kind { Photo, Video, Document }

    public sealed record Post(long MessageId, int FileId, string Path, string Name, Kind Kind, string MimeType,
        long Size, long Millis, int Width, int Height, string? Caption);

    /// <summary>A channel; <paramref name="Theirs"/> when the account only reads it.</summary>
    public sealed record Channel(long ChatId, long SupergroupId, string Title, bool Theirs, ImmutableSortedDictionary<long, Post> Posts);

    public sealed record Snapshot(ImmutableDictionary<long, Channel> Channels, ImmutableDictionary<int, Post> Files, Post? Avatar);
}
