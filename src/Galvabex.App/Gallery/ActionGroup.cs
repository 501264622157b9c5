namespace Galvabex.App.Gallery;

/// <summary>
/// The three groups a menu's entries fall into — what the bottom panel's dividers are drawn between.
/// </summary>
public enum ActionGroup { Item, File, Deletion }
