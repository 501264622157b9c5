/*
 * Builds the delete prompt from counts alone: a title pluralised on the selection total, one
 * option for each scope that SelectionActions.ScopesFor allows, and a cancel label. Each option
 * gets a label and a detail line, and it warns when deleting from that scope would end some items
 * for ever.
 */
using System.Collections.Generic;
using System.Linq;
using Galvabex.App.Localisation;

namespace Galvabex.App.Gallery;

/// <summary>
/// Builds a question from facts, not from a view model.
/// </summary>
public static class DeleteConfirmation
{
    /// <summary>
    /// Uses the current language; the overload below takes any language.
    /// </summary>
    public static DeleteQuestion For(SelectionFacts facts, SelectionAbilities can)
        => For(Strings.Current, facts, can);

    public static DeleteQuestion For(
        Language language, SelectionFacts facts, SelectionAbilities can)
    {
        string title = Strings.Plural(language, facts.Total,
            Text.DeleteWhereTitleOne,
            Text.DeleteWhereTitleFew,
            Text.DeleteWhereTitleMany);

        List<DeleteOption> options = [];
        options.AddRange(SelectionActions.ScopesFor(facts, can)
            .Select(scope => Option(language, scope, facts)));

        return new DeleteQuestion(title, options.AsReadOnly(), Strings.Of(language, Text.Cancel));
    }

    private static DeleteOption Option(
        Language language, DeleteScope scope, SelectionFacts facts)
    {
        // Number of selected items that this scope would remove for good. It chooses the detail
        // text and sets Warns whenever it is above zero.
        int endsForEver = SelectionActions.EndsForEver(scope, facts);

        // Any scope other than Device or Cloud gets the Everywhere label.
        Text label = scope switch
        {
            DeleteScope.Device => Text.DeleteScopeDevice,
            DeleteScope.Cloud => Text.DeleteScopeCloud,
            _ => Text.DeleteScopeEverywhere,
        };

        // Arm order matters. Everywhere always gets its fixed detail, even when endsForEver is
        // above zero. A one-item selection is checked before the plural wording. For example,
        // Device with Total 1 and endsForEver 1 gives DeleteOnlyCopy, while Total 5 and
        // endsForEver 2 gives the last-copy plural for 2.
        string detail = scope switch
        {
            DeleteScope.Everywhere
            => Strings.Of(language, Text.DeleteScopeEverywhereDetail),

            _ when endsForEver > 0 && facts.Total == 1
            => Strings.Of(language, Text.DeleteOnlyCopy),

            _ when endsForEver > 0
            => Strings.Plural(language, endsForEver,
                Text.DeleteLastCopyOne,
                Text.DeleteLastCopyFew,
                Text.DeleteLastCopyMany),

            DeleteScope.Device
            => Strings.Of(language, Text.DeleteScopeDeviceDetail),

            _
            => Strings.Of(language, Text.DeleteScopeCloudDetail),
        };

        return new DeleteOption(scope, Strings.Of(language, label), detail, endsForEver > 0);
    }
}
