// Stands in for the word-game package's SingletonComponent: Instance is the one T in the scene.
using UnityEngine;

namespace ZaldaTix
{
	public class SingletonComponent<T> : MonoBehaviour where T : Object
	{
		private static T _instance;

		public static T Instance
		{
			get
			{
				if (!_instance)
				{
					_instance = FindObjectOfType<T>();
				}
				return _instance;
			}
		}
	}
}
