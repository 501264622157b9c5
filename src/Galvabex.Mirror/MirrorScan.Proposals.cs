using System.IO;
using Galvabex.Data.Model;

namespace Galvabex.Mirror;

public sealed partial class MirrorScan
{
    /// <summary>
    /// Pairs each missing placement with an unclaimed local file of the length it recorded whose
    /// leading and trailing bytes are those recorded for it. A file is proposed for one placement
    /// at most, and is claimed when it is. A file that is not local, or cannot be read, is reported
    /// instead of read.
    /// </summary>
    private async Task<IReadOnlyList<ProposedIdentity>> ProposeAsync(
        List<MirrorPlacement> missing, Dictionary<string, FoundFile> files, List<string> failures,
        Func<string, CancellationToken, Task<byte[]>>? recordedHeadTail, CancellationToken cancellationToken)
    {
        var proposals = new List<ProposedIdentity>();
        if (missing.Count == 0 || recordedHeadTail is null) return proposals;

        var byLength = files.Values.Where(file => !file.Claimed).ToLookup(file => file.Length);
        foreach (var placement in missing)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (placement.Size is not { } size || !byLength[size].Any(file => !file.Claimed)) continue;

            var recorded = await recordedHeadTail(placement.Id, cancellationToken).ConfigureAwait(false);
            if (recorded.Length == 0) continue;

            foreach (var found in byLength[size])
            {
                if (found.Claimed) continue;
                if (found.HeadTail is null)
                {
                    // Reading a file that is not here would bring it down from the cloud.
                    if (found.NotHere)
                    {
                        if (!failures.Contains(found.RelativePath)) failures.Add(found.RelativePath);
                        continue;
                    }
                    try
                    {
                        found.HeadTail = await FileIdentity.HeadTailAsync(Path.Combine(_root, found.RelativePath), cancellationToken)
                            .ConfigureAwait(false);
                    }
                    catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                    {
                        // Read once: an empty fingerprint matches nothing.
                        found.HeadTail = [];
                        failures.Add(found.RelativePath);
                        continue;
                    }
                }

                if (!found.HeadTail.AsSpan().SequenceEqual(recorded)) continue;
                found.Claimed = true;
                proposals.Add(new ProposedIdentity(placement.Id, found.RelativePath, found.Length));
                break;
            }
        }
        return proposals;
    }
}
