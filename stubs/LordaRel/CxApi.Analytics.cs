// Stand-in for the analytics service behind CxApi.Analytics: events and user properties are
// printed instead of sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordaRel
{
	public static partial class CxApi
	{
		public static class Analytics
		{
			public static void TrackEvent(string name)
			{
				Debug.Log("[analytics] " + name);
			}

			public static void TrackEvent(string name, Dictionary<string, object> attributes)
			{
				Debug.Log("[analytics] " + name + " " + string.Join(" ", attributes.Select(a => a.Key + "=" + a.Value)));
			}

			public static void TrackUserProperty(string name, string value)
			{
				Debug.Log("[analytics] user " + name + "=" + value);
			}
		}
	}
}
