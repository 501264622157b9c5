using System;
using Galvabex.Telegram;

namespace Galvabex.App.Auth;

/// <summary>How the code's boxes are laid out — 40 wide, 10 apart, one per character.</summary>
public static class CodeBoxLayout
{
    /// <summary>The boxes there are until the server names a length.</summary>
    public const int DefaultBoxes = 5;

    /// <summary>The most boxes a row holds, whatever length the server names.</summary>
    public const int MaxBoxes = 32;

    /// <summary>How many boxes a code of this length needs.</summary>
    public static int BoxesFor(int codeLength)
    {
        // Zero or a negative length means the server named none, so the default applies.
        if (codeLength > 0)
        {
            // Capped so an oversized length can't widen the row past what the column can hold; 40
            // becomes 32.
            return Math.Min(codeLength, MaxBoxes);
        }

        return DefaultBoxes;
    }

    /// <summary>Whether the code is a word or a phrase, typed on one line rather than in boxes.</summary>
    public static bool IsFreeText(CodeShape shape) => shape != CodeShape.Digits;

    /// <summary>How wide a row of this many boxes is.</summary>
    public static double RowWidth(int boxes)
    {
        // No boxes is no width; the formula would give -10.
        if (boxes > 0)
        {
            // Each box is 40 wide with 10 between, none after the last: five boxes are 5·40 + 4·10
            // = 240.
            return boxes * 40d + (boxes - 1) * 10d;
        }

        return 0d;
    }

    /// <summary>Where the row starts to sit centred in the column.</summary>
    public static double RowLeft(int boxes, double columnWidth) =>
        Math.Max(0d, Math.Floor((columnWidth - RowWidth(boxes)) / 2d));
}
