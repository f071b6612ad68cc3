// Stands in for the word-game package's UIAnimation: eases a CanvasGroup's alpha over time.
using System;
using UnityEngine;

namespace ZaldaTix
{
	public class UIAnimation : MonoBehaviour
	{
		public enum Style
		{
			Linear,
			EaseOut,
		}

		public Style style;

		/// <summary>
		/// Shows the start value at once on Play instead of from the next frame.
		/// </summary>
		public bool startOnFirstFrame;

		private float _from;
		private float _to;
		private float _duration;
		private float _time;
		private bool _playing;

		/// <summary>
		/// A new animation on the object replaces the one before it.
		/// </summary>
		public static UIAnimation Alpha(GameObject go, float from, float to, float duration)
		{
			UIAnimation anim = go.GetComponent<UIAnimation>();
			if (!anim)
			{
				anim = go.AddComponent<UIAnimation>();
			}
			anim._from = from;
			anim._to = to;
			anim._duration = duration;
			anim._playing = false;
			anim.style = Style.Linear;
			anim.startOnFirstFrame = false;
			return anim;
		}

		public void Play()
		{
			_time = 0f;
			_playing = true;
			if (startOnFirstFrame)
			{
				Apply(0f);
			}
		}

		private void Update()
		{
			if (_playing)
			{
				_time += Time.deltaTime;
				float t = _duration > 0f ? Math.Min(1f, _time / _duration) : 1f;
				Apply(t);
				_playing = t < 1f;
			}
		}

		private void Apply(float t)
		{
			if (style == Style.EaseOut)
			{
				t = 1f - (1f - t) * (1f - t);
			}
			GetComponent<CanvasGroup>().alpha = Mathf.Lerp(_from, _to, t);
		}
	}
}
