// Stands in for the NodeCanvas graph framework (Status, Node, Graph): a plain state machine that
// runs its nodes one after another.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NodeCanvas.Framework
{
	public enum Status
	{
		Failure = 0,
		Success = 1,
		Running = 2,
		Resting = 3,
	}

	public enum CompactStatus
	{
		Failure = 0,
		Success = 1,
	}

	/// <summary>
	/// Running while its tasks run in order (an action until it ends, a condition until it checks
	/// true), then Success; Failure when an action ends failed.
	/// </summary>
	public class Node
	{
		public int ID { get; internal set; }
		public string tag;
		public Status status = Status.Resting;
		public List<Task> tasks = new List<Task>();

		private int _taskIndex;

		public Node(params Task[] tasks)
		{
			this.tasks.AddRange(tasks);
		}

		internal void Enter(Component agent)
		{
			status = Status.Running;
			_taskIndex = 0;
			foreach (Task task in tasks) {
				task.Reset(agent);
			}
		}

		internal Status Update()
		{
			while (_taskIndex < tasks.Count) {
				Status taskStatus = tasks[_taskIndex].Tick();
				if (taskStatus == Status.Running) {
					return status;
				}
				if (taskStatus == Status.Failure) {
					return status = Status.Failure;
				}
				_taskIndex++;
			}
			return status = Status.Success;
		}
	}

	/// <summary>
	/// Starts at primeNode (the first node when unset) and moves to the next node of allNodes once a
	/// node succeeds, one node per frame. After the last node it stops with onFinish(true); a failed
	/// node stops it with onFinish(false).
	/// </summary>
	public class Graph
	{
		private List<Node> _allNodes = new List<Node>();
		private Node _primeNode;
		private Node _currentNode;
		private Component _agent;

		public event Action<bool> onFinish;

		public bool isRunning { get; private set; }

		/// <summary>
		/// Setting the list numbers its nodes 1, 2, ... in order, so IDs stay the same from one start
		/// to the next.
		/// </summary>
		public List<Node> allNodes
		{
			get { return _allNodes; }
			set {
				_allNodes = value;
				for (int i = 0; i < value.Count; i++) {
					value[i].ID = i + 1;
				}
			}
		}

		public Node primeNode
		{
			get { return _primeNode ?? _allNodes.FirstOrDefault(); }
			set { _primeNode = value; }
		}

		public T GetNodeWithTag<T>(string tag) where T : Node
		{
			return _allNodes.OfType<T>().FirstOrDefault(n => n.tag == tag);
		}

		/// <summary>
		/// The agent is the component whose GameObject the tasks work on (FSMOwner passes itself).
		/// </summary>
		public void StartGraph(Component agent)
		{
			_agent = agent;
			foreach (Node node in _allNodes) {
				node.status = Status.Resting;
			}
			isRunning = true;
			Enter(primeNode);
		}

		public void UpdateGraph()
		{
			if (!isRunning) {
				return;
			}

			Status status = _currentNode.Update();
			if (status == Status.Failure) {
				Stop(false);
			} else if (status == Status.Success) {
				int next = _allNodes.IndexOf(_currentNode) + 1;
				if (next < _allNodes.Count) {
					Enter(_allNodes[next]);
				} else {
					Stop(true);
				}
			}
		}

		public void Stop(bool success)
		{
			isRunning = false;
			_currentNode = null;
			if (onFinish != null) {
				onFinish(success);
			}
		}

		private void Enter(Node node)
		{
			_currentNode = node;
			node.Enter(_agent);
		}
	}
}
