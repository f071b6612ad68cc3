/*
 * Holds a chapter's blackboard, the chapter that follows it, and a tracking tag.
 */
using UnityEngine;
using NodeCanvas.Framework;

public class GameFlowChapter : MonoBehaviour
{
	public Blackboard blackboard;
	public GameFlowChapter nextChapter;
	public string trackingTag;

}
