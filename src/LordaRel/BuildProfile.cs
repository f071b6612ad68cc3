using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// One build's settings: where its online settings and asset bundles are served, its build
	/// flags, and the versioned bundle cache. The profile's name is the object's name.
	/// </summary>
	public class BuildProfile : ScriptableObject
	{
		public bool onlineSettings;
		/// <summary>
		/// "@@rnd@@" in it is replaced by a random number on each request.
		/// </summary>
		public string onlineSettingsURL;
		/// <summary>
		/// 0 or less turns versioned bundle caching off.
		/// </summary>
		public int cacheWithVersion;
		public string assetBundleServerURL;
		public string[] buildFlags;

		[System.Serializable]
		public class DefaultLocalVariable
		{
			public string name;
			public string value;
		}
	}
}
