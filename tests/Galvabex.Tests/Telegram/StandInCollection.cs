namespace Galvabex.Tests.Telegram;

/// <summary>Tests on the Telegram stand-in, whose world an environment variable names for the whole process, run one at a time.</summary>
[CollectionDefinition("TelegramStandIn", DisableParallelization = true)]
public sealed class StandInCollection;
