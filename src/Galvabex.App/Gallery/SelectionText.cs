/*
 * Turns a count into one of six status-line phrases, choosing among three stored forms by the
 * language's plural rule. Each phrase has a pair of overloads. The one without a language reads
 * Strings.Current and forwards to the other. That one passes the phrase's one, few and many keys
 * to Say, and Say hands everything on to Strings.Plural, which makes the choice.
 */
using Galvabex.App.Localisation;

namespace Galvabex.App.Gallery;

/// <summary>
/// The status line's counted phrases, by language. Each phrase has three forms
/// (one, few, many), and the language's plural rule picks the one that fits the
/// count.
/// </summary>
public static class SelectionText
{
    /// <summary>
    /// Reads Strings.Current on every call, so a phrase built after a language switch comes out in
    /// the new language.
    /// </summary>
    public static string Count(int count) => Count(Strings.Current, count);

    public static string Count(Language language, int count) =>
        Say(language, count, Text.SelectionCountOne, Text.SelectionCountFew, Text.SelectionCountMany);

    public static string CopyingToFolder(int count) => CopyingToFolder(Strings.Current, count);

    public static string CopyingToFolder(Language language, int count) =>
        Say(language, count, Text.CopyingToFolderOne, Text.CopyingToFolderFew, Text.CopyingToFolderMany);

    public static string CopiedToFolder(int count) => CopiedToFolder(Strings.Current, count);

    public static string CopiedToFolder(Language language, int count) =>
        Say(language, count, Text.CopiedToFolderOne, Text.CopiedToFolderFew, Text.CopiedToFolderMany);

    public static string Saved(int count) => Saved(Strings.Current, count);

    public static string Saved(Language language, int count) =>
        Say(language, count, Text.SavedCopiesOne, Text.SavedCopiesFew, Text.SavedCopiesMany);

    public static string DeletedFromChannel(int count) => DeletedFromChannel(Strings.Current, count);

    public static string DeletedFromChannel(Language language, int count) =>
        Say(language, count, Text.DeletedFromChannelOne, Text.DeletedFromChannelFew, Text.DeletedFromChannelMany);

    public static string RemovedFromFolder(int count) => RemovedFromFolder(Strings.Current, count);

    public static string RemovedFromFolder(Language language, int count) =>
        Say(language, count, Text.RemovedFromFolderOne, Text.RemovedFromFolderFew, Text.RemovedFromFolderMany);

    /// <summary>
    /// Every phrase goes through this one point. The keys must keep the order one, few, many, which
    /// is the order Strings.Plural takes them.
    /// </summary>
    private static string Say(Language language, int count, Text one, Text few, Text many) =>
        Strings.Plural(language, count, one, few, many);
}
