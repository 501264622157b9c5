using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;

namespace Galvabex.App.Chrome;

/// <summary>
/// One running copy per data root. The first launch holds a named mutex for its root and listens
/// on a named pipe of the same name; a later launch on that root finds the mutex taken, knocks on
/// the pipe and gives way, and the first one hears the knock.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    /// <summary>How long a later launch waits for the first one to take its knock.</summary>
    private static readonly TimeSpan KnockWait = TimeSpan.FromSeconds(2);

    private readonly Mutex _claim;
    private readonly string _name;
    private readonly CancellationTokenSource _stop = new();
    private Action? _knocked;

    private SingleInstance(Mutex claim, string name)
    {
        _claim = claim;
        _name = name;
        _ = ListenAsync();
    }

    /// <summary>
    /// The claim on <paramref name="root"/>, or null when another copy already holds it; a later
    /// launch knocks on that copy first unless <paramref name="knock"/> is false.
    /// </summary>
    public static SingleInstance? Claim(string root, bool knock)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        string name = NameFor(root);
        var claim = new Mutex(false, name, out bool first);
        if (first)
            return new SingleInstance(claim, name);

        claim.Dispose();
        if (knock)
            Knock(name);
        return null;
    }

    /// <summary>What a later launch's knock does; it is called off the UI thread.</summary>
    public void OnKnock(Action knocked) => _knocked = knocked;

    public void Dispose()
    {
        _stop.Cancel();
        _claim.Dispose();
    }

    /// <summary>One name per root: the same folder, however spelled, gives the same name.</summary>
    private static string NameFor(string root)
    {
        string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        // Windows paths are the same folder in any case; elsewhere they are not.
        if (OperatingSystem.IsWindows())
            full = full.ToUpperInvariant();
        return "Galvabex-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(full)))[..32];
    }

    private static void Knock(string name)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out);
            pipe.Connect(KnockWait);
            pipe.WriteByte(1);
            pipe.Flush();
        }
        catch (Exception error) when (error is IOException or TimeoutException or UnauthorizedAccessException)
        {
            // The first copy is busy starting or ending; it still holds the root, so this one
            // still gives way.
        }
    }

    private async Task ListenAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                await using var pipe = new NamedPipeServerStream(_name, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false);
                byte[] knock = new byte[1];
                if (await pipe.ReadAsync(knock, _stop.Token).ConfigureAwait(false) > 0)
                    _knocked?.Invoke();
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (IOException)
            {
                // A knock that broke off is not worth more than the next one.
            }
        }
    }
}
