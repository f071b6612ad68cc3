// Stands in for Unity's UI (UnityEngine.UI) and UnityEvent (UnityEngine.Events): state only, no
// drawing; Host's tap/slide/type commands play the user's part.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public abstract class UnityEventBase
	{
		List<Delegate> _calls = new List<Delegate>();

		protected void Add(Delegate d) { _calls.Add(d); }

		protected void Fire(params object[] args)
		{
			foreach (var d in _calls.ToArray()) d.DynamicInvoke(args);
		}

		// A copy for Instantiate: listeners on objects of the copied hierarchy move to their copies.
		internal UnityEventBase Clone(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (var d in _calls)
			{
				object target = Engine.Remap(d.Target, map);
				copy._calls.Add(target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
			}
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { Fire(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void Invoke(T0 arg0) { Fire(arg0); }
	}

	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public int resizeTextMaxSize = 40;
		public Font font;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class RawImage : Graphic { }

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		[SerializeField] Image _image;

		public Image image
		{
			// With no image assigned, this stub falls back to the Image on the same object,
			// whereas Unity returns its target graphic cast to Image, which is null when none is
			// set.
			get { return _image ? _image : GetComponent<Image>(); }
			set { _image = value; }
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool _isOn;

		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if (value == _isOn) return;
				_isOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged = new SliderEvent();
		[SerializeField] float _value;

		public float value
		{
			get { return _value; }
			set
			{
				value = Mathf.Clamp01(value);
				if (value == _value) return;
				_value = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		public string text = "";
	}
}
