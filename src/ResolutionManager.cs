/*
 * MonoBehaviour whose Start method takes no action.
 */
using UnityEngine;

public class ResolutionManager : MonoBehaviour {
	
	void Start () {
	}
}
