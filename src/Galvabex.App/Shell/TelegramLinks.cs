using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Galvabex.App.Shell;

/// <summary>
/// Where the reader reaches out to Telegram from, and how it opens it.
/// </summary>
/// <remarks>
/// The reader only ever hands a Telegram address to the shell that owns it.
/// </remarks>
internal static class TelegramLinks
{
    /// <summary>
    /// The Premium offer, opened inside Telegram, which is the deep link Telegram registers for it.
    /// </summary>
    public static readonly Uri Premium = new("tg://premium_offer");

    /// <summary>
    /// The Premium page on the web, for a reader opening it in a browser.
    /// </summary>
    public static readonly Uri PremiumOnTheWeb = new("https://telegram.org/faq_premium");

    /// <summary>
    /// Offers Premium, opening Telegram itself when it is installed and the web page when it is not.
    /// </summary>
    /// <remarks>
    /// The fallback is the page a reader without the official client can use, rather than an error.
    /// </remarks>
    public static void OpenPremium() => Open(TelegramInstalled() ? Premium : PremiumOnTheWeb);

    /// <summary>
    /// Whether the official client has claimed its deep link on this machine.
    /// </summary>
    /// <remarks>
    /// The registration Telegram Desktop writes when it is installed and run. Reading the merged classes root sees both a per-user and a system-wide install.
    /// </remarks>
    private static bool TelegramInstalled()
    {
        try
        {
            using var tg = Registry.ClassesRoot.OpenSubKey("tg");
            // Only a key carrying the "URL Protocol" value counts, so a bare "tg" key with no
            // protocol marker reads as not installed.
            return tg?.GetValue("URL Protocol") is not null;
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            // A registry that cannot be read is treated as no client, which sends the reader to
            // the web page instead.
            return false;
        }
    }

    /// <summary>
    /// Hands an address to the shell, which is what a link click does and what both doors of the widget share.
    /// </summary>
    private static void Open(Uri link)
    {
        try
        {
            // UseShellExecute is what lets a tg: or https: address open in whatever handles it;
            // the returned process is only disposed, never waited on.
            using var handed = Process.Start(new ProcessStartInfo
            {
                FileName = link.AbsoluteUri,
                UseShellExecute = true,
            });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            // No shell association is installed, and the reader stays where it was.
        }
    }
}
