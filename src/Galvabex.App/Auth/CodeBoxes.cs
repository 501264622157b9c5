using System;
using Galvabex.App.Theme;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace Galvabex.App.Auth;

/// <summary>The boxes the code fills — one per character, the code's <see cref="TextBox"/> above.</summary>
/// <remarks>
/// One box per character of the code; an invisible text box over them takes the typing, and the
/// boxes are painted from its text.
/// </remarks>
internal sealed partial class CodeBoxes : Grid
{
    private readonly Border[] _frames;
    private readonly TextBlock[] _characters;
    private readonly TextBox _input;
    private bool _rewriting;
    private bool _focused;

    /// <summary>
    /// The boxes' two colours — waiting to be filled, and the one being typed into.
    /// </summary>
    private readonly SolidColorBrush _idle = new();
    private readonly SolidColorBrush _active = new();

    public CodeBoxes(int boxes)
    {
        // At least one box, so Count - 1 in Draw is never negative and the arrays are never empty.
        var count = Math.Max(1, boxes);
        _frames = new Border[count];
        _characters = new TextBlock[count];

        Width = CodeBoxLayout.RowWidth(count);
        Height = 50;

        var frames = new Canvas
        {
            Width = Width,
            Height = Height,
        };

        for (var box = 0; box < count; box++)
        {
            var character = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
                FontSize = 20,
                Foreground = _ink,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };

            var frame = new Border
            {
                Width = 40,
                Height = 50,
                BorderThickness = new Thickness(4),
                BorderBrush = _idle,
                CornerRadius = new CornerRadius(4),
                Child = character,
            };

            // 50 is one box and its gap, matching RowWidth.
            Canvas.SetLeft(frame, box * 50);
            frames.Children.Add(frame);
            _frames[box] = frame;
            _characters[box] = character;
        }

        _input = new TextBox
        {
            Width = Width,
            Height = Height,
            MaxLength = count,
            AcceptsReturn = false,
            TextWrapping = TextWrapping.NoWrap,
            // Invisible: the boxes are painted from its text.
            Opacity = 0,
        };

        // Typing, focus and the boxes' colours all follow the hidden text box; the boxes
        // themselves never take input.
        _input.TextChanged += (_, _) => OnTyped();
        _input.GotFocus += (_, _) => Focused(true);
        _input.LostFocus += (_, _) => Focused(false);

        Children.Add(frames);
        Children.Add(_input);

        Draw();
    }

    /// <summary>Fires once the boxes are full, with what they hold.</summary>
    public event EventHandler<string>? Completed;

    /// <summary>How many boxes there are — the code's length.</summary>
    public int Count => _frames.Length;

    /// <summary>What's been typed — every character, not the boxes it filled.</summary>
    public string Code => _input.Text;

    /// <summary>Empties the boxes after a wrong code.</summary>
    public void Clear()
    {
        // Set around the write so OnTyped ignores it and Completed can't fire while clearing.
        _rewriting = true;
        _input.Text = string.Empty;
        _rewriting = false;
        Draw();
    }

    /// <summary>Puts the input where typing belongs.</summary>
    public void TakeFocus() => _input.Focus(FocusState.Programmatic);

    /// <summary>Locks or unlocks the boxes.</summary>
    public void Enable(bool enabled) => _input.IsEnabled = enabled;

    /// <summary>Carries the palette's colours on.</summary>
    public void Paint(Palette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);
        _idle.Color = palette.WindowBgRipple;
        _active.Color = palette.WindowActiveTextFg;
        _ink.Color = palette.WindowFg;
    }

    /// <summary>Carries the window's colours onto the captions.</summary>
    private readonly SolidColorBrush _ink = new();

    /// <summary>
    /// Keeps what's typed to the boxes' count, fills them, and says when the code is whole.
    /// </summary>
    private void OnTyped()
    {
        // Ignores the change this class made itself, so the rewrite below doesn't run twice or
        // raise Completed twice.
        if (_rewriting)
        {
            return;
        }

        var text = Strip(_input.Text);

        // MaxLength cuts what's typed, but a paste goes around it.
        if (text.Length > Count)
        {
            text = text[..Count];
        }

        // Written back only when stripping or cutting changed it, and the caret moved to the end
        // so typing continues after the last character.
        if (!string.Equals(text, _input.Text, StringComparison.Ordinal))
        {
            _rewriting = true;
            _input.Text = text;
            _input.SelectionStart = text.Length;
            _rewriting = false;
        }

        Draw();

        // Fires on every change that leaves the boxes full, not only the first.
        if (text.Length == Count)
        {
            Completed?.Invoke(this, text);
        }
    }

    /// <summary>Remembers whether the field has focus and repaints the boxes.</summary>
    private void Focused(bool focused)
    {
        _focused = focused;
        Draw();
    }

    private void Draw()
    {
        var text = _input.Text;
        // The box after the last character is highlighted; once full, the last box stays
        // highlighted.
        var next = Math.Min(text.Length, Count - 1);

        for (var box = 0; box < Count; box++)
        {
            _characters[box].Text = box < text.Length ? new string(text[box], 1) : string.Empty;
            _frames[box].BorderBrush = _focused && box == next ? _active : _idle;
        }
    }
}
