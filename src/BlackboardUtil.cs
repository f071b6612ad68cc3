/*
 * Saves a NodeCanvas Blackboard's variables as JSON name/value pairs and writes them back later. A
 * GameObject value is stored as "#ref-" plus its name and is looked up with GameObject.Find on
 * load, so it resolves only if an active object with that name exists. Each entry is assigned to
 * an existing variable of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeCanvas.Framework;
using UnityEngine;

public static class BlackboardUtil {

	private class BBEntry
	{
		public string n;
		public object v;

		public BBEntry(string name, object value)
		{
			this.n = name;
			this.v = value;
		}
	}

	private class BB_DATA : DataObject
	{
		public List<BBEntry> bb = new List<BBEntry>();
	}
	
	public static string SerializeBB(Blackboard bb)
	{
		BB_DATA out_data = new BB_DATA();

		foreach(var key in bb.variables.Keys)
		{
			object val = bb.variables[key].value;

			// for GameObjects store its name and resolve from scene on load
			if (val is GameObject)
			{
				GameObject go = (GameObject)val;
				val = "#ref-" + go.name;
			}

			BBEntry entry = new BBEntry(key, val);
			out_data.bb.Add(entry);
		}

		return out_data.ExportJson();
	}

	public static void DeSerializeBB(Blackboard bb, string json)
	{
		BB_DATA in_data = new BB_DATA();
		in_data.ImportJson(json);

		foreach(var entry in in_data.bb)
		{
			object val;

			// Values read back as double or long are narrowed to float and int.
			if (entry.v is double){
				val = (float)(double)entry.v;
			}
			else if (entry.v is long)
			{
				val = (int)(long)entry.v;
			}
			else if (entry.v is string)
			{
				string sval = (string)entry.v;

				if (sval.StartsWith("#ref-")){
					sval = sval.Replace("#ref-","");
					val = GameObject.Find(sval);
				}
				else
				{
					val = sval;
				}
			}
			else{
				val = entry.v;
			}

			bb.variables[entry.n].value = val;
		}
	}
}
