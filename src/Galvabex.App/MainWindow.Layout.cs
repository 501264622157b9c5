using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Galvabex.App;

/// <summary>
/// The window's named elements, laid out as its XAML would have them: everything else is filled
/// into them in code.
/// </summary>
public sealed partial class MainWindow
{
    /// <summary>
    /// These fields are built with the window, before InitializeComponent runs, so their settings
    /// hold from the start; InitializeComponent only nests them.
    /// </summary>
    private readonly Grid Root = new();
    /// <summary>
    /// The header's height and the rail's width are kept as fields, unlike the star-sized row and
    /// column, so code can reach them by name.
    /// </summary>
    private readonly RowDefinition HeaderRow = new() { Height = new GridLength(40) };
    private readonly Grid Header = new();
    private readonly StackPanel Brand = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly Image Logo = new() { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock HeaderTitle = new() { Text = "Galvabex", VerticalAlignment = VerticalAlignment.Center };
    private readonly StackPanel DownloadTrack = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly StackPanel TileSizes = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock HeaderStatus = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
    /// <summary>
    /// Starts collapsed. It shares the header's last column with HeaderStatus and is added after
    /// it, so it draws over the status when shown.
    /// </summary>
    private readonly Grid SelectionBar = new() { Visibility = Visibility.Collapsed };
    private readonly StackPanel SelectionLead = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock SelectionCount = new() { VerticalAlignment = VerticalAlignment.Center };
    private readonly StackPanel SelectionTools = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
    private readonly Grid Surface = new();
    private readonly Grid Columns = new();
    private readonly ColumnDefinition RailColumn = new() { Width = new GridLength(72) };
    private readonly Grid Rail = new();
    private readonly StackPanel RailStack = new();
    private readonly StackPanel RailMenu = new();
    private readonly StackPanel RailButtons = new();
    private readonly Grid Body = new();
    private readonly Grid Panes = new();
    private readonly TextBlock Placeholder = new() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Root: the header row over the surface. Header: the brand, the tile sizes, the download
    /// track and the status, or in their place the selection bar. Surface: the rail beside the body,
    /// whose panes end with the placeholder.
    /// </summary>
    private void InitializeComponent()
    {
        Root.RowDefinitions.Add(HeaderRow);
        Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        Brand.Children.Add(Logo);
        Brand.Children.Add(HeaderTitle);
        Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        SelectionBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        SelectionBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        SelectionBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        PutIn(SelectionBar, SelectionLead, 0);
        PutIn(SelectionBar, SelectionCount, 1);
        PutIn(SelectionBar, SelectionTools, 2);
        PutIn(Header, Brand, 0);
        PutIn(Header, TileSizes, 1);
        PutIn(Header, DownloadTrack, 2);
        PutIn(Header, HeaderStatus, 3);
        PutIn(Header, SelectionBar, 3);
        Root.Children.Add(Header);

        RailStack.Children.Add(RailMenu);
        RailStack.Children.Add(RailButtons);
        Rail.Children.Add(RailStack);
        Panes.Children.Add(Placeholder);
        Body.Children.Add(Panes);
        Columns.ColumnDefinitions.Add(RailColumn);
        Columns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        PutIn(Columns, Rail, 0);
        PutIn(Columns, Body, 1);
        Surface.Children.Add(Columns);
        Grid.SetRow(Surface, 1);
        Root.Children.Add(Surface);

        Content = Root;
    }

    /// <summary>
    /// Grid.Column is an attached property, so setting it before the element joins the grid is
    /// enough; the column should index a ColumnDefinition already added.
    /// </summary>
    private static void PutIn(Grid grid, FrameworkElement element, int column)
    {
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }
}
