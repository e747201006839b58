// Stand-in for TheNextFlow's native popups plug-in: an alert dialog is printed to standard output and stays open until PressButton presses its button.
using System;

namespace TheNextFlow.UnityPlugins
{
	public class MobileNativePopups
	{
		/// <summary>The open alert dialog's button action, or null.</summary>
		public static Action Open;

		public static void OpenAlertDialog(string title, string message, string button, Action onClick)
		{
			Open = onClick;
			Console.WriteLine("[dialog] " + title + ": " + message + " [" + button + "]");
		}

		/// <summary>Presses the open dialog's button (for tests): closes it and calls the game's callback.</summary>
		public static void PressButton()
		{
			var onClick = Open;
			Open = null;
			onClick();
		}
	}
}
