// Stands in for the Kochava analytics tracker: plain, it prints each event.
using UnityEngine;

namespace Kochava
{
	public enum EventType
	{
		LevelComplete,
		Purchase,
		View,
	}

	public class Event
	{
		public EventType eventType;
		public string name;
		public double price;
		public string currency;

		public Event(EventType eventType)
		{
			this.eventType = eventType;
		}
	}

	public static class Tracker
	{
		public static void SendEvent(Event kochavaEvent)
		{
			Debug.Log("Kochava " + kochavaEvent.eventType + " " + kochavaEvent.name + (kochavaEvent.currency != null ? " " + kochavaEvent.price + " " + kochavaEvent.currency : ""));
		}
	}
}
