using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Update = TdLib.TdApi.Update;

namespace Galvabex.Telegram;

/// <summary>
/// Fans out TDLib <see cref="Update"/> notifications to any number of independent subscribers.
/// Every subscriber reads from its own <see cref="Channel{T}"/>, so unrelated callers do not
/// share ordering or stall one another.
/// </summary>
/// <remarks>
/// Each subscriber gets its own bounded, drop-oldest channel: a subscriber that stops reading
/// cannot grow without bound or block publishing, and drops its oldest pending updates when it
/// falls behind. Dropped updates are counted in <see cref="Dropped"/>.
/// </remarks>
internal sealed class UpdateBroadcaster
{
    /// <summary>The bound on any single subscriber's pending-update channel.</summary>
    private const int SubscriberBufferCapacity = 256;
    private readonly Lock _gate = new();
    private Channel<Update>[] _subscribers = [];
    private bool _completed;
    private long _dropped;

    /// <summary>Delivers <paramref name="update"/> to every current subscriber.</summary>
    public void Publish(Update update)
    {
        // Reads the array without the lock; Add and Remove always swap in a new array and never
        // mutate the old one, so a snapshot stays valid while it is iterated.
        foreach (Channel<Update> subscriber in Volatile.Read(ref _subscribers))
        {
            // With DropOldest, TryWrite on an open channel does not fail; a full buffer evicts its
            // oldest item and counts it in Dropped instead of blocking the publisher.
            subscriber.Writer.TryWrite(update);
        }
    }

    /// <summary>Ends every active subscription; used on responder disposal.</summary>
    public void Complete()
    {
        Channel<Update>[] subscribers;
        using (_gate.EnterScope())
        {
            // Setting the flag under the same lock as Add means a subscriber arriving after
            // completion is completed at once rather than registered and never ended.
            _completed = true;
            subscribers = _subscribers;
            _subscribers = [];
        }

        foreach (Channel<Update> subscriber in subscribers)
        {
            // Completing outside the lock keeps reader continuations from running while the gate
            // is held.
            subscriber.Writer.TryComplete();
        }
    }

    /// <summary>
    /// Registers and streams one subscription. The subscription is removed when the
    /// returned sequence ends, is cancelled, or is disposed.
    /// </summary>
    public async IAsyncEnumerable<Update> Subscribe(
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        Channel<Update> channel = Channel.CreateBounded<Update>(new BoundedChannelOptions(
            SubscriberBufferCapacity)
        {
            FullMode = BoundedChannelFullMode.DropOldest,
            SingleReader = true,
            AllowSynchronousContinuations = false,
        }, _ => Interlocked.Increment(ref _dropped));
        Add(channel);
        try
        {
            await foreach (Update update in channel.Reader.ReadAllAsync(cancellationToken)
                .ConfigureAwait(false))
            {
                yield return update;
            }
        }
        finally
        {
            // Runs on normal end, cancellation or early disposal, so a departed reader stops
            // receiving writes.
            Remove(channel);
        }
    }

    private void Add(Channel<Update> channel)
    {
        using (_gate.EnterScope())
        {
            if (_completed)
            {
                // The channel completes immediately, so the caller's loop ends with no updates.
                channel.Writer.TryComplete();
                return;
            }

            // Copy-on-write: a fresh array of length n + 1, e.g. 2 subscribers become 3, so a
            // concurrent Publish never sees a partly built array.
            var next = new Channel<Update>[_subscribers.Length + 1];
            _subscribers.CopyTo(next, 0);
            next[_subscribers.Length] = channel;
            _subscribers = next;
        }
    }

    private void Remove(Channel<Update> channel)
    {
        using (_gate.EnterScope())
        {
            // Filters by reference, so removing a channel that is already gone leaves the array
            // unchanged.
            _subscribers = _subscribers.Where(subscriber => !ReferenceEquals(subscriber, channel))
                .ToArray();
        }
    }

    /// <summary>Counts updates shed because a subscriber did not read its bounded channel.</summary>
    public long Dropped => Interlocked.Read(ref _dropped);

    /// <summary>Number of channels currently receiving publications.</summary>
    public int SubscriberCount
    {
        get { using (_gate.EnterScope()) return _subscribers.Length; }
    }
}
