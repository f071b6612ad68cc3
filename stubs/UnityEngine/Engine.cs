// Stands in for the Unity player's inner workings: the object registry, script messages in Unity's
// order, coroutines, Instantiate's hierarchy copy, destruction and scene loading. Driven by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal static List<SceneData> scenes = new List<SceneData>();
		internal static SceneData ddol = new SceneData("DontDestroyOnLoad"), active, building;
		internal static int suspend;
		internal static bool inEndOfFrame;
		internal static double time, realtime;
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>> invokes = new List<KeyValuePair<MonoBehaviour, KeyValuePair<string, float>>>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static List<KeyValuePair<Task, Action>> pending = new List<KeyValuePair<Task, Action>>();
		static Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

		internal static SceneData sceneForNew { get { return building ?? active; } }

		internal static IEnumerable<T> FindAll<T>()
		{
			foreach (var go in all.ToArray())
				if (!go._destroyed && go.activeInHierarchy)
					foreach (var c in go._components.ToArray())
						if (c is T) yield return (T)(object)c;
		}

		static IEnumerable<GameObject> Tree(GameObject go, bool activeOnly)
		{
			yield return go;
			foreach (var child in go.transform._children.ToArray())
				if (!activeOnly || child.gameObject._active)
					foreach (var g in Tree(child.gameObject, activeOnly)) yield return g;
		}

		internal static void Activate(GameObject go, bool on)
		{
			foreach (var g in Tree(go, true))
				foreach (var c in g._components.ToArray()) Wake(c, on);
		}

		internal static void Wake(Component c, bool on)
		{
			var mb = c as MonoBehaviour;
			if (ReferenceEquals(mb, null) || mb._destroyed) return;
			if (on)
			{
				if (!mb._awoken)
				{
					mb._awoken = true;
					Call(mb, "Awake");
				}
				if (mb.enabled && !mb._onEnabled && !mb._destroyed && mb.gameObject.activeInHierarchy)
				{
					mb._onEnabled = true;
					Call(mb, "OnEnable");
				}
			}
			else
			{
				if (mb._onEnabled)
				{
					mb._onEnabled = false;
					Call(mb, "OnDisable");
				}
				if (!mb.gameObject.activeInHierarchy) StopCoroutines(mb);
			}
		}

		static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo found;
			if (_methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc) found = m;
			return _methods[key] = found;
		}

		// Calls a script message; returns false when the script has no such method.
		internal static bool Call(Component c, string name, object[] args = null)
		{
			MethodInfo m = FindMethod(c.GetType(), name, args == null ? 0 : args.Length);
			if (m == null && args != null) m = FindMethod(c.GetType(), name, 0);
			if (m == null) return false;
			try
			{
				object r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
				// Only an enumerator returned by Start becomes a coroutine here; Unity also runs
				// enumerators returned by other messages that may be coroutines, such as collision
				// messages, while here their results are dropped.
				if (name == "Start" && r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		internal static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					moved = false;
				}
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) Finish(c);
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator && !(y is CustomYieldInstruction))
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				c.wait = y;
				c.frame = Time.frameCount;
				if (y is WaitForSeconds) c.until = (float)(time + ((WaitForSeconds)y).seconds);
				else if (y is WaitForEndOfFrame) c.until = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			foreach (var w in coroutines.ToArray())
				if (w.wait == c && !w.done) Step(w);
		}

		static bool Ready(Coroutine c, bool eof)
		{
			object w = c.wait;
			if (w is WaitForEndOfFrame) return eof && Time.frameCount >= c.until;
			if (eof) return false;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WaitForSeconds) return Time.frameCount > c.frame && time >= c.until - 1e-5;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			return Time.frameCount > c.frame;
		}

		internal static void RunCoroutines(bool eof)
		{
			inEndOfFrame = eof;
			foreach (var c in coroutines.ToArray())
				if (!c.done && Ready(c, eof)) Step(c);
			inEndOfFrame = false;
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner == (object)mb)
				{
					c.done = true;
					coroutines.Remove(c);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			var go = obj as GameObject;
			var comp = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy) Activate(go, false);
				foreach (var g in Tree(go, false))
					foreach (var c in g._components.ToArray()) DestroyNow(c);
				if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
				foreach (var g in Tree(go, false))
				{
					g._destroyed = true;
					all.Remove(g);
				}
			}
			else if (comp != null)
			{
				var mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Wake(mb, false);
					StopCoroutines(mb);
					if (mb._awoken) Call(mb, "OnDestroy");
				}
				if (!(comp is Transform)) comp.gameObject._components.Remove(comp);
			}
			obj._destroyed = true;
		}

		internal static void DestroyDue()
		{
			for (int i = 0; i < destroyQueue.Count; i++)
				if (destroyQueue[i].Value <= time + 1e-5)
				{
					var o = destroyQueue[i].Key;
					destroyQueue.RemoveAt(i--);
					DestroyNow(o);
				}
		}

		// Instantiate: copies the hierarchy, the serialized fields, and remaps references into it.
		internal static Object Clone(Object original, Transform parent, Vector3? position)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy;
			suspend++;
			try
			{
				copy = CloneTree(src, map);
				foreach (var pair in map)
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
				copy.name = src.name + "(Clone)";
				if (parent != null) copy.transform.SetParent(parent, false);
				else if (position.HasValue) copy.transform.position = position.Value;
			}
			finally
			{
				suspend--;
			}
			if (suspend == 0 && copy.activeInHierarchy) Activate(copy, true);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go._active = src._active;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var c in src._components)
				if (!(c is Transform))
				{
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.gameObject = go;
					go._components.Add(n);
					map[c] = n;
				}
			foreach (var child in src.transform._children.ToArray()) CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI"))
						f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		internal static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object n;
			if (v is Object) return map.TryGetValue((Object)v, out n) ? n : v;
			if (v is Events.UnityEventBase) return ((Events.UnityEventBase)v).Clone(map);
			if (v is IList && (v is Array || v.GetType().IsGenericType))
			{
				var list = (IList)v;
				var copy = v is Array ? Array.CreateInstance(v.GetType().GetElementType(), list.Count) : (IList)Activator.CreateInstance(v.GetType());
				for (int i = 0; i < list.Count; i++)
					if (v is Array) copy[i] = Remap(list[i], map);
					else copy.Add(Remap(list[i], map));
				return copy;
			}
			// Any other value, such as an instance of a serializable class, is shared by reference
			// between original and clone here, where Unity gives the clone its own copy; public
			// fields of types Unity does not serialize, such as dictionaries, are copied here too,
			// where Unity copies nothing for them.
			return v;
		}

		// Scene loads and unloads happen at the start of the next frame, as in Unity.
		internal static void Load(SceneData s, bool single, AsyncOperation op, Action build)
		{
			if (single)
			{
				foreach (var go in all.ToArray())
					if (go.transform._parent == null && go._scene != ddol) DestroyNow(go);
				foreach (var old in scenes) old.isLoaded = false;
				scenes.Clear();
				active = s;
			}
			if (!scenes.Contains(s)) scenes.Add(s);
			int first = all.Count;
			building = s;
			suspend++;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				suspend--;
				building = null;
			}
			s.isLoaded = true;
			foreach (var go in all.GetRange(first, all.Count - first))
				if (!go._destroyed && go.transform._parent == null && go._active) Activate(go, true);
			op.isDone = true;
		}

		internal static void Unload(SceneData s, AsyncOperation op)
		{
			foreach (var go in s.Roots()) DestroyNow(go);
			scenes.Remove(s);
			s.isLoaded = false;
			if (active == s) active = scenes.Count > 0 ? scenes[0] : null;
			op.isDone = true;
		}

		// Hands a finished background task (web request, file read) to the frame loop.
		internal static void Later(Task task, Action done)
		{
			pending.Add(new KeyValuePair<Task, Action>(task, done));
		}

		internal static void CompletePending()
		{
			foreach (var p in pending.ToArray())
			{
				try
				{
					// Blocks the frame thread for up to 30 seconds on each task, so a slow task
					// stalls the whole frame, which Unity's player does not do for its own
					// background work; a task still unfinished stays pending for the next frame.
					if (!p.Key.Wait(TimeSpan.FromSeconds(30))) continue;
				}
				catch (AggregateException) { }
				pending.Remove(p);
				p.Value();
			}
		}
	}
}
