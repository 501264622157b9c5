using Galvabex.App.Theme;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Shell;

/// <summary>
/// An action a toast can offer, named for what it does rather than how it is shown.
/// </summary>
public sealed record ToastAction(string Label, Action Run);

/// <summary>
/// A quiet note that fades away, for an action a click made and the document behind it has to show.
/// </summary>
/// <remarks>
/// Raised rather than modal, because a copy is not the user's attention. It does not take focus, and it is announced through Automation rather than stealing the screen reader's place.
/// </remarks>
internal sealed class Toast : Grid
{
    private readonly ProgressRing _ring;
    private readonly TextBlock _words;
    private readonly Run _linkWords = new();
    private readonly TextBlock _link;
    private readonly DispatcherQueueTimer _linger;
    private ToastAction? _action;
    private bool _lingers;
    private bool _hovered;

    public Toast(DispatcherQueue queue)
    {
        ArgumentNullException.ThrowIfNull(queue);

        MaxWidth = 480;
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Bottom;
        Visibility = Visibility.Collapsed;

        // A ring, shown while a note is still working.
        _ring = new ProgressRing
        {
            Width = 16,
            Height = 16,
            Foreground = new SolidColorBrush(Palette.ToastFg),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            IsActive = false,
            Visibility = Visibility.Collapsed,
        };

        _words = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            Foreground = new SolidColorBrush(Palette.ToastFg),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };

        // The action is a link at the end of the line.
        _link = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(20, 0, 0, 0),
            Visibility = Visibility.Collapsed,
        };
        var hyperlink = new Hyperlink
        {
            Foreground = new SolidColorBrush(Palette.ToastLinkFg),
            UnderlineStyle = UnderlineStyle.None,
        };
        hyperlink.Inlines.Add(_linkWords);
        // Goes through Act, so the note is put away before the action runs.
        hyperlink.Click += (_, _) => Act();
        _link.Inlines.Add(hyperlink);

        var line = new Grid();
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        line.Children.Add(_ring);
        line.Children.Add(_words);
        line.Children.Add(_link);
        // The ring stays in column 0, the default, and collapses to nothing there when no work is
        // shown.
        Grid.SetColumn(_words, 1);
        Grid.SetColumn(_link, 2);

        Children.Add(new Border
        {
            // Opaque rather than see-through, so the dark chrome of an open window cannot read through it.
            Background = new SolidColorBrush(Palette.ToastBg),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(20, 12, 20, 12),
            Child = line,
        });

        _linger = queue.CreateTimer();
        _linger.IsRepeating = false;
        _linger.Interval = TimeSpan.FromMilliseconds(4000);
        // A single tick, not repeating, so a note fades once and the timer sits idle until Linger
        // starts it again.
        _linger.Tick += (_, _) => Hide();

        // A reader holding the action is not yet choosing it, so the clock stops and only restarts once they have looked away.
        PointerEntered += (_, _) =>
        {
            _hovered = true;
            _linger.Stop();
        };
        PointerExited += (_, _) =>
        {
            _hovered = false;
            // Linger also checks whether the note should fade at all, so leaving a working or
            // staying note does not start the clock.
            Linger();
        };
    }

    /// <summary>
    /// Shows a note, and starts it dying if it is meant to.
    /// </summary>
    /// <remarks>
    /// Working notes, and notes asked to stay, remain until they are hidden; any other note fades after a few seconds unless the pointer rests on it.</remarks>
    public void Show(string text, bool working = false, ToastAction? action = null, bool stay = false)
    {
        ArgumentNullException.ThrowIfNull(text);

        // A new note replaces the old one's action and whether it fades, so an earlier action
        // cannot fire from the note now on screen.
        _action = action;
        _lingers = !working && !stay;
        _words.Text = text;
        _ring.IsActive = working;
        _ring.Visibility = working ? Visibility.Visible : Visibility.Collapsed;
        _linkWords.Text = action?.Label ?? string.Empty;
        _link.Visibility = action is null ? Visibility.Collapsed : Visibility.Visible;
        // Made visible before Linger, which only starts the clock for a note that is showing.
        Visibility = Visibility.Visible;
        Announce(text);

        // Stopping first restarts the full four seconds for each new note, rather than letting the
        // previous note's clock cut this one short.
        _linger.Stop();
        Linger();
    }

    /// <summary>
    /// Whether a note is on screen, so a caller can order one after another rather than letting one land over the other.
    /// </summary>
    public bool IsShowing => Visibility == Visibility.Visible;

    public void Hide()
    {
        // Stop first, so a fade already due cannot land after the note has left.
        _linger.Stop();
        // Dropping the action means a hidden note cannot run it later.
        _action = null;
        // A note hidden from under the pointer hears no exit; without this the next note's clock
        // would never start.
        _hovered = false;
        _ring.IsActive = false;
        Visibility = Visibility.Collapsed;
    }

    private void Linger()
    {
        if (_lingers && !_hovered && Visibility == Visibility.Visible)
            _linger.Start();
    }

    /// <summary>
    /// Answers an action and puts the note away, so it cannot be answered twice.
    /// </summary>
    private void Act()
    {
        // Taken before Hide clears it; the action runs after the note is gone, so if it shows a
        // new note, that note is not hidden straight away.
        var action = _action;
        Hide();
        action?.Run();
    }

    /// <summary>
    /// Offers the note to a screen reader, which a status TextBlock alone does not do for non-modal text.
    /// </summary>
    private void Announce(string text)
    {
        // Uses the peer the element already has, making one only when none exists yet; without a
        // peer there is nothing to announce through.
        var peer = FrameworkElementAutomationPeer.FromElement(_words)
                   ?? FrameworkElementAutomationPeer.CreatePeerForElement(_words);
        peer?.RaiseNotificationEvent(
            AutomationNotificationKind.ActionCompleted,
            AutomationNotificationProcessing.ImportantMostRecent,
            text,
            activityId: "GalvabexNotice");
    }
}
