using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's part: registers the scenes, loads the first one and hands the typed commands to the host.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Host.Reset(Application.persistentDataPath);
		Setup();
		Host.Start(args.Length > 0 ? args[0] : SmartphoneScene.Name);
		Host.Run(Console.In);
	}

	/// <summary>
	/// Registers every scene and the `push key=value ...` command (a word without '=' goes on with the value before it).
	/// </summary>
	public static void Setup()
	{
		SmartphoneScene.Register();
		OtherScenes.Register();
		Host.AddCommand("push", words =>
		{
			var data = new Dictionary<string, string>();
			string key = null;
			foreach (var w in words)
			{
				int i = w.IndexOf('=');
				if (i > 0)
				{
					key = w.Substring(0, i);
					data[key] = w.Substring(i + 1);
				}
				else if (key != null)
				{
					data[key] += " " + w;
				}
			}
			Firebase.Messaging.FirebaseMessaging.Deliver(data);
		});
	}
}
