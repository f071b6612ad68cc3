// Stands in for Unity's rendering and sound parts: no drawing and no sound; sounds are printed and
// Renderer.isVisible is worked out from the enabled cameras' position and field of view.
using System;

namespace UnityEngine
{
	public class Sprite : Object { }
	public class AudioClip : Object { }
	public class Material : Object { }
	public class Font : Object { }
	public class RenderTexture : Object { }

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;

		public void Play()
		{
			if (clip == null) return;
			if (AudioListener.volume > 0) Console.WriteLine("Sound " + clip.name);
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null) Debug.LogError("PlayOneShot was called with a null AudioClip.");
			else if (AudioListener.volume > 0) Console.WriteLine("Sound " + clip.name);
		}
	}

	public class Animation : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public float fieldOfView = 60;
	}

	// Cameras look along +z (the stand-in has no rotation), with a square view.
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
		public int sortingLayerID;
		public int sortingOrder;

		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy) return false;
				foreach (var cam in Engine.FindAll<Camera>())
				{
					if (!cam.enabled) continue;
					Vector3 d = transform.position - cam.transform.position;
					float half = (float)Math.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2) * d.z;
					if (d.z > 0 && Math.Abs(d.x) <= half && Math.Abs(d.y) <= half) return true;
				}
				return false;
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}
}
