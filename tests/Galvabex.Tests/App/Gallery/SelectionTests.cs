/*
 * Checks the gallery's selection rules: shift and control clicks against an anchor, day headers
 * that take or release a whole day, drag painting that flips each item it first crosses, and the
 * delete and menu choices offered for a selection. Add and Remove report whether the selection
 * changed, and several assertions rely on this. The helpers rebuild the grid's own steps from
 * these parts.
 */
using Galvabex.App.Gallery;
using Galvabex.App.Localisation;
using Galvabex.Data.Model;

namespace Galvabex.Tests.App.Gallery;

public sealed class SelectionTests
{
    private static readonly string[] Ids = ["a", "b", "c", "d", "e", "f"];

    /// <summary>A shift-click as the grid makes it: the run from the anchor's index to the item, added whole.</summary>
    private static bool Extend(Selection selection, int index)
    {
        // An anchor missing from the ids gives index −1, which Between treats as the item alone.
        var range = SelectionRange.Between(Array.IndexOf(Ids, selection.Anchor), index, Ids.Length);
        return range.Count > 0 && selection.Add(new ArraySegment<string>(Ids, range.First, range.Count));
    }

    /// <summary>A click on a day's header as the grid makes it.</summary>
    private static bool TakeDay(Selection selection, IReadOnlyList<string> day) =>
        DaySelection.TakesTheDay(DaySelection.Fill(day, selection)) ? selection.Add(day) : selection.Remove(day);

    [Fact]
    public void ShiftExtendsFromTheAnchorEitherWayAndOnlyAdds()
    {
        var selection = new Selection();
        // Toggling sets the anchor, so the next shift-click counts from e.
        selection.Toggle("e");
        Assert.True(Extend(selection, 2));
        Assert.Equal(["c", "d", "e"], selection.Keys.Order());

        selection.Toggle("a");  // the anchor moves to the item clicked
        Assert.True(Extend(selection, 1));
        Assert.Equal(["a", "b", "c", "d", "e"], selection.Keys.Order());
        // a is already chosen, so the run from a to a adds nothing and Add reports no change.
        Assert.False(Extend(selection, 0));
        Assert.Equal(new ItemRange(3, 4), SelectionRange.Between(-1, 3, 6));  // an anchor gone gives the item alone
        // Shift wins over control.
        Assert.Equal(ClickAction.Extend, SelectionKeys.Click(control: true, shift: true, selecting: false));
        Assert.Equal(ClickAction.Toggle, SelectionKeys.Click(control: false, shift: false, selecting: true));
        Assert.Equal(ClickAction.Open, SelectionKeys.Click(control: false, shift: false, selecting: false));
        Assert.Equal(EscapeInGrid.PassItOn, SelectionKeys.Escape(hasSelection: false));
    }

    [Fact]
    public void ADayHeaderTakesAPartDayWholeAndLetsAWholeDayGo()
    {
        var selection = new Selection();
        string[] day = ["b", "c", "d"];
        selection.Toggle("c");
        // One of the three chosen counts as part of the day, so the header takes the rest.
        Assert.Equal(DayFill.Some, DaySelection.Fill(day, selection));

        Assert.True(TakeDay(selection, day));
        Assert.Equal(DayFill.All, DaySelection.Fill(day, selection));
        // A full day is let go whole, leaving nothing chosen.
        Assert.True(TakeDay(selection, day));
        Assert.True(selection.IsEmpty);
        Assert.Equal(DayFill.None, DaySelection.Fill([], selection));
    }

    [Fact]
    public void ALineOfPaintGivesEveryItemItCrossesTheOppositeOfWhereItStarted()
    {
        var selection = new Selection();
        selection.Add(["b", "d"]);
        // The line starts by flipping the first item, so an unchosen a is to be chosen.
        var paint = new DragPaint("a", selection.Contains("a"));
        Assert.Equal(new PaintStep("a", true), paint.Start);
        selection.Add([paint.Start.Id]);

        foreach (var id in new[] { "b", "c", "d", "c", "a" })
        {
            // Items already in the state the line gives, b and d, and c when it is crossed a
            // second time, yield no step.
            if (paint.Over(id, selection.Contains(id)) is { } step)
            {
                Assert.True(step.Chosen ? selection.Add([step.Id]) : selection.Remove([step.Id]));
            }
        }
        Assert.Equal(["a", "b", "c", "d"], selection.Keys.Order());

        var unpaint = new DragPaint("a", wasChosen: true);
        Assert.False(unpaint.Start.Chosen);
        Assert.Equal(new PaintStep("b", false), unpaint.Over("b", true));
        Assert.Null(unpaint.Over("b", false));  // crossed again on the way back
        Assert.Null(unpaint.Over("f", false));  // already as the line leaves it

        Assert.Equal(5, DragPaint.Samples(0, 0, 30, 25));
        Assert.Equal(0, DragPaint.Samples(7, 7, 7, 7));
        // Scroll speed is negative towards the top edge and faster nearer to it, zero in the
        // middle, positive at the bottom, and mirrored at 100 past either edge.
        Assert.True(DragPaint.ScrollSpeed(0, 600) < DragPaint.ScrollSpeed(30, 600));
        Assert.True(DragPaint.ScrollSpeed(30, 600) < 0);
        Assert.Equal(0, DragPaint.ScrollSpeed(300, 600));
        Assert.True(DragPaint.ScrollSpeed(590, 600) > 0);
        Assert.Equal(DragPaint.ScrollSpeed(700, 600), -DragPaint.ScrollSpeed(-100, 600));
    }

    [Fact]
    public void TheDeleteQuestionOffersOnlyTheScopesTheAppCanCarryOut()
    {
        var facts = new SelectionFacts(Total: 3, Mirrored: 1, Declined: 0, WholeSelection: true);
        DeleteScope[] Scopes(SelectionAbilities can, int mirrored = 1) =>
            [.. DeleteConfirmation.For(Language.English, facts with { Mirrored = mirrored }, can).Options.Select(o => o.Scope)];

        // With the first ability off only Cloud is left, with the second off only Device, and
        // without the third nothing is offered; with no item mirrored only Cloud is left.
        Assert.Equal([DeleteScope.Device, DeleteScope.Cloud, DeleteScope.Everywhere], Scopes(new(true, true, true)));
        Assert.Equal([DeleteScope.Cloud], Scopes(new(false, true, true)));
        Assert.Equal([DeleteScope.Device], Scopes(new(true, false, true)));
        Assert.Empty(Scopes(new(true, true, false)));
        Assert.Empty(Scopes(new(false, false, true)));
        Assert.Equal([DeleteScope.Cloud], Scopes(new(true, true, true), mirrored: 0));

        var question = DeleteConfirmation.For(Language.English, facts, new(true, true, true));
        Assert.Equal(Strings.Plural(Language.English, 3, Text.DeleteWhereTitleOne, Text.DeleteWhereTitleFew, Text.DeleteWhereTitleMany), question.Title);
        // Deleting from the device alone does not warn, while the cloud and everywhere choices do.
        Assert.Equal([false, true, true], question.Options.Select(o => o.Warns));
        // The count 2 is the three items less the one mirrored.
        Assert.Equal(Strings.Plural(Language.English, 2, Text.DeleteLastCopyOne, Text.DeleteLastCopyFew, Text.DeleteLastCopyMany), question.Options[1].Detail);
        // A single unmirrored item deleted from the cloud is told it is the only copy.
        Assert.Equal(Strings.Of(Language.English, Text.DeleteOnlyCopy),
            DeleteConfirmation.For(Language.English, new SelectionFacts(1, 0, 0, false), new(false, true, true)).Options[0].Detail);
    }

    [Fact]
    public void MenusOfferWhatTheSelectionAllowsInGroupOrder()
    {
        var one = SelectionActions.For(new SelectionFacts(1, 1, 0, false), new(true, true, true));
        Assert.Equal([ItemAction.CopyImage, ItemAction.SaveACopy, ItemAction.ShowInExplorer, ItemAction.Open, ItemAction.Select, ItemAction.Delete], one);
        Assert.Equal([ItemAction.SaveACopy, ItemAction.ShowInExplorer, ItemAction.Delete], SelectionActions.IconsInTheViewer(SelectionActions.InTheViewer(one)));
        // Lines fall above SaveACopy and Delete, splitting the menu into three groups.
        Assert.Equal([false, true, false, false, false, true], one.Select((_, i) => SelectionActions.LineAbove(one, i)));

        // Four items with the second ability off leave only copying to a folder and deleting.
        var many = SelectionActions.For(new SelectionFacts(4, 1, 0, true), new(true, false, true));
        Assert.Equal([ItemAction.CopyToFolder, ItemAction.Delete], many);
        Assert.All(SelectionActions.OnTheBar, action => Assert.NotEqual(string.Empty, ItemMenu.GlyphOf(action)));
    }

    [Fact]
    public void DeletedRowsUnlinkWhatTheFolderHoldsAndDropTheRest()
    {
        var fate = DeletedRows.Split(["a", "b", "c", "d"], new Dictionary<string, MirrorState>
        {
            ["a"] = MirrorState.Mirrored, ["b"] = MirrorState.Wanted, ["c"] = MirrorState.Declined,
        });

        Assert.Equal(["a"], fate.Unlink);
        // Only mirrored rows are unlinked, and wanted, declined and unlisted rows are dropped.
        Assert.Equal(["b", "c", "d"], fate.Drop);
    }
}
