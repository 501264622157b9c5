using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Galvabex.App.Localisation;
using Galvabex.App.Theme;
using Galvabex.Telegram;
using Windows.System;

namespace Galvabex.App.Auth;

// One page of the sign-in walk: its own fields, its own drawing code, its own
// wording. Every position is a constant on a 300 x 406 canvas.
public abstract class IntroStep : Canvas
{
    /// <summary>
    /// The fields' fixed height, in canvas units; every field top is laid out around it.
    /// </summary>
    protected const double FieldHeight = 61;

    /// <summary>
    /// Where a step's first field sits, under the title and the description, and how wide the
    /// fields run: the whole column.
    /// </summary>
    protected const double ControlTop = 96;
    protected const double ControlWidth = 300;

    private readonly FieldSkin _skin = new();

    /// <summary>
    /// Every page is exactly 300 x 406, so all the constant positions in the subclasses share one
    /// frame.
    /// </summary>
    protected IntroStep(IntroPage host)
    {
        ArgumentNullException.ThrowIfNull(host);

        Host = host;
        Width = 300;
        Height = 406;
    }

    protected IntroPage Host { get; }
    protected ThemeMode Mode { get; private set; }
    protected FieldSkin Skin => _skin;

    // Wording of the centred headline, the lines under it and the primary button.
    public virtual string? Title => null;
    public virtual string? Description => null;
    public virtual string? ButtonText => null;

    // Small link under the button, centred. Null hides it.
    public virtual string? LinkText => null;
    public virtual double LinkTop => IntroPage.LinkTop;

    // Whether the back arrow appears on this page.
    public virtual bool HasBack => false;

    /// <summary>
    /// Whether this page is the one to show for the given state. The base page claims none.
    /// </summary>
    public virtual bool Accepts(AuthState state) => false;
    public virtual void Update(AuthState state) { }

    // Puts the caret in the step's field, or makes it announce itself.
    public virtual void TakeFocus() { }

    // Carries out this step's primary action.
    public virtual void Submit() { }

    // The small link under the button.
    public virtual void FollowLink() { }

    // Goes back a step, from inside the page.
    public virtual void GoBack()
    {
        Host.CancelLogin();
    }

    public virtual void Enable(bool enabled) { }

    public virtual void Closing() { }

    // Wording is resource-backed and every step re-reads it, so when the UI
    // language changes a page never keeps the wording it started with.
    public virtual void Retext() { }

    /// <summary>
    /// The skin is repainted before the page's own Paint. Its brushes are shared by every field
    /// already dressed, so those fields take the new colours in place and need not be rebuilt.
    /// </summary>
    public void UseTheme(ThemeMode mode)
    {
        Mode = mode;
        var palette = Palette.For(mode);
        _skin.Paint(palette);
        Paint(palette);
    }

    protected abstract void Paint(Palette palette);

    /// <summary>
    /// Positions are absolute canvas offsets. Nothing here measures or reflows, so a longer text
    /// needs a new constant.
    /// </summary>
    protected void Add(FrameworkElement element, double left, double top)
    {
        ArgumentNullException.ThrowIfNull(element);

        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        Children.Add(element);
    }

    /// <summary>
    /// Every field is dressed by the one shared skin, so a later UseTheme reaches it too.
    /// </summary>
    protected TextBox Field(double width, string placeholder)
    {
        var box = new TextBox
        {
            Width = width,
            Height = FieldHeight,
            PlaceholderText = placeholder,
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 15,
            AcceptsReturn = false,
            TextWrapping = TextWrapping.NoWrap,
        };
        _skin.Dress(box);
        return box;
    }

    protected PasswordBox Secret(double width, string placeholder)
    {
        var box = new PasswordBox
        {
            Width = width,
            Height = FieldHeight,
            PlaceholderText = placeholder,
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 15,
            PasswordRevealMode = PasswordRevealMode.Peek,
        };
        _skin.Dress(box);
        return box;
    }

    // Line spacing is pinned, not left to the renderer: the same point size must
    // occupy the same height everywhere the UI draws it.
    protected static TextBlock Line(string text, double size, double width,
        TextAlignment alignment = TextAlignment.Center) => new()
    {
        Text = text,
        Width = width,
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
        FontSize = size,
        TextAlignment = alignment,
        TextWrapping = TextWrapping.Wrap,
        LineHeight = 20,
    };
}
