/*
 * Checks the sizing rules for sign-in code boxes: how many boxes a code length gets, where their
 * row sits in a column, and which code shapes use free text instead.
 */
using Galvabex.App.Auth;
using Galvabex.Telegram;

namespace Galvabex.Tests.App.Auth;

public class CodeBoxLayoutTests
{
    [Fact]
    public void A_box_per_character_five_when_unnamed_and_at_most_thirty_two()
    {
        Assert.Equal(6, CodeBoxLayout.BoxesFor(6));
        Assert.Equal(CodeBoxLayout.DefaultBoxes, CodeBoxLayout.BoxesFor(0));
        Assert.Equal(CodeBoxLayout.MaxBoxes, CodeBoxLayout.BoxesFor(40));
    }

    [Fact]
    public void The_row_is_centred_in_the_column_and_never_starts_left_of_it()
    {
        Assert.Equal(240, CodeBoxLayout.RowWidth(5));
        // Five boxes span 240, so a column of 300 leaves (300 − 240) / 2 = 30 on each side; 32
        // boxes overflow the column and clamp to 0.
        Assert.Equal(30, CodeBoxLayout.RowLeft(5, 300));
        Assert.Equal(0, CodeBoxLayout.RowLeft(32, 300));
    }

    [Fact]
    public void Only_a_code_of_digits_goes_in_boxes()
    {
        Assert.False(CodeBoxLayout.IsFreeText(CodeShape.Digits));
        Assert.True(CodeBoxLayout.IsFreeText(CodeShape.Word));
        Assert.True(CodeBoxLayout.IsFreeText(CodeShape.Phrase));
    }
}
