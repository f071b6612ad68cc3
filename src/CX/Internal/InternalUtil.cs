using UnityEngine;

namespace CX.Internal
{
	public static class InternalUtil
	{
		static RuntimeBehaviour _behaviour;

		/// <summary>
		/// The behaviour that runs the SDK's coroutines, on a hidden object that lives across scene
		/// loads. Made on first call.
		/// </summary>
		public static MonoBehaviour GetRuntimeBehaviour()
		{
			if (!_behaviour)
			{
				var go = new GameObject("[cx-runtime]");
				go.hideFlags = HideFlags.HideAndDontSave;
				Object.DontDestroyOnLoad(go);
				_behaviour = go.AddComponent<RuntimeBehaviour>();
			}
			return _behaviour;
		}

		class RuntimeBehaviour : MonoBehaviour
		{
		}
	}
}
