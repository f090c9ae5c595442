using System.Linq;
using System.Windows;

namespace keymanagerV2win
{
	public static class WindowManager
	{
		/// <summary>
		/// Allows one open window per type, so an open TWindow is brought forward instead of a
		/// second one being created.
		/// </summary>
		public static void ShowOrActivate<TWindow>() where TWindow : Window, new()
		{
			// Check if the window is already open
			var window = Application.Current.Windows.OfType<TWindow>().FirstOrDefault();
			if (window == null) // The window is not open
			{
				window = new TWindow();
				window.Show();
			}
			else // The window is already open
			{
				window.Activate();
			}
		}
	}
}
