// Stands in for the word-game package's SaveManager: writes every ISaveable in the scene to a file.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace ZaldaTix
{
	public class SaveManager : SingletonComponent<SaveManager>
	{
		public string saveFileName = "wordgame_save.json";

		/// <summary>
		/// Each ISaveable's Save() is stored under its SaveId.
		/// </summary>
		public void Save()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			foreach (ISaveable saveable in FindObjectsOfType<ISaveable>())
			{
				data[saveable.SaveId] = saveable.Save();
			}
			File.WriteAllText(Path.Combine(Application.persistentDataPath, saveFileName), JsonConvert.SerializeObject(data));
		}
	}
}
