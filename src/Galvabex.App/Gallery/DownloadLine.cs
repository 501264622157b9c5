/*
 * Draws one transfer as a reusable grid row: a thumbnail in column 0, the file name, status text
 * in column 2, and a thin progress bar along the bottom of columns 1 and 2. Show rewrites text,
 * colours and the bar only when the row record or the look number changes. ShowPicture attaches a
 * thumbnail only if it still belongs to the row shown. Hide collapses the line and forgets the
 * row. _row and _pictureOf together keep late or repeated calls from painting stale content.
 */
using System;
using Galvabex.Mirror;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Galvabex.App.Theme;
using Galvabex.App.Sync;

namespace Galvabex.App.Gallery;

/// <summary>
/// One line inside the same box as the other transfers. Tile progress bars
/// sit on a hundred tiles at once and read as a wallpaper, so this is the
/// same bar as a transfer row.
/// </summary>
internal sealed class DownloadLine : Grid
{
    private readonly Border _frame;
    private readonly Image _picture;
    private readonly TextBlock _name;
    private readonly TextBlock _about;
    private readonly ProgressBar _bar;

    /// <summary>
    /// Last row drawn, compared with == so a repeated Show writes nothing. Null forces the next
    /// Show to write everything.
    /// </summary>
    private TransferRow? _row;
    private SolidColorBrush? _detail;
    private SolidColorBrush? _attention;
    /// <summary>
    /// Id whose thumbnail is currently in _picture, or null when none is shown.
    /// </summary>
    private string? _pictureOf;
    /// <summary>
    /// Starts at -1, so the first Show builds brushes for any look other than -1.
    /// </summary>
    private int _look = -1;

    public DownloadLine()
    {
        Height = 52;

        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        _picture = new Image
        {
            Stretch = Stretch.UniformToFill,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _frame = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
            Child = _picture
        };

        _name = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 13,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        };

        _about = new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
            FontSize = 12,
            TextWrapping = TextWrapping.NoWrap,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Range 0 to 1, so row.Fraction is read as a share, for example 0.25 fills a quarter.
        _bar = new ProgressBar
        {
            Minimum = 0,
            Maximum = 1,
            Height = 3,
            MinHeight = 3,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 4),
            Visibility = Visibility.Collapsed
        };

        Children.Add(_frame);
        Children.Add(_name);
        Children.Add(_about);
        Children.Add(_bar);

        SetColumn(_name, 1);
        SetColumn(_about, 2);
        // The bar shares columns 1 and 2 with the text but sits at the bottom edge, so it runs
        // under the name and the status.
        SetColumn(_bar, 1);
        SetColumnSpan(_bar, 2);
    }

    public string? Id => _row?.Id;

    public void Show(TransferRow row, Palette palette, int look)
    {
        ArgumentNullException.ThrowIfNull(row);
        ArgumentNullException.ThrowIfNull(palette);

        // Brushes are rebuilt only when the look number changes, not on every call.
        if (look != _look)
        {
            _name.Foreground = new SolidColorBrush(palette.WindowFg);
            _detail = new SolidColorBrush(palette.WindowSubTextFg);
            _attention = new SolidColorBrush(palette.AttentionFg);
            _frame.Background = new SolidColorBrush(palette.TilePlaceholder);
            _look = look;
            _row = null;      // a recolour with the same text would skip the write
        }

        Visibility = Visibility.Visible;

        // When a reused line is given a different id, the old thumbnail is cleared. This runs
        // before the equality check below, so it happens even when the text writes are skipped.
        if (!string.Equals(_pictureOf, row.Id, StringComparison.Ordinal))
        {
            _picture.Source = null;
            _pictureOf = null;
        }

        if (row == _row) return;  // the shelf fires on every event, ours and theirs

        _name.Text = row.FileName;
        _about.Text = TransferWords.About(row);
        _about.Foreground = Ink(row.State);

        // An empty or null reason removes the tooltip rather than showing a blank one.
        ToolTipService.SetToolTip(this, string.IsNullOrEmpty(row.Reason) ? null : row.Reason);

        // The bar shows only while downloading. With no known fraction it runs indeterminate.
        if (row.State == TransferState.Downloading)
        {
            if (row.Fraction is { } fraction)
            {
                _bar.IsIndeterminate = false;
                _bar.Value = fraction;
            }
            else
            {
                _bar.IsIndeterminate = true;
            }
            _bar.Visibility = Visibility.Visible;
        }
        else
        {
            _bar.IsIndeterminate = false;
            _bar.Visibility = Visibility.Collapsed;
        }

        _row = row;
    }

    /// <summary>A picture that arrives late does nothing if the line has moved
    /// on.</summary>
    public void ShowPicture(string id, ImageSource? picture)
    {
        if (!string.Equals(_row?.Id, id, StringComparison.Ordinal)) return;
        _picture.Source = picture;
        // A null picture also clears _pictureOf, so the line counts as having no thumbnail.
        _pictureOf = picture is null ? null : id;
    }

    public void Hide()
    {
        // Already hidden with no row, so there is nothing to reset.
        if (_row is null && Visibility == Visibility.Collapsed) return;
        _bar.IsIndeterminate = false;
        Visibility = Visibility.Collapsed;
        _row = null;
    }

    /// <summary>
    /// Failed transfers use the attention colour. Every other state uses the detail colour.
    /// </summary>
    private SolidColorBrush? Ink(TransferState state)
        => state == TransferState.Failed ? _attention : _detail;
}
