// Stands in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and
// ScriptableObject. The life cycle and the frame loop are driven by Host (Host.cs, Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Object identity follows Unity: a destroyed object compares equal to null and converts to
	/// false. GameObject, Component and Behaviour pass activation, enabling and component creation
	/// on to Engine, except while Engine.suspend is nonzero.
	/// </summary>
	public class Object
	{
		[NonSerialized] internal bool _destroyed;
		string _name = "";
		public HideFlags hideFlags;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o._destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = a, bAlive = b;
			if (!aAlive || !bAlive) return aAlive == bAlive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o == null ? !this : o is Object && this == (Object)o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.Clone(original, parent, null);
		}

		/// <summary>
		/// The rotation argument is ignored here; only the position reaches Clone, whereas Unity
		/// applies both.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Clone(original, null, position);
		}

		public static void Destroy(Object obj, float t = 0)
		{
			if (obj) Engine.destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// A non-root target moves its whole root hierarchy here, and a target that is neither
			// a GameObject nor a Component throws an invalid cast. Unity keeps only root objects,
			// warns for others, and accepts any Object.
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject._scene = Engine.ddol;
		}

		public static T FindObjectOfType<T>()
		{
			foreach (var c in Engine.FindAll<T>()) return c;
			return default(T);
		}

		public static T[] FindObjectsOfType<T>()
		{
			return new List<T>(Engine.FindAll<T>()).ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> _components = new List<Component>();
		[NonSerialized] internal bool _active = true;
		[NonSerialized] internal SceneData _scene;
		[NonSerialized] Transform _transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			_scene = Engine.sceneForNew;
			// Every new GameObject gets a RectTransform here, whereas Unity gives a plain
			// Transform to objects made with new GameObject.
			_transform = new RectTransform();
			_transform.gameObject = this;
			_components.Add(_transform);
			Engine.all.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy { get { return _active && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); } }
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(_transform.root.gameObject._scene); } }

		public void SetActive(bool value)
		{
			if (value == _active) return;
			bool was = activeInHierarchy;
			_active = value;
			if (was != activeInHierarchy && Engine.suspend == 0) Engine.Activate(this, !was);
		}

		public T GetComponent<T>()
		{
			foreach (var c in _components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (var c in _components) if (c is T) found.Add((T)(object)c);
			return found.ToArray();
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (var child in _transform._children)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default(T);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return _transform;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { r.m_Type0, r.m_Type1 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			_components.Add(c);
			if (activeInHierarchy && Engine.suspend == 0) Engine.Wake(c, true);
			return c;
		}

		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (var c in _components.ToArray())
				if (c is MonoBehaviour) received |= Engine.Call(c, methodName, value == null ? null : new[] { value });
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (var go in Engine.all)
			{
				if (go._destroyed || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go._transform;
				int i = parts.Length - 2;
				for (; i >= 0 && t._parent != null && t._parent.name == parts[i]; i--) t = t._parent;
				if (i < 0 && (!name.StartsWith("/") || t._parent == null)) return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject _gameObject;

		public GameObject gameObject
		{
			get { return _gameObject; }
			internal set { _gameObject = value; }
		}

		public Transform transform { get { return _gameObject.transform; } }

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null) { _gameObject.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (value == _enabled) return;
				_enabled = value;
				if (gameObject.activeInHierarchy && Engine.suspend == 0) Engine.Wake(this, value);
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool _awoken, _onEnabled, _started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (_destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			Engine.Step(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine.done = true;
			Engine.coroutines.Remove(routine);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.invokes.Add(new KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>(this, new KeyValuePair<string, float>(methodName, Time.time + time)));
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			// Only the constructor runs here, whereas Unity's CreateInstance also calls the new
			// object's Awake and OnEnable.
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			return so;
		}
	}

	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideAndDontSave = 61 }

	/// <summary>
	/// At most two required types can be given here, whereas Unity's RequireComponent also has a
	/// constructor taking three.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}
}
