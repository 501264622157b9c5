using Galvabex.App.Localisation;
using Galvabex.App.Sync;
using Galvabex.Mirror;

namespace Galvabex.App.Gallery;

/// <summary>
/// The sentence each entry of the transfers panel reads, to the <see cref="TransferState"/>
/// it stands for.
/// </summary>
/// <remarks>
/// A whole sentence rather than words joined at the view, because a sentence is what
/// translates. The received count is shown only while a transfer is active and both the
/// received and the total sizes are known, otherwise the total alone is.
/// </remarks>
public static class TransferWords
{
	/// <summary>The title and its state, as one reading line.</summary>
	public static string About(TransferRow row)
	{
		ArgumentNullException.ThrowIfNull(row);

		var state = Strings.Of(NameOf(row.State));
		// Received out of total is used only while active and with both sizes known, a finished or
		// stopped transfer shows just its total.
		var total = row is { State: TransferState.Downloading, Downloaded: { } downloaded } && row.Size is not null
			? Strings.Format(Text.TransferBytesOf, FileSizes.Say(downloaded), FileSizes.Say(row.Size))
			: FileSizes.Say(row.Size);
		// An empty size text leaves the state word alone, rather than followed by trailing spaces.
		return total.Length == 0 ? state : $"{state}  {total}";
	}

	/// <summary>The word a transfer in this stage reads as, as a reading key.</summary>
	public static Text NameOf(TransferState state)
	{
		return state switch
		{
			TransferState.Downloading => Text.TransferFetching,
			TransferState.Done => Text.TransferDone,
			TransferState.Skipped => Text.TransferSkipped,
			TransferState.Failed => Text.TransferFailed,
			TransferState.Stopped => Text.TransferStopped,
			_ => Text.TransferFailed
		};
	}
}
