/*
 * Holds inspector-set test values: short-timer flag, bytecoins, starting chapter.
 */
using UnityEngine;

public class TestManager : MonoBehaviour {
	public bool forceShortTimer = false;
	public int bytecoins = 0;
	public GameFlowChapter startHere;

	private void Awake()
	{
	}

	void Update()
	{
	}
}
