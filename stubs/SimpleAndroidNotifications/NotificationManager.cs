// Stands in for Simple Android Notifications' NotificationManager: the device's notification
// scheduler, plain: it prints each notification and keeps the schedule.
using System;
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications.Enums;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public static class NotificationManager
	{
		public class Notification
		{
			public TimeSpan delay;
			public string title;
			public string message;
			public NotificationIcon icon;
		}

		/// <summary>
		/// What the device would show, in the order it was asked for.
		/// </summary>
		public static readonly List<Notification> scheduled = new List<Notification>();

		public static void Send(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
		{
			scheduled.Add(new Notification { delay = delay, title = title, message = message, icon = smallIcon });
			Debug.Log("Notification in " + delay.TotalSeconds + " s: " + title + ": " + message);
		}

		public static void CancelAll()
		{
			scheduled.Clear();
			Debug.Log("Notifications cancelled");
		}
	}
}
