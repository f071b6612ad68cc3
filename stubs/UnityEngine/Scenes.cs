// Stands in for Unity's SceneManagement: scenes are code registered with Host.RegisterScene.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	internal sealed class SceneData
	{
		internal string name;
		internal bool isLoaded;

		internal SceneData(string name) { this.name = name; }

		internal List<GameObject> Roots()
		{
			return Engine.all.FindAll(go => !go._destroyed && go.transform._parent == null && go._scene == this);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		SceneData _data;

		internal Scene(SceneData data) { _data = data; }

		public string name { get { return _data == null ? null : _data.name; } }
		public bool isLoaded { get { return _data != null && _data.isLoaded; } }
		public bool IsValid() { return _data != null && (Engine.scenes.Contains(_data) || _data == Engine.ddol); }
		/// <summary>
		/// A scene with no data gives an empty array in this stub, whereas Unity throws an
		/// ArgumentException for an invalid scene.
		/// </summary>
		public GameObject[] GetRootGameObjects() { return _data == null ? new GameObject[0] : _data.Roots().ToArray(); }
		internal SceneData data { get { return _data; } }
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			LoadSceneAsync(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			System.Action build;
			if (sceneName == null || !Host.scenes.TryGetValue(sceneName, out build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
				return null;
			}
			var s = new SceneData(sceneName);
			var op = new AsyncOperation();
			if (mode == LoadSceneMode.Additive) Engine.scenes.Add(s);
			Engine.Later(Task.CompletedTask, () => Engine.Load(s, mode == LoadSceneMode.Single, op, build));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (!scene.IsValid()) return null;
			var op = new AsyncOperation();
			Engine.Later(Task.CompletedTask, () => Engine.Unload(scene.data, op));
			return op;
		}

		public static Scene GetSceneByName(string name)
		{
			return new Scene(Engine.scenes.FindLast(s => s.name == name));
		}

		public static Scene GetActiveScene()
		{
			return new Scene(Engine.active);
		}
	}
}
