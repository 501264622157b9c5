/*
 * Builds a settings pane in code that shows a mirror controller's folder, per-state counts, cloud
 * warning and auto-sync switch, and turns each button click or switch flip into an event for its
 * host to handle. The host must call Show before Refresh does anything; until then only the
 * placeholder path text appears. Refresh reads the controller's current state, while Say receives
 * progress and records whether work is running. Both therefore compute the Copy button's enabled
 * state the same way. UseTheme and Retext repaint and re-word the controls, and Retext reruns
 * Refresh to rebuild the texts that depend on the controller.
 */
using System;
using System.Collections.Generic;
using Galvabex.App.Theme;
using Galvabex.Mirror;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;
using Galvabex.App.Localisation;
using MirrorState = Galvabex.Data.Model.MirrorState;

namespace Galvabex.App.Gallery;

/// <summary>
/// The Gallery's Mirror settings tab: choose the folder, leave syncing running, or have the library
/// written in now, and see what is in it.
/// </summary>
public sealed class MirrorPage : Grid
{
	private readonly TextBlock _heading;
	private readonly TextBlock _path;
	private readonly TextBlock _counts;
	private readonly TextBlock _status;
	private readonly Border _warning;
	private readonly TextBlock _warningText;
	private readonly Button _choose,
		_fill,
		_refetch;
	// The Refetch button is only offered while something is actually held back.
	private readonly SwitchRow _autoSync = new(Text.AutoSync, Text.AutoSyncDetail);
	/// <summary>
	/// Null until Show is called; Refresh and Retext check it before touching the controller.
	/// </summary>
	private Sync.MirrorController? _mirror;
	/// <summary>
	/// Kept so Refresh can repaint the switch in the theme last chosen by UseTheme; starts as Night
	/// to match the palette the constructor paints with.
	/// </summary>
	private Palette _palette = Palette.Night;
	/// <summary>
	/// Last Working flag passed to Say, so a Refresh during a copy does not re-enable the Copy
	/// button.
	/// </summary>
	private bool _working;

	public event EventHandler<bool>? AutoSyncFlipped;
	public event EventHandler? RefetchRequested,
		ChooseRequested,
		FillRequested;

	public MirrorPage()
	{
		Palette p = Palette.Night;
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		// Six auto-height rows stack the heading, path, counts, warning, switch and buttons; the
		// seventh, star-sized row gives the status text the remaining height.
		RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

		_heading = Label(Strings.Of(Text.PaneMirrorFolder), 17, p.WindowFg);
		_path = Label(Strings.Of(Text.NoFolderChosenYet), 13, p.WindowSubTextFg);
		_counts = Label(string.Empty, 13, p.WindowSubTextFg);
		_status = Label(string.Empty, 13, p.WindowSubTextFg);
		_status.TextWrapping = TextWrapping.Wrap;
		_warningText = Label(string.Empty, 13, p.WindowFg);
		_warningText.TextWrapping = TextWrapping.Wrap;
		_warning = new Border
		{
			Background = new SolidColorBrush(p.DialogsBgActive),
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(12),
			Margin = new Thickness(24, 8, 24, 0),
			Visibility = Visibility.Collapsed,
			Child = _warningText,
		};

		_choose = new HandButton { Content = Strings.Of(Text.ChooseAFolder), Margin = new Thickness(24, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
		_fill = new HandButton
		{
			Content = Strings.Of(Text.CopyTheLibraryIntoIt),
			Margin = new Thickness(24, 12, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Left,
			IsEnabled = false,
		};
		_refetch = new HandButton
		{
			Content = Strings.Of(Text.MirrorRefetchMissing),
			Margin = new Thickness(8, 12, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Left,
			Visibility = Visibility.Collapsed,
		};
		StackPanel buttons = new() { Orientation = Orientation.Horizontal };
		buttons.Children.Add(_choose);
		buttons.Children.Add(_fill);
		buttons.Children.Add(_refetch);

		Add(_heading, 0, new Thickness(24, 24, 0, 8));
		Add(_path, 1, new Thickness(24, 0, 0, 0));
		Add(_counts, 2, new Thickness(24, 6, 0, 0));
		// The warning is added directly rather than through Add, because Add would overwrite the
		// margin set on the border above.
		Children.Add(_warning);
		SetRow(_warning, 3);
		Add(_autoSync, 4, new Thickness(16, 8, 0, 0));
		Add(buttons, 5, new Thickness(0));
		Add(_status, 6, new Thickness(24, 12, 24, 0));

		_choose.Click += (_, _) => ChooseRequested?.Invoke(this, EventArgs.Empty);
		_fill.Click += (_, _) => FillRequested?.Invoke(this, EventArgs.Empty);
		_refetch.Click += (_, _) => RefetchRequested?.Invoke(this, EventArgs.Empty);
		_autoSync.Flipped += (_, on) => AutoSyncFlipped?.Invoke(this, on);
	}

	public void UseTheme(ThemeMode mode)
	{
		Palette p = Palette.For(mode);
		_palette = p;
		Background = new SolidColorBrush(p.WindowBg);
		_heading.Foreground = new SolidColorBrush(p.WindowFg);
		_warning.Background = new SolidColorBrush(p.DialogsBgActive);
		_warningText.Foreground = new SolidColorBrush(p.WindowFg);
		foreach (TextBlock t in new[] { _path, _counts, _status })
			t.Foreground = new SolidColorBrush(p.WindowSubTextFg);
		_autoSync.Paint(p);
		// Day maps to Light and every other mode to Dark, so the built-in button styling follows
		// the palette.
		RequestedTheme = mode == ThemeMode.Day ? ElementTheme.Light : ElementTheme.Dark;
	}

	public void Retext()
	{
		_heading.Text = Strings.Of(Text.PaneMirrorFolder);
		_choose.Content = Strings.Of(Text.ChooseAFolder);
		_fill.Content = Strings.Of(Text.CopyTheLibraryIntoIt);
		_refetch.Content = Strings.Of(Text.MirrorRefetchMissing);
		_autoSync.Retext();
		// Without a controller only the placeholder path is re-worded; otherwise Refresh rebuilds
		// the path, warning and counts text in the current language.
		if (_mirror is null)
			_path.Text = Strings.Of(Text.NoFolderChosenYet);
		else
			Refresh();
	}

	/// <summary>Shows where the copies live, and offers the ways of filling or changing it.</summary>
	public void Show(Sync.MirrorController mirror)
	{
		_mirror = mirror ?? throw new ArgumentNullException(nameof(mirror));
		Refresh();
	}

	public async void Refresh()
	{
		if (_mirror is null)
			return;
		_autoSync.Set(_mirror.AutoSync, false);
		// Repainted after Set with the stored palette, so the switch keeps the current theme.
		_autoSync.Paint(_palette);
		_path.Text = _mirror.Root ?? Strings.Of(Text.NoFolderChosenYet);
		// Copying needs a destination, so the button stays disabled until a folder is chosen, and
		// while Say last told of work running.
		_fill.IsEnabled = _mirror.Root is not null && !_working;
		_refetch.Visibility = _mirror.HeldBack.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

		// Warn when the mirror sits inside a cloud-synced folder.
		CloudSyncRoot? cloud = _mirror.Cloud;
		if (cloud is { IsInsideSyncRoot: true })
		{
			// Uses the provider name when the controller knows it, otherwise a generic phrase.
			_warningText.Text = Strings.Format(Text.MirrorInsideCloudWarning, cloud.Provider ?? Strings.Of(Text.ACloudFolder));
			_warning.Visibility = Visibility.Visible;
		}
		else
			_warning.Visibility = Visibility.Collapsed;

		IReadOnlyDictionary<MirrorState, int> counts;
		try
		{
			// ConfigureAwait(true) resumes on the UI thread, which the assignment to _counts below
			// needs. If counting throws, the method returns and the previous counts text stays,
			// while the switch, path, buttons and warning above are already updated.
			counts = await _mirror.CountsAsync().ConfigureAwait(true);
		}
		catch (Exception)
		{
			return;
		}
		_counts.Text = Strings.Format(Text.MirrorCounts,
			Count(counts, MirrorState.Mirrored), Count(counts, MirrorState.Wanted), Count(counts, MirrorState.Declined));
	}

	/// <summary>
	/// Called with each status report; updates _working and the Copy button together, and disables
	/// Refetch while work runs without changing whether it is visible.
	/// </summary>
	public void Say(Sync.MirrorStatus status)
	{
		_status.Text = status.Text;
		_working = status.Working;
		_fill.IsEnabled = !status.Working && _mirror?.Root is not null;
		_refetch.IsEnabled = !status.Working;
	}

	/// <summary>
	/// Treats a state missing from the dictionary as zero: counts holding only Mirrored = 5 show as
	/// 5, 0, 0.
	/// </summary>
	private static int Count(IReadOnlyDictionary<MirrorState, int> counts, MirrorState state)
		=> counts.TryGetValue(state, out int n) ? n : 0;

	/// <summary>
	/// Sets the margin, adds the element and assigns its row; any margin already on the element is
	/// replaced.
	/// </summary>
	private void Add(FrameworkElement element, int row, Thickness margin)
	{
		element.Margin = margin;
		Children.Add(element);
		SetRow(element, row);
	}

	/// <summary>
	/// The font family string lists a second face as a fallback, used if the first is not
	/// available.
	/// </summary>
	private static TextBlock Label(string text, double size, Color colour) => new()
	{
		Text = text,
		FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI"),
		FontSize = size,
		Foreground = new SolidColorBrush(colour),
	};
}
