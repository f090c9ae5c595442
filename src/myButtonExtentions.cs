/*
 * Adds Button extensions that click a WPF button through its UI Automation invoke pattern, either
 * at once or after a delay on the dispatcher.
 */
using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;

public static class myButtonExtentions
{
	public static void PerformClick(this System.Windows.Controls.Button button)
	{
		(new ButtonAutomationPeer(button).GetPattern(PatternInterface.Invoke) as System.Windows.Automation.Provider.IInvokeProvider).Invoke();
	}

	/// <summary>
	/// After the first tick the handler stops the timer and unhooks itself, so the click fires
	/// once, after msec milliseconds (500 by default).
	/// </summary>
	public static void PerformClickByTimer(this System.Windows.Controls.Button button, uint msec = 500U)
	{
		Action detach = null;
		var timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(msec) };
		EventHandler handler = (s, args) =>
		{
			button.PerformClick();

			timer.Stop();
			detach?.Invoke();
		};

		detach = () => timer.Tick -= handler;

		timer.Tick += handler;

		timer.Start();
	}
}
