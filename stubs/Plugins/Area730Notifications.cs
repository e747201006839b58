// Stand-in for the Area730 Android local notifications plug-in: scheduled notifications are kept in a list and written to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Area730.Notifications
{
	public class Notification
	{
		public int Id;
		public string Title, Body;
		public TimeSpan Delay;

		public override string ToString() => "#" + Id + " in " + Delay + ": " + Title + " - " + Body;
	}

	public class NotificationBuilder
	{
		readonly Notification notification;

		public NotificationBuilder(int id, string title, string body) { notification = new Notification { Id = id, Title = title, Body = body }; }

		public NotificationBuilder setSmallIcon(string icon) => this;

		public NotificationBuilder setLargeIcon(string icon) => this;

		public NotificationBuilder setTicker(string ticker) => this;

		public NotificationBuilder setDelay(TimeSpan delay)
		{
			notification.Delay = delay;
			return this;
		}

		public Notification build() => notification;
	}

	public static class AndroidNotifications
	{
		/// <summary>Scheduled and not cancelled, oldest first (for tests to read); an id scheduled again replaces its notification.</summary>
		public static readonly List<Notification> Scheduled = new List<Notification>();

		public static void scheduleNotification(Notification notification)
		{
			Scheduled.RemoveAll(n => n.Id == notification.Id);
			Scheduled.Add(notification);
			Debug.Log("Notification scheduled " + notification);
		}

		public static void cancelNotification(int id) { Scheduled.RemoveAll(n => n.Id == id); }

		/// <summary>Clears the notifications shown in the tray; none are shown here.</summary>
		public static void clearAll() { }
	}
}
