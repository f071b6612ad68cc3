/*
 * InitApp collects the ContactActor components found on the direct children of the scene's
 * GameFlowManager.rootActors, and every other method works on that list. Changes to relationship
 * or visibility redraw the list where needed and pass the shared sync record to NotifyDataChange.
 * OnExportData writes each actor's state into that record as JSON keyed by GameObject name, and
 * OnImportData copies a saved record in and applies it to actors whose names match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the visible contacts and keeps every actor's relationship and visibility in the save.
/// </summary>
public class ContactsApp : SmartphoneApp {

	[Header("Contacts App")]
	public Text txtContacts;

	/// <summary>
	/// The single sync record this app hands to the OS; the first OnExportData or OnImportData call
	/// creates it, and later calls reuse it.
	/// </summary>
	private SmartphoneOS.APP_SYNC_DATA _data;
	private List<ContactActor> _actors = new List<ContactActor>();

	/// <summary>
	/// Keyed by the actor's GameObject name.
	/// </summary>
	private class CONTACTS_STATE : DataObject
	{
		public Dictionary<string, CONTACT_STATE> contacts = new Dictionary<string, CONTACT_STATE>();
	}

	private class CONTACT_STATE
	{
		public float relationship;
		public bool visible;
	}

	public override void InitApp(SmartphoneOS osReference)
	{
		base.InitApp(osReference);

		GameFlowManager gameFlow = FindObjectOfType<GameFlowManager>();
		if (gameFlow) {
			// Only direct children are checked, and a child without a ContactActor is skipped;
			// with no GameFlowManager in the scene the list stays empty.
			for (int i = 0; i < gameFlow.rootActors.childCount; i++) {
				ContactActor actor = gameFlow.rootActors.GetChild(i).GetComponent<ContactActor>();
				if (actor) _actors.Add(actor);
			}
		}
	}

	public override IEnumerator OnOpen(string deeplink)
	{
		PopulateContacts();
		return base.OnOpen(deeplink);
	}

	public void AdjustContactRelationship(ContactActor contact, float adjust)
	{
		contact.relationship += adjust;
		NotifyDataChange(_data);
	}

	public void SetContactVisibility(ContactActor contact, bool visible, bool notification)
	{
		// Only a contact that was hidden announces itself.
		if (visible && !contact.visible && notification) {
			os.SendNotification(appid, contact.name + " was added to your contacts.", true, 10);
		}
		contact.visible = visible;
		PopulateContacts();
		NotifyDataChange(_data);
	}

	private void PopulateContacts()
	{
		string list = string.Empty;
		foreach (ContactActor actor in _actors) {
			if (actor.visible) list += actor.name + "\n";
		}
		// Each name is followed by a newline, so TrimEnd removes only the one after the last name:
		// "A\nB\n" shows as "A\nB".
		txtContacts.text = list.TrimEnd('\n');
	}

	public override SmartphoneOS.APP_SYNC_DATA OnExportData()
	{
		if (_data == null) _data = base.OnExportData();

		CONTACTS_STATE state = new CONTACTS_STATE();
		foreach (ContactActor actor in _actors) {
			state.contacts[actor.gameObject.name] = new CONTACT_STATE() { relationship = actor.relationship, visible = actor.visible };
		}
		// With no actors the record carries an empty string rather than an empty contacts map.
		_data.jsonData = _actors.Count > 0 ? state.ExportJson() : string.Empty;
		return _data;
	}

	public override void OnImportData(SmartphoneOS.APP_SYNC_DATA appdata)
	{
		if (_data == null) _data = base.OnExportData();
		_data.CopyFrom(appdata);

		// An empty saved string leaves every actor unchanged. An actor missing from the saved map
		// keeps its current values, and a saved name with no matching actor is ignored.
		if (!string.IsNullOrEmpty(_data.jsonData)) {
			CONTACTS_STATE state = new CONTACTS_STATE();
			state.ImportJson(_data.jsonData);
			foreach (ContactActor actor in _actors) {
				CONTACT_STATE saved;
				if (state.contacts.TryGetValue(actor.gameObject.name, out saved)) {
					actor.relationship = saved.relationship;
					actor.visible = saved.visible;
				}
			}
			PopulateContacts();
		}
	}
}
