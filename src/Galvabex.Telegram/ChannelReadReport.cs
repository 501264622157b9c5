/*
 * Immutable result record whose values are all fixed at creation through init accessors, so a
 * report cannot change once built.
 */
namespace Galvabex.Telegram;

using Galvabex.Data.Repositories;
using System.Runtime.CompilerServices;
using TdLib;
using static TdLib.TdApi;

public sealed record ChannelReadReport
{
	/// <summary>
	/// Required, so every object initializer must set it, while the other members default to zero,
	/// false or null.
	/// </summary>
	public required WalkOutcome Outcome { get; init; }

	public int FilesSeen { get; init; }
	public int Linked { get; init; }
	public int Added { get; init; }
	public int Skipped { get; init; }
	public int Vanished { get; init; }
	public int OwnDeletions { get; init; }
	public bool Swept { get; init; }
	public bool BrakeTripped { get; init; }
	public int WouldVanish { get; init; }
	public bool CacheWasBehind { get; init; }
	public long? CursorAdvancedTo { get; init; }
}
