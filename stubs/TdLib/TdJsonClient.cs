// Stand-in for the TDLib .NET binding's JSON client (td_send / td_receive). Behind it is not the
// native tdjson library but TdLib.Bindings.StandInSession, an in-process stand-in for the Telegram
// service (see README). Written from this project's callers.
using TdLib.Bindings;

namespace TdLib;

public interface ITdJsonClient : IDisposable
{
    /// <summary>Hands one JSON request over; may be called from any thread.</summary>
    void Send(string json);

    /// <summary>The next answer or update, or null when none came within the timeout.</summary>
    string? Receive(double timeoutSeconds);
}

public sealed class TdJsonClient : ITdJsonClient
{
    private readonly StandInSession _session = new(StandInWorld.Current());

    /// <summary>The stand-in has no request that can be run synchronously: the empty answer says so.</summary>
    public static string GlobalExecute(string json) => "";

    public void Send(string json) => _session.Send(json);

    public string? Receive(double timeoutSeconds) => _session.Receive(timeoutSeconds);

    public void Dispose() => _session.Dispose();
}
