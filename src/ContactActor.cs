using NodeCanvas.DialogueTrees;
using UnityEngine;

/// <summary>
/// A person of the story. Actors live under GameFlowManager.rootActors; the contacts app saves
/// their relationship and visibility by GameObject name.
/// </summary>
public class ContactActor : MonoBehaviour, IDialogueActor {

	public float relationship;
	public bool visible;
}
