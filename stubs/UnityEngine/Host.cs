// Stands in for the Unity player itself: registers scenes as code, steps frames at a fixed 1/30 s,
// and takes a person's input as typed commands (one a line).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Drives the stubbed engine from outside. Reset clears all engine state, and Start loads the
	/// first scene and runs one frame. Each Frame advances time, then runs pending Start calls,
	/// Update, due Invokes, coroutines and queued destroys, in that order. Tap, Slide, Type, Key
	/// and load each act and then run exactly one frame. Execute turns one typed line into these
	/// calls, printing parse errors and logging script exceptions.
	/// </summary>
	public static class Host
	{
		public const float Step = 1f / 30;
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<string, Action<string[]>> _commands = new Dictionary<string, Action<string[]>>();
		static bool _paused;

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		public static void AddCommand(string name, Action<string[]> handler) { _commands[name] = handler; }

		public static void Reset(string persistentDataPath)
		{
			foreach (var go in Engine.all.ToArray())
				if (go.transform._parent == null) Engine.DestroyNow(go);
			Engine.all.Clear();
			Engine.scenes.Clear();
			Engine.coroutines.Clear();
			Engine.invokes.Clear();
			Engine.destroyQueue.Clear();
			Engine.pending.Clear();
			Engine.active = null;
			Engine.time = Engine.realtime = 0;
			Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			Input.down.Clear();
			Input.up.Clear();
			AudioListener.volume = 1;
			_paused = false;
			Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
			// A fixed seed gives the same random sequence on every run, unlike Unity, which seeds
			// Random differently at each start.
			Random.random = new System.Random(0);
			PlayerPrefs.Reload();
		}

		public static void Start(string firstScene)
		{
			SceneManager.LoadScene(firstScene);
			Frame();
		}

		public static void Frame()
		{
			// Time advances by exactly Step, scaled by timeScale, every frame whatever the
			// wall-clock time, whereas the Unity player measures each frame's real duration.
			Engine.realtime += Step;
			Time.realtimeSinceStartup = (float)Engine.realtime;
			// While paused, real time still advances, but frameCount, scaled time and all frame
			// work stay put.
			if (_paused) return;
			Time.frameCount++;
			Engine.time += Step * Time.timeScale;
			Time.time = (float)Engine.time;
			Time.deltaTime = Step * Time.timeScale;
			Time.unscaledDeltaTime = Step;
			Engine.CompletePending();
			var behaviours = new List<MonoBehaviour>(Engine.FindAll<MonoBehaviour>());
			foreach (var mb in behaviours)
				if (!mb._started && mb.isActiveAndEnabled && !mb._destroyed)
				{
					mb._started = true;
					Engine.Call(mb, "Start");
				}
			foreach (var mb in behaviours)
				if (mb._started && mb.isActiveAndEnabled && !mb._destroyed) Engine.Call(mb, "Update");
			for (int i = 0; i < Engine.invokes.Count; i++)
			{
				var inv = Engine.invokes[i];
				if (inv.Value.Value > Engine.time + 1e-5) continue;
				Engine.invokes.RemoveAt(i--);
				if (inv.Key) Engine.Call(inv.Key, inv.Value.Key);
			}
			Engine.RunCoroutines(false);
			Engine.RunCoroutines(true);
			Engine.DestroyDue();
			Input.up = Input.down;
			Input.down = new HashSet<KeyCode>();
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		public static void Wait(float seconds)
		{
			Frames((int)Math.Ceiling(seconds / Step - 1e-3));
		}

		public static GameObject Find(string path)
		{
			string[] parts = path.Trim().Trim('/').Split(new[] { '/' }, 2);
			foreach (var go in Engine.all)
			{
				if (go._destroyed || go.transform._parent != null || go.name != parts[0]) continue;
				Transform t = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
				if (t != null) return t.gameObject;
			}
			return null;
		}

		static GameObject Active(string path, string command)
		{
			GameObject go = Find(path);
			if (go == null) Console.WriteLine("Error: " + command + ": no object " + path);
			else if (!go.activeInHierarchy) Console.WriteLine("Error: " + command + ": " + path + " is not active");
			else return go;
			return null;
		}

		public static void Tap(string path)
		{
			GameObject go = Active(path, "tap");
			if (go == null) return;
			var button = go.GetComponent<Button>();
			var toggle = go.GetComponent<Toggle>();
			if (button != null && button.enabled && button.interactable) button.onClick.Invoke();
			else if (toggle != null && toggle.enabled && toggle.interactable) toggle.isOn = !toggle.isOn;
			else Console.WriteLine("Error: tap: " + path + " is not interactable");
			Frame();
		}

		public static void Slide(string path, float value)
		{
			GameObject go = Active(path, "slide");
			Slider slider = go == null ? null : go.GetComponent<Slider>();
			if (slider != null && slider.interactable) slider.value = value;
			else if (go != null) Console.WriteLine("Error: slide: " + path + " is not an interactable slider");
			Frame();
		}

		public static void Type(string path, string text)
		{
			GameObject go = Active(path, "type");
			InputField field = go == null ? null : go.GetComponent<InputField>();
			if (field != null && field.interactable) field.text = text;
			else if (go != null) Console.WriteLine("Error: type: " + path + " is not an interactable input field");
			Frame();
		}

		// The key is down during the next frame and up during the one after.
		public static void Key(KeyCode key)
		{
			Input.down.Add(key);
			Frame();
		}

		public static void Pause()
		{
			foreach (var mb in Engine.FindAll<MonoBehaviour>()) Engine.Call(mb, "OnApplicationPause", new object[] { true });
			_paused = true;
		}

		public static void Resume()
		{
			_paused = false;
			foreach (var mb in Engine.FindAll<MonoBehaviour>()) Engine.Call(mb, "OnApplicationPause", new object[] { false });
		}

		public static string Screen()
		{
			var sb = new StringBuilder();
			var shown = new List<SceneData>(Engine.scenes) { Engine.ddol };
			foreach (var s in shown)
				foreach (var go in s.Roots())
					if (go._active && (go.hideFlags & HideFlags.HideInHierarchy) == 0) Print(sb, go, 0);
			return sb.ToString();
		}

		static void Print(StringBuilder sb, GameObject go, int depth)
		{
			sb.Append(' ', depth * 2).Append(go.name);
			foreach (var c in go._components)
			{
				if (c is Text) sb.Append(" \"").Append(((Text)c).text.Replace("\n", "\\n")).Append('"');
				if (c is InputField) sb.Append(" [input \"").Append(((InputField)c).text).Append("\"]");
				if (c is Toggle) sb.Append(((Toggle)c).isOn ? " [on]" : " [off]");
				if (c is Slider) sb.Append(" [slider ").Append(((Slider)c).value.ToString(CultureInfo.InvariantCulture)).Append(']');
				if (c is Image && ((Image)c).sprite) sb.Append(" <").Append(((Image)c).sprite.name).Append('>');
				if (c is Button) sb.Append(((Button)c).interactable && ((Button)c).enabled ? " [button]" : " [button off]");
			}
			sb.Append('\n');
			foreach (var child in go.transform._children)
				if (child.gameObject._active) Print(sb, child.gameObject, depth + 1);
		}

		public static bool Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			try
			{
				switch (cmd)
				{
					case "quit": return false;
					case "frames": Frames(int.Parse(rest)); break;
					case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
					case "tap": Tap(Unquote(rest)); break;
					case "slide":
						int at = rest.LastIndexOf(' ');
						Slide(Unquote(rest.Substring(0, at)), float.Parse(rest.Substring(at + 1), CultureInfo.InvariantCulture));
						break;
					case "type":
						string[] parts = Split(rest, 2);
						Type(parts[0], parts.Length > 1 ? Unquote(parts[1]) : "");
						break;
					case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
					case "pause": Pause(); break;
					case "resume": Resume(); break;
					case "load": SceneManager.LoadScene(rest); Frame(); break;
					case "screen": Console.Write(Screen()); break;
					default:
						Action<string[]> handler;
						if (_commands.TryGetValue(cmd, out handler)) handler(Split(rest, int.MaxValue));
						else Console.WriteLine("Error: unknown command '" + cmd + "'");
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				Console.WriteLine("Error: " + cmd + ": " + e.Message);
			}
			catch (Exception e)
			{
				// As Unity's input system does, a script's exception is logged and the run goes on.
				Debug.LogException(e);
			}
			return true;
		}

		public static void Run(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null && Execute(line)) { }
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			return s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
		}

		// Splits on spaces into at most max parts; "double quotes" keep spaces in one part.
		static string[] Split(string s, int max)
		{
			var parts = new List<string>();
			int i = 0;
			while (i < s.Length && parts.Count < max - 1)
			{
				if (s[i] == ' ') { i++; continue; }
				int end = s[i] == '"' ? s.IndexOf('"', i + 1) : s.IndexOf(' ', i);
				if (end < 0) end = s.Length;
				parts.Add(s.Substring(s[i] == '"' ? i + 1 : i, end - (s[i] == '"' ? i + 1 : i)));
				i = end + 1;
			}
			if (i < s.Length) parts.Add(s.Substring(i).Trim());
			return parts.ToArray();
		}
	}
}
