using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using static TdLib.TdApi;
using Text = Galvabex.App.Localisation.Text;

namespace Galvabex.App.Auth;

/// <summary>
/// The phone number step: a country chosen from a drop-down of the countries TDLib supports, and the
/// trunk-less national number typed after it. The dial code is the same digits in both places, so
/// neither select drives the other: picking a country writes its code into the box beside the picker,
/// typing a known code selects that country, and pasting a whole number into the national box splits it
/// once the prefix is recognised.
/// </summary>
internal sealed class PhoneStep : IntroStep
{
    // The number row's top when the country picker sits on top of it: country, gap, row.
    private const double NumberRowTop = ControlTop + 67;

    private readonly ComboBox _country;
    private readonly TextBox _code;
    private readonly TextBox _number;
    private readonly List<Country> _countries = [];
    private readonly CancellationTokenSource _life = new();
    private bool _echoing;

    public PhoneStep(IntroPage host)
        : base(host)
    {
        _country = new ComboBox
        {
            Width = ControlWidth,
            Height = FieldHeight,
            IsEditable = true,
            PlaceholderText = Strings.Of(Text.PhoneCountry),
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 15,
        };
        Skin.Dress(_country);

        _code = Field(64, "+00");
        _number = Field(225, Strings.Of(Text.PhoneNumberPlaceholder));

        Add(_country, 0, ControlTop);
        Add(_code, 0, NumberRowTop);
        Add(_number, 75, NumberRowTop);

        _country.SelectionChanged += delegate { CountryPicked(); };
        _code.TextChanged += delegate { CodeTyped(); };
        _number.TextChanged += delegate { NumberTyped(); };

        _ = LoadCountriesAsync();
    }

    public override string Title => Strings.Of(Text.PhoneTitle);
    public override string Description => Strings.Of(Text.PhoneDescription);
    public override string ButtonText => Strings.Of(Text.ButtonNext);
    public override string LinkText => Strings.Of(Text.QuickLoginWithQr);
    public override bool HasBack => true;

    public override bool Accepts(AuthState state) => IntroFlow.Accepts(IntroStepKind.Phone, state);

    public override void TakeFocus() => _number.Focus(FocusState.Programmatic);

    public override void Submit()
    {
        if (!PhoneFormat.IsPlausible(_code.Text, _number.Text))
        {
            Host.Say(Strings.Of(Text.EnterYourPhoneNumber));
            return;
        }

        var wire = PhoneFormat.Wire(_code.Text, _number.Text);
        Host.RunAsync((auth, token) => auth.SendPhoneNumberAsync(wire, token));
    }

    public override void FollowLink() => Host.GoTo(IntroRoute.Qr);
    public override void GoBack() => Host.GoTo(IntroRoute.Qr);

    public override void Enable(bool enabled)
    {
        _country.IsEnabled = enabled;
        _code.IsEnabled = enabled;
        _number.IsEnabled = enabled;
    }

    public override void Closing()
    {
        // Cancelling stops a country request still in flight; the check lets Closing run twice
        // without throwing before the dispose.
        if (!_life.IsCancellationRequested)
            _life.Cancel();

        _life.Dispose();
    }

    protected override void Paint(Palette palette)
    {
        // The drop-down keeps the host skin, like every box of the intro.
    }

    public override void Retext()
    {
        _country.PlaceholderText = Strings.Of(Text.PhoneCountry);
        _number.PlaceholderText = Strings.Of(Text.PhoneNumberPlaceholder);
    }

    // ---------------------------------------------------------------------
    // The countries, asked once per step. Failure is the single row.
    // ---------------------------------------------------------------------

    /// <summary>
    /// Asks the server for the countries it will text. It is fetched afresh on each visit rather than
    /// cached. An account that cannot be reached still gets the plain single row: the server validates
    /// either way, and the input stage is not blocked on this.
    /// </summary>
    private async Task LoadCountriesAsync()
    {
        // With no client there is nothing to ask, so the step falls back to the code and number
        // row alone.
        if (Host.TryClient() is not { } client)
        {
            Degrade();
            return;
        }

        List<Country> found;
        try
        {
            // ConfigureAwait(false) leaves the UI thread, which is why every outcome below goes
            // back through DispatcherQueue before touching controls.
            var answer = await client.SendAsync(new GetCountries(), _life.Token).ConfigureAwait(false);
            found = Read(answer);
        }
        catch (Exception error) when (error is TdlibException or InvalidOperationException or OperationCanceledException)
        {
            // A closed page: this is only the drop-down, the server still takes the number.
            DispatcherQueue.TryEnqueue(Degrade);
            return;
        }

        // An empty list is treated like a failure: a picker with no rows would only take up space.
        if (found.Count == 0)
        {
            DispatcherQueue.TryEnqueue(Degrade);
            return;
        }

        DispatcherQueue.TryEnqueue(() => Fill(found));
    }

    /// <summary>
    /// Flattens the answer into pickable entries: one per country that is not hidden, under its first
    /// calling code. Hiding is the API's way of keeping a country dialable but out of the list.
    /// </summary>
    private static List<Country> Read(Countries? answer)
    {
        var result = new List<Country>();
        foreach (var info in answer?.Countries_ ?? [])
        {
            // Countries with no calling code cannot fill the code box, so they are skipped along
            // with hidden ones.
            if (info is null || info.IsHidden || info.CallingCodes is not { Length: > 0 } codes)
                continue;

            // Falls back to the English name when the localised one is missing; a country with
            // neither is dropped.
            var name = info.Name ?? info.EnglishName;
            var digits = PhoneFormat.DigitsOf(codes[0]);
            if (!string.IsNullOrEmpty(name) && digits.Length > 0)
                result.Add(new Country(name, digits));
        }

        // Sorted by the current culture so the list reads in the user's own alphabetical order.
        result.Sort((left, right) => string.Compare(left.Name, right.Name, StringComparison.CurrentCulture));
        return result;
    }

    /// <summary>
    /// Shows the country picker and puts the code and number boxes in the row beneath it, then matches
    /// any code already typed against the list.
    /// </summary>
    private void Fill(List<Country> found)
    {
        _countries.Clear();
        _countries.AddRange(found);
        // The picker shows names only; its indexes line up with _countries, which the sync
        // handlers rely on.
        _country.ItemsSource = found.ConvertAll(country => country.Name);

        _country.Visibility = Visibility.Visible;

        Canvas.SetTop(_code, NumberRowTop);
        Canvas.SetTop(_number, NumberRowTop);
        // Picks out the country for any code the user typed before the list arrived.
        CodeTyped();
    }

    /// <summary>Hides the picker and lifts the code and number boxes into its place.</summary>
    private void Degrade()
    {
        _country.Visibility = Visibility.Collapsed;

        Canvas.SetTop(_code, ControlTop);
        Canvas.SetTop(_number, ControlTop);
    }

    // ---------------------------------------------------------------------
    // Keeping the picker and the boxes in step. Both directions write the dial code back.
    // ---------------------------------------------------------------------

    /// <summary>A country was picked: its code goes into the box beside the picker.</summary>
    private void CountryPicked()
    {
        // An index outside the list is -1 when the code box matched nothing, or a stale row;
        // either way nothing is written back.
        if (_echoing || _country.SelectedIndex < 0 || _country.SelectedIndex >= _countries.Count)
            return;

        // The flag stops the write below from re-entering CodeTyped and re-selecting through the
        // code box.
        _echoing = true;
        _code.Text = '+' + _countries[_country.SelectedIndex].CallingCode;
        // Puts the caret after the code, so typing goes on at the end instead of at the start.
        _code.SelectionStart = _code.Text.Length;
        _echoing = false;
    }

    /// <summary>A code was typed into its box: it shows the clean form and shines on a known country.</summary>
    private void CodeTyped()
    {
        // Writes made by the other handlers set the flag; answering them would loop between the
        // two boxes.
        if (_echoing)
            return;

        var digits = PhoneFormat.Code(_code.Text);
        var clean = '+' + digits;
        _echoing = true;

        // Writing only when the text differs keeps the caret where the user left it during
        // ordinary typing.
        if (!string.Equals(clean, _code.Text, StringComparison.Ordinal))
        {
            _code.Text = clean;
            _code.SelectionStart = clean.Length;
        }

        // An empty code clears the picker rather than matching the first country that might share
        // no digits. When two countries share a code, the one picked stays; else the first in
        // name order wins.
        var picked = _country.SelectedIndex;
        var match = digits.Length == 0 ? -1
            : picked >= 0 && picked < _countries.Count && _countries[picked].CallingCode == digits ? picked
            : _countries.FindIndex(country => country.CallingCode == digits);
        // Setting SelectedIndex only on change avoids a SelectionChanged that the flag would
        // swallow anyway.
        if (match != _country.SelectedIndex)
            _country.SelectedIndex = match;

        _echoing = false;
    }

    /// <summary>
    /// Paste-safe splitting: a whole international number typed or pasted into the national box splits
    /// into the dial code and the rest once a known code leads it. A number whose prefix the list does
    /// not know, or a box that does not begin with '+', is left alone.
    /// </summary>
    private void NumberTyped()
    {
        // Without the country list there are no known prefixes to split on, so a pasted number
        // stays whole.
        if (_echoing || _number.Text.Length == 0 || _number.Text[0] != '+' || _countries.Count == 0)
            return;

        var parts = PhoneFormat.Split(_number.Text, _countries.ConvertAll(c => c.CallingCode));
        // An empty code means no known prefix leads the text; the box is left as typed.
        if (parts.CallingCode.Length == 0)
            return;

        // Guards the rewrite of the number box so this handler does not run again on its own
        // change.
        _echoing = true;
        _number.Text = parts.Number;
        _number.SelectionStart = parts.Number.Length;
        _echoing = false;

        // The flag is already down here, so this write fires CodeTyped; the explicit call after it
        // is then a no-op on the same text, but covers a text equal to what the box held.
        _code.Text = '+' + parts.CallingCode;
        CodeTyped();
    }

    private sealed record Country(string Name, string CallingCode);
}
