// Stands in for the NodeCanvas tasks (Task, ActionTask, ActionTask<T>, ConditionTask) and the
// blackboard (BBParameter<T>, Blackboard).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeCanvas.Framework
{
	public abstract class Task
	{
		/// <summary>
		/// When set, the task works on this GameObject instead of its graph's owner.
		/// </summary>
		public GameObject overrideAgent;

		private Component _owner;

		public Component agent
		{
			get { return overrideAgent ? overrideAgent.transform : _owner; }
		}

		public bool isRunning { get; protected set; }
		public float elapsedTime { get; protected set; }

		protected virtual string info
		{
			get { return GetType().Name; }
		}

		/// <summary>
		/// Parameters left unset get an empty one, as the editor gives a new task.
		/// </summary>
		protected Task()
		{
			foreach (FieldInfo field in GetType().GetFields()) {
				if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(BBParameter<>) && field.GetValue(this) == null) {
					field.SetValue(this, Activator.CreateInstance(field.FieldType));
				}
			}
		}

		/// <summary>
		/// Makes the task ready to run for the given owner (the node does this when it starts).
		/// </summary>
		public virtual void Reset(Component owner)
		{
			_owner = owner;
			isRunning = false;
			elapsedTime = 0f;
		}

		/// <summary>
		/// Runs the task for one frame and answers Running until it is done.
		/// </summary>
		public abstract Status Tick();
	}

	public abstract class ActionTask : Task
	{
		private Status _status = Status.Resting;

		protected virtual void OnExecute() { }

		protected virtual void OnUpdate() { }

		public override void Reset(Component owner)
		{
			base.Reset(owner);
			_status = Status.Resting;
		}

		public override Status Tick()
		{
			if (_status == Status.Resting) {
				_status = Status.Running;
				isRunning = true;
				OnExecute();
			} else if (isRunning) {
				elapsedTime += Time.deltaTime;
			}

			if (isRunning) {
				OnUpdate();
			}
			return _status;
		}

		public void EndAction(bool success)
		{
			if (isRunning) {
				isRunning = false;
				_status = success ? Status.Success : Status.Failure;
			}
		}
	}

	/// <summary>
	/// agent is the T component of the agent's GameObject.
	/// </summary>
	public abstract class ActionTask<T> : ActionTask
	{
		public new T agent
		{
			get { return base.agent.GetComponent<T>(); }
		}
	}

	public abstract class ConditionTask : Task
	{
		protected abstract bool OnCheck();

		public override Status Tick()
		{
			return OnCheck() ? Status.Success : Status.Running;
		}
	}

	public class BBParameter<T>
	{
		public T value;

		public static implicit operator BBParameter<T>(T value)
		{
			return new BBParameter<T> { value = value };
		}

		public override string ToString()
		{
			return value == null ? "NULL" : value.ToString();
		}
	}

	public class Variable
	{
		public object value;

		public Variable(object value)
		{
			this.value = value;
		}
	}

	public class Blackboard : MonoBehaviour
	{
		public Dictionary<string, Variable> variables = new Dictionary<string, Variable>();
	}
}
