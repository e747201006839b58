/*
 * Displays a notification by writing the given string into its UI text.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;


public class NotificationItem : MonoBehaviour {
	public Text NotificationText;

	public void SetupNotification(string st, Playable clip = null)
	{
		NotificationText.text = st;
	}
}
