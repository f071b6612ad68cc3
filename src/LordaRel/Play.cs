using UnityEngine;

namespace LordaRel
{
	/// <summary>
	/// Holds the game service provider; an EmptyPlayServiceProvider unless another is set.
	/// </summary>
	public class Play : MonoBehaviour
	{
		IPlayService _provider;

		public IPlayService provider
		{
			get { return _provider; }
			set
			{
				_provider = value;
				_provider.Initialize(this);
			}
		}

		void Awake()
		{
			if (_provider == null) provider = new EmptyPlayServiceProvider();
		}

		public bool IsAvailable()
		{
			return _provider != null;
		}

		public bool IsSignedIn()
		{
			return _provider.IsSignedIn();
		}
	}
}
