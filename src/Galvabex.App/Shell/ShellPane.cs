namespace Galvabex.App.Shell;

/// <summary>The window's panes, numbered as the window lays them out and the rail lists them.</summary>
public enum ShellPane
{
    Gallery,
    Downloads,
    MirrorFolder,
    Settings,
    Account,
}
