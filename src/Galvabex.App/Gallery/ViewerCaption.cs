using Galvabex.App.Localisation;
using Galvabex.Data.Model;

namespace Galvabex.App.Gallery;

/// <summary>
/// The lines a viewer puts with its picture: where the item is among those on the screen,
/// and what it is called and when it was taken, the name present only when there is one.
/// </summary>
/// <remarks>
/// A camera names its files IMG_4127, which says little about a photo, so the time it was
/// taken is always shown, with the file's name beside it for those that have one.
/// </remarks>
public static class ViewerCaption
{
	private const string Between = " • ";

	public static string Position(MessageKind kind, int index, int count)
	{
		// The index is zero-based and the text one-based, so the first of 12 reads as 1 of 12.
		return Strings.Format(KeyFor(kind), index + 1, count);
	}

	/// <summary>The file's name, kept as stored, and when the message says it was taken.</summary>
	public static string Line(string fileName, long createdAtMillis)
	{
		var taken = Moment(createdAtMillis);
		// An empty or null name leaves the time on its own, without a dangling separator.
		return string.IsNullOrEmpty(fileName) ? taken : fileName + Between + taken;
	}

	public static string Moment(long epochMillis)
	{
		// The stored time is UTC milliseconds, shown in the machine's local time but formatted in
		// the app's culture.
		var local = DateTimeOffset.FromUnixTimeMilliseconds(epochMillis).LocalDateTime;
		return Strings.Format(
			Text.ViewerTakenAt,
			local.ToString("d", Strings.Culture),
			local.ToString("t", Strings.Culture));
	}

	public static Text KeyFor(MessageKind kind)
	{
		return kind switch
		{
			MessageKind.Photo => Text.ViewerPhotoOfMany,
			MessageKind.Video => Text.ViewerVideoOfMany,
			_ => Text.ViewerFileOfMany
		};
	}
}
