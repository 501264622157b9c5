/*
 * Waits for a sign-in link and shows it as a scannable code above three numbered instructions. The
 * plate starts with a spinning ring; each WaitOtherDeviceConfirmation state passed to Update hands
 * its link to Draw, which swaps in a plate from QrPainter only when the link is new and encodes.
 * Numbered builds each instruction row and records its text block, localisation key, digit and
 * disc in parallel lists, which Retext and Paint later walk to re-read the strings and recolour.
 */
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Text = Galvabex.App.Localisation.Text;

namespace Galvabex.App.Auth;

/// <summary>
/// The quick code step: how the code is to be read, the code itself, and the way out to typing a
/// number. Each link TDLib sends is painted onto the plate as it comes.
/// </summary>
internal sealed class QrStep : IntroStep
{
    /// <summary>
    /// Rows sit 128/3 apart, so their tops fall at 232, about 274.67 and about 317.33.
    /// </summary>
    private const double StepPitch = 128d / 3;
    private const double DiscSize  = 20;

    private readonly Grid _plate;
    private readonly ProgressRing _waiting;
    private readonly TextBlock _heading;

    private readonly List<TextBlock> _lines = [];
    private readonly List<Text> _keys = [];
    private readonly List<TextBlock> _numbers = [];
    private readonly List<Ellipse> _discs = [];

    /// <summary>
    /// The link now on the plate; it stays null until a link encodes, so the first link that
    /// encodes is always drawn.
    /// </summary>
    private string? _link;

    public QrStep(IntroPage host)
        : base(host)
    {
        _waiting = new ProgressRing { Width = 24, Height = 24, IsActive = true, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        _plate = new Grid { Width = 180, Height = 180 };
        _plate.Children.Add(_waiting);
        Add(_plate, 60, 8);

        _heading = Line(Strings.Of(Text.QrHeading), 17, ControlWidth);
        _heading.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
        Add(_heading, 0, 196);

        Numbered(0, Text.QrStepOpenTelegram);
        Numbered(1, Text.QrStepGoToDevices);
        Numbered(2, Text.QrStepScan);
    }

    public override string LinkText => Strings.Of(Text.QrUsePhoneNumber);

    public override double LinkTop => 360;

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Qr, state);

    public override void Update(AuthState state)
    {
        // Any other state leaves the plate as it is.
        if (state is AuthState.WaitOtherDeviceConfirmation confirmation)
            Draw(confirmation.Link);
    }

    public override void FollowLink() => Host.GoTo(IntroRoute.Phone);

    public override void Retext()
    {
        _heading.Text = Strings.Of(Text.QrHeading);
        // Numbered adds to both lists together, so the double bound only guards against them ever
        // differing in length.
        for (var row = 0; row < _lines.Count && row < _keys.Count; row++)
            _lines[row].Text = Strings.Of(_keys[row]);
    }

    protected override void Paint(Palette palette)
    {
        _heading.Foreground = new SolidColorBrush(palette.WindowFg);
        _waiting.Foreground = new SolidColorBrush(Palette.Accent);
        foreach (var line in _lines)
            line.Foreground = new SolidColorBrush(palette.WindowSubTextFg);
        foreach (var disc in _discs)
            disc.Fill = new SolidColorBrush(Palette.Accent);
        // The digits take the night palette's foreground whatever palette is passed in, while the
        // discs beneath them take the accent.
        foreach (var number in _numbers)
            number.Foreground = new SolidColorBrush(Palette.Night.WindowFg);
    }

    /// <summary>
    /// Draws the code for the link TDLib last sent, unless that link is already on screen. A link that
    /// does not encode leaves the plate as it was.
    /// </summary>
    private void Draw(string link)
    {
        // An equal link returns before any encoding, so the plate on screen is kept as is.
        if (string.Equals(link, _link, StringComparison.Ordinal))
            return;

        // For a 25-module code, Measure tries module 6 (150 + 2 × 24 = 198, over 180) and settles
        // on module 5 with a 20-deep zone, a 165 plate.
        var plate = QrPainter.Plate(link, 180, 12);
        if (plate is null)
            return;

        // The link is recorded only after it encodes, so a failed link is tried again if it
        // arrives again.
        _link = link;
        plate.HorizontalAlignment = HorizontalAlignment.Center;
        plate.VerticalAlignment = VerticalAlignment.Center;
        // Clearing removes the waiting ring as well as any earlier plate.
        _plate.Children.Clear();
        _plate.Children.Add(plate);
    }

    private void Numbered(int index, Text key)
    {
        var disc = new Ellipse { Width = DiscSize, Height = DiscSize };
        // Any index above 1 shows "3".
        var number = new TextBlock
        {
            Text = index switch
            {
                0 => "1",
                1 => "2",
                _ => "3",
            },
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var dot = new Grid { Width = DiscSize, Height = DiscSize, VerticalAlignment = VerticalAlignment.Top };
        dot.Children.Add(disc);
        dot.Children.Add(number);

        var line = Line(Strings.Of(key), 13, double.NaN, TextAlignment.Left);
        line.Margin = new Thickness(12, 0, 0, 0);

        var row = new Grid { Width = ControlWidth };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(dot);
        row.Children.Add(line);
        Grid.SetColumn(line, 1);

        _discs.Add(disc);
        _numbers.Add(number);
        _lines.Add(line);
        _keys.Add(key);
        Add(row, 0, 232 + index * StepPitch);
    }
}
