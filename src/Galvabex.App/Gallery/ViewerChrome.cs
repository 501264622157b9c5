using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;

namespace Galvabex.App.Gallery;

/// <summary>
/// The photo viewer's chrome, which goes away while it is being looked at and comes back
/// at once for anything that asks a question of it.
/// </summary>
/// <remarks>
/// Listens for nothing itself, the view tells it what is playing, where the pointer is and
/// when there was activity, and <see cref="ChromeFade"/> decides whether it may hide.
/// </remarks>
internal sealed class ViewerChrome
{
	private readonly FrameworkElement[] _parts;
	private readonly DoubleAnimation[] _steps;
	private readonly double[] _from;
	private readonly Func<bool> _keyboardOnChrome;

	private readonly DispatcherTimer _idle = new();
	private readonly Storyboard _fade = new();

	private bool _playing;
	private bool _pointerOnChrome;
	private double _target = 1;
	private bool _awake = true;

	public ViewerChrome(Func<bool> keyboardOnChrome, params FrameworkElement[] parts)
	{
		ArgumentNullException.ThrowIfNull(keyboardOnChrome);
		ArgumentNullException.ThrowIfNull(parts);

		_keyboardOnChrome = keyboardOnChrome;
		_parts = parts;
		_steps = new DoubleAnimation[parts.Length];
		_from = new double[parts.Length];
		for (var i = 0; i < parts.Length; i++)
		{
			var step = new DoubleAnimation { Duration = new Duration(ChromeFade.Fade) };
			Storyboard.SetTarget(step, parts[i]);
			Storyboard.SetTargetProperty(step, nameof(FrameworkElement.Opacity));
			_steps[i] = step;
			_fade.Children.Add(step);
		}

		_idle.Interval = ChromeFade.Idle;
		_idle.Tick += (_, _) => Sleep();
	}

	public bool IsAwake => _awake;

	/// <summary>Any activity brings the chrome back, at once, and starts the clock again.</summary>
	public void Wake()
	{
		if (!_awake)
		{
			_awake = true;
			Run(1);
			// Parts take clicks again only once they are coming back, so an invisible control is
			// never hit.
			foreach (var part in _parts)
			{
				part.IsHitTestVisible = true;
			}
		}

		Rearm();
	}

	public void Playing(bool playing)
	{
		if (_playing == playing)
		{
			return;
		}

		_playing = playing;
		if (playing)
		{
			// Starting play only rearms the clock, the chrome stays as it is until idle time runs
			// out.
			Rearm();
		}
		else
		{
			Wake();
		}
	}

	/// <summary>
	/// Whether the pointer is over chrome, which is an interest in it being seen, and stops
	/// it going while there is one.
	/// </summary>
	public void PointerOnChrome(bool on)
	{
		_pointerOnChrome = on;
		Wake();
	}

	public void Stop()
	{
		_playing = false;
		_pointerOnChrome = false;
		Wake();
		// The timer is stopped after Wake, since Wake may have just rearmed it.
		_idle.Stop();
	}

	/// <summary>
	/// Starts the clock only when the chrome may hide, so a timer never outlives the state
	/// it was armed for.
	/// </summary>
	private void Rearm()
	{
		_idle.Stop();
		// The keyboard is asked each time rather than tracked, since focus can move without the
		// view saying so.
		if (ChromeFade.Hides(_playing, _pointerOnChrome, _keyboardOnChrome()))
		{
			_idle.Start();
		}
	}

	private void Sleep()
	{
		_idle.Stop();
		// The state may have changed since the timer was armed, so whether to hide is asked again
		// when it fires.
		if (!_awake || !ChromeFade.Hides(_playing, _pointerOnChrome, _keyboardOnChrome()))
		{
			return;
		}

		_awake = false;
		Run(0);
		foreach (var part in _parts)
		{
			// Hidden parts stop taking clicks, so a click on faded chrome reaches the picture
			// behind.
			part.IsHitTestVisible = false;
		}
	}

	private void Run(double to)
	{
		for (var i = 0; i < _parts.Length; i++)
		{
			// The current opacities are read before stopping, since stopping the storyboard can
			// put the animated values back.
			_from[i] = _parts[i].Opacity;
		}

		_fade.Stop();

		for (var i = 0; i < _parts.Length; i++)
		{
			// Each part is given the value the last run was heading to, so once the storyboard
			// stops it holds that rather than its opacity before any animation.
			_parts[i].Opacity = _target;
		}

		for (var i = 0; i < _steps.Length; i++)
		{
			// A new fade starts from where the old one was cut off, so reversing midway does not
			// jump.
			_steps[i].From = _from[i];
			_steps[i].To = to;
		}

		_target = to;
		_fade.Begin();
	}
}
