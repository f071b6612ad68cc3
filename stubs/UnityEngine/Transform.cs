// Stands in for Unity's Transform and RectTransform: a hierarchy with position and scale (no
// rotation); every GameObject of the stand-in carries a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { Self = 1 }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal List<Transform> _children = new List<Transform>();
		Vector3 _localPosition;
		Vector3 _localScale = Vector3.one;

		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent._children.IndexOf(this); }
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, _localPosition); }
			set { _localPosition = _parent == null ? value : Divide(value - _parent.position, _parent.lossyScale); }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (p == _parent) return;
			Vector3 pos = position, scale = lossyScale;
			GameObject go = gameObject;
			bool was = go.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this);
			if (p == null) go._scene = root.gameObject._scene;
			else p._children.Add(this);
			_parent = p;
			if (worldPositionStays)
			{
				position = pos;
				_localScale = p == null ? scale : Divide(scale, p.lossyScale);
			}
			if (was != go.activeInHierarchy && Engine.suspend == 0) Engine.Activate(go, !was);
		}

		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position += translation;
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t._children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Vertical = 1 }

		public Vector2 offsetMin;
		public Vector2 sizeDelta;

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			// The axis argument is ignored and only sizeDelta.y changes, with no regard to
			// anchors, whereas Unity sets the width or height for the given axis relative to the
			// current anchors.
			sizeDelta.y = size;
		}
	}
}
