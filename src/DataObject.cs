/*
 * Round-trips an object's public state through JSON with Json.NET: ExportJson serialises the whole
 * instance and ImportJson fills the existing instance in place.
 */
using UnityEngine;
using Newtonsoft.Json;

public class DataObject
{
	public string ExportJson()
	{
		JsonSerializerSettings settings = GetJsonSettings();
		return JsonConvert.SerializeObject(this, settings);
	}

	public void ImportJson(string json)
	{
		JsonSerializerSettings settings = GetJsonSettings();
		JsonConvert.PopulateObject(json, this, settings);
	}

	private JsonSerializerSettings GetJsonSettings()
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();

		return settings;
	}
}
