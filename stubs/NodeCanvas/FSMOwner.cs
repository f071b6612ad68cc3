// Stands in for NodeCanvas' FSMOwner and IDialogueActor: the component that runs a graph.
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.StateMachines
{
	public class FSMOwner : MonoBehaviour
	{
		public Graph graph;

		public void StartBehaviour()
		{
			graph.StartGraph(this);
		}

		void Update()
		{
			graph.UpdateGraph();
		}
	}
}

namespace NodeCanvas.DialogueTrees
{
	public interface IDialogueActor
	{
		string name { get; }
	}
}
