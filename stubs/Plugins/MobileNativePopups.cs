// Stand-in for TheNextFlow's native popups plug-in: an alert dialog is printed to standard output and stays open until PressButton presses its button.
using System;

namespace TheNextFlow.UnityPlugins
{
	public class AlertDialog
	{
		public string Title, Message, Button;
		internal Action OnClick;
	}

	public class MobileNativePopups
	{
		/// <summary>The open alert dialog, or null.</summary>
		public static AlertDialog Open;

		public static void OpenAlertDialog(string title, string message, string button, Action onClick)
		{
			Open = new AlertDialog { Title = title, Message = message, Button = button, OnClick = onClick };
			Console.WriteLine("[dialog] " + title + ": " + message + " [" + button + "]");
		}

		/// <summary>Presses the open dialog's button (for the player and tests): closes it and calls the game's callback; false when none is open.</summary>
		public static bool PressButton()
		{
			var dialog = Open;
			if (dialog == null) return false;
			Open = null;
			if (dialog.OnClick != null) dialog.OnClick();
			return true;
		}
	}
}
