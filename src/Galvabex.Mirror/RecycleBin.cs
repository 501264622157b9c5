using System.IO;
using System.Runtime.InteropServices;

namespace Galvabex.Mirror;

/// <summary>What became of a file sent to the Recycle Bin.</summary>
public enum RecycleOutcome
{
    Recycled,
    AlreadyAbsent,
    Failed,
}

/// <summary>
/// Sends files of the mirror folder to the Recycle Bin, where the user can take them back. Only at
/// the user's request: the engine never removes a file.
/// </summary>
public sealed class RecycleBin
{
    private const uint FoDelete = 3;
    private const ushort FofSilent = 0x0004;
    private const ushort FofNoConfirmation = 0x0010;
    private const ushort FofAllowUndo = 0x0040;
    private const ushort FofNoErrorUi = 0x0400;
    // A file the Recycle Bin cannot hold would be deleted outright; Windows asks first.
    private const ushort FofWantNukeWarning = 0x4000;
    private const int ErrorCancelled = 1223;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEOPSTRUCT
    {
        public IntPtr Hwnd;
        public uint Func;
        public string From;
        public string? To;
        public ushort Flags;
        [MarshalAs(UnmanagedType.Bool)] public bool AnyOperationsAborted;
        public IntPtr NameMappings;
        public string? ProgressTitle;
    }

    [DllImport("shell32.dll", EntryPoint = "SHFileOperationW", CharSet = CharSet.Unicode)]
    private static extern int SHFileOperation(ref SHFILEOPSTRUCT operation);

    /// <summary>
    /// Moves the file at <paramref name="path"/> to the Recycle Bin. Off Windows there is no Recycle
    /// Bin, and the file is left where it is.
    /// </summary>
    public Task<RecycleReport> RecycleAtUserRequestAsync(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);

        if (!File.Exists(path))
            return Task.FromResult(new RecycleReport { Outcome = RecycleOutcome.AlreadyAbsent, FilePath = path });

        if (!OperatingSystem.IsWindows())
        {
            var unsupported = new PlatformNotSupportedException("There is no Recycle Bin on this system.");
            return Task.FromResult(new RecycleReport
            {
                Outcome = RecycleOutcome.Failed,
                FilePath = path,
                HResult = unsupported.HResult,
                Detail = unsupported.Message,
            });
        }

        return Task.Run(() =>
        {
            var operation = new SHFILEOPSTRUCT
            {
                Func = FoDelete,
                // The list of files ends with a second NUL.
                From = Path.GetFullPath(path) + "\0",
                Flags = FofAllowUndo | FofNoConfirmation | FofSilent | FofNoErrorUi | FofWantNukeWarning,
            };
            var code = SHFileOperation(ref operation);
            if (code == 0 && operation.AnyOperationsAborted) code = ErrorCancelled;
            if (code == 0 && !File.Exists(path))
                return new RecycleReport { Outcome = RecycleOutcome.Recycled, FilePath = path };

            var error = new IOException(Marshal.GetPInvokeErrorMessage(code), code == 0 ? 0 : unchecked((int)0x80070000) | (code & 0xFFFF));
            return new RecycleReport
            {
                Outcome = RecycleOutcome.Failed,
                FilePath = path,
                HResult = error.HResult,
                Detail = error.Message,
            };
        });
    }
}
