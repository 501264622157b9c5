using System.ComponentModel;
using System.Diagnostics;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Shell;

/// <summary>
/// The page the work has a face on, and the single way the app reaches it.
/// </summary>
/// <remarks>
/// Done in the shell rather than in either widget, so a menu and a window share one way to reach it. This is the only place the reader ever hands a web address to the shell.
/// </remarks>
internal static class Website
{
    /// <summary>
    /// The page itself.
    /// </summary>
    public static readonly Uri Home = new("https://product-home.example/");

    /// <summary>
    /// Its name, printed rather than linked where a line wants to show where the link points.
    /// </summary>
    public const string Name = "product-home.example";

    /// <summary>
    /// Hands the page to the default browser.
    /// </summary>
    public static void Open()
    {
        try
        {
            // UseShellExecute hands the https address to the default browser; the returned process
            // is only disposed, never waited on.
            using var handed = Process.Start(new ProcessStartInfo
            {
                FileName = Home.AbsoluteUri,
                UseShellExecute = true,
            });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
            // No shell association is installed, and the reader stays where it was.
        }
    }

    /// <summary>
    /// A span of the name that opens the page when followed, for a line of copy that reads as one sentence.
    /// </summary>
    public static Hyperlink Link(Brush ink)
    {
        var link = new Hyperlink
        {
            Foreground = ink,
            UnderlineStyle = UnderlineStyle.None,
        };
        link.Inlines.Add(new Run { Text = Name });
        // Every link made here opens through Open, so a failed launch is swallowed the same way
        // for each.
        link.Click += (_, _) => Open();
        return link;
    }
}
