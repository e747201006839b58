/*
 * Schedules and cancels Android local notifications through the Area730 plugin, gated on the
 * notification decision stored in BaseData. RequestPermissionForNotifications only sets that flag
 * to true. SetLocalNotifications then schedules each message with its list index as the
 * notification id, and CancelLocalNotifications cancels ids over the same range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Area730.Notifications;
using UnityEngine;
using Zenject;

public class NotificationService : IInitializable
{
	[Zenject.Inject("Root")]
    GameObject root;
    /// <summary>
    /// Notification ids run from 0 to 29, so this bounds both scheduling and the per-id
    /// cancellation loop.
    /// </summary>
    private const int MAX_NOTIFICATIONS = 30;

    List<int> m_messageTimings;

	[Inject]
	BaseData Data; 

    [PostInject]
    void Init()
    {
    }

    public void Initialize()
    {
    }

    public void CancelLocalNotifications() => CancelAllAndroidLocalNotifications();

    public void RequestPermissionForNotifications() => Data.NotificationDecision.Value = true;

    public void SetLocalNotifications(List<Message> messages)
    {
        if (Data.NotificationDecision.Value)
        {
            // Rejecting more than 30 messages keeps every id inside the range that is cancelled
            // one by one.
            if (messages.Count() > MAX_NOTIFICATIONS) throw new SystemException("Too many notifications.");
            foreach (var a in messages.Select((message, i) => new { message, i }))
            {
                var builder = CreateAndroidLocalNotification(a.i, a.message.text, a.message.delay);
                ScheduleAndroidLocalNotification(builder);
            }
        }
    }

    NotificationBuilder CreateAndroidLocalNotification(int i, string msg, TimeSpan delay)
    {
        // Every notification shares this title; the message text serves as both body and ticker.
        NotificationBuilder builder = new NotificationBuilder(i, "Build Away!", msg);
        builder.setSmallIcon("notification_small")
        .setLargeIcon("notification_large")
        .setTicker(msg)
        .setDelay(delay);
        return builder;
    }

    void ScheduleAndroidLocalNotification(NotificationBuilder b) => AndroidNotifications.scheduleNotification(b.build());

    void CancelAllAndroidLocalNotifications()
    {
        AndroidNotifications.clearAll();
        Enumerable.Range(0, MAX_NOTIFICATIONS).ToList().ForEach(idx => AndroidNotifications.cancelNotification(idx));
        Debuggable.debug(this, MAX_NOTIFICATIONS + " notifications unscheduled");
    }
}
