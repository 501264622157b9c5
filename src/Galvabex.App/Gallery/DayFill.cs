namespace Galvabex.App.Gallery;

/// <summary>
/// The checkbox state a day heading takes from the selection: checked only when every copy of that day is selected; mixed when some are,
/// distinguishing a part-selected day from an empty one.
/// </summary>
public enum DayFill
{
    None,
    Some,
    All
}
