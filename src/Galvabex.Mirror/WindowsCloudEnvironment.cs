/*
 * Gives the detector the Windows platform: the Cloud Files API query for a path, OneDrive folders
 * from the current user's registry, environment variables, text file reads, file attributes and
 * link targets. Each member catches the exceptions it expects and returns null, an empty list or a
 * non-committal answer instead, so anything unreadable reaches the detector as absence. Only a
 * zero result from the API yields SyncRoot; the detector then skips its known-root and link
 * checks.
 */
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Galvabex.Mirror;

/// <summary>
/// The operating system as the detector reads it. Answers "nothing is there" from anything it
/// cannot see, which is the detector's fail-open behaviour.
/// </summary>
internal sealed class WindowsCloudEnvironment : ICloudEnvironment
{
    /// <summary>
    /// Passed as the info class to CfGetSyncRootInfoByPath; ProviderName reads the buffer assuming
    /// the layout returned for this class, so the two must change together.
    /// </summary>
    private const int SyncRootInfoProvider = 2;

    // CF_SYNC_ROOT_PROVIDER_INFO ByteOffset of ProviderName, and the buffer it is read into.
    private const int ProviderNameOffset = 4;
    /// <summary>
    /// 510 bytes is 255 UTF-16 characters; starting at offset 4 the field ends at byte 514, inside
    /// the 1024-byte buffer.
    /// </summary>
    private const int ProviderNameBytes = 510;
    private const int ProviderInfoBytes = 1024;
    private const string OneDriveAccountsKey = @"Software\Microsoft\OneDrive\Accounts";

    // Results after which the question counts as not answered.
    private const int ErrorFileNotFound = unchecked((int)0x80070002);
    private const int ErrorPathNotFound = unchecked((int)0x80070003);
    private const int ErrorAccessDenied = unchecked((int)0x80070005);
    private const int ErrorNotReady = unchecked((int)0x80070015);
    private const int ErrorBadNetPath = unchecked((int)0x80070035);
    private const int ErrorInvalidParameter = unchecked((int)0x80070057);

    /// <summary>
    /// ExactSpelling binds the entry point by this exact name, and CharSet.Unicode marshals the
    /// path as UTF-16.
    /// </summary>
    [DllImport("cldapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int CfGetSyncRootInfoByPath(
        string filePath,
        int infoClass,
        byte[] infoBuffer,
        uint infoBufferLength,
        out uint returnedLength);

    public CloudFilesAnswer AskCloudFilesApi(string fullPath)
    {
        ArgumentNullException.ThrowIfNull(fullPath);

        // Unavailable, like Indeterminate, leaves Detect's ruledOut false, so known roots and
        // links are still checked.
        if (!OperatingSystem.IsWindows())
        {
            return CloudFilesAnswer.Unavailable;
        }

        var buffer = new byte[ProviderInfoBytes];
        int hr;
        try
        {
            // The returned length is discarded; ProviderName reads its fixed window of the buffer
            // regardless.
            hr = CfGetSyncRootInfoByPath(fullPath, SyncRootInfoProvider, buffer, (uint)buffer.Length, out _);
        }
        catch (Exception exception)
            when (exception is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
            // cldapi.dll is missing before Windows 10 version 1709; the remaining surfaces decide.
            return CloudFilesAnswer.Unavailable;
        }

        if (hr == 0)
        {
            return new CloudFilesAnswer
            {
                Outcome = CloudFilesOutcome.SyncRoot,
                ProviderName = ProviderName(buffer),
                HResult = hr,
            };
        }

        // These are Win32 errors wrapped as HRESULTs; for example an access-denied path becomes
        // Indeterminate. Any other nonzero result becomes NotASyncRoot, which Detect records as
        // CloudFilesApiAnswered while still trying known roots.
        bool unanswered = hr is ErrorFileNotFound or ErrorPathNotFound or ErrorAccessDenied
            or ErrorNotReady or ErrorBadNetPath or ErrorInvalidParameter;

        return new CloudFilesAnswer
        {
            Outcome = unanswered ? CloudFilesOutcome.Indeterminate : CloudFilesOutcome.NotASyncRoot,
            HResult = hr,
        };
    }

    public IReadOnlyList<string> OneDriveAccountFolders()
    {
        if (!OperatingSystem.IsWindows())
        {
            return [];
        }

        try
        {
            using var accounts = Registry.CurrentUser.OpenSubKey(OneDriveAccountsKey);
            if (accounts is null)
            {
                return [];
            }

            var folders = new List<string>(capacity: 2);
            foreach (var account in accounts.GetSubKeyNames())
            {
                using var key = accounts.OpenSubKey(account);
                // A UserFolder value that is missing, not a string, or empty is skipped rather
                // than added as a root.
                if (key?.GetValue("UserFolder") is string folder && folder.Length > 0)
                {
                    folders.Add(folder);
                }
            }

            return folders;
        }
        catch (Exception exception)
            when (exception is SecurityException or UnauthorizedAccessException or IOException)
        {
            return [];
        }
    }

    public string? EnvironmentVariable(string name)
    {
        return Environment.GetEnvironmentVariable(name);
    }

    public string? ReadTextFile(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException or ArgumentException
                or NotSupportedException or SecurityException)
        {
            return null;
        }
    }

    public FileAttributes? AttributesOf(string path)
    {
        try
        {
            return File.GetAttributes(path);
        }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException or ArgumentException
                or NotSupportedException)
        {
            return null;
        }
    }

    public string? LinkTargetOf(string path)
    {
        try
        {
            // Directories need DirectoryInfo and everything else FileInfo; LinkTarget is null when
            // the entry is not a link, which Redirected treats as an unreadable target.
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            return info.LinkTarget;
        }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException or ArgumentException
                or NotSupportedException or SecurityException)
        {
            return null;
        }
    }

    private static string? ProviderName(byte[] buffer)
    {
        // Reinterprets the bytes as chars in place; with no terminator all 255 characters become
        // the name.
        var field = MemoryMarshal.Cast<byte, char>(buffer.AsSpan(ProviderNameOffset, ProviderNameBytes));
        int terminator = field.IndexOf('\0');
        string name = new(terminator < 0 ? field : field[..terminator]);
        // An empty name becomes null; Detect additionally turns a whitespace-only name into a null
        // provider.
        return name.Length == 0 ? null : name;
    }
}
