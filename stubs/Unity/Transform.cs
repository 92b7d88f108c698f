// Stand-in for Unity (UnityEngine): Transform (hierarchy, position, rotation, scale; Find makes missing paths)
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform> ();
		internal Vector3 localPositionField = Vector3.zero;
		internal Quaternion localRotationField = Quaternion.identity;
		internal Vector3 localScaleField = Vector3.one;

		internal Transform ()
		{
		}

		public Transform parent {
			get { return parentField; }
			set { SetParent (value, true); }
		}

		public void SetParent (Transform p)
		{
			SetParent (p, true);
		}

		public void SetParent (Transform p, bool worldPositionStays)
		{
			if (p == parentField) {
				return;
			}
			for (Transform t = p; t != null; t = t.parentField) {
				if (t == this) {
					return;
				}
			}
			bool before = gameObject.activeInHierarchy;
			SetParentQuiet (p, worldPositionStays);
			bool after = gameObject.activeInHierarchy;
			if (before != after) {
				EngineLoop.ActiveChanged (gameObject, after);
			}
		}

		internal void SetParentQuiet (Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentField != null) {
				parentField.children.Remove (this);
			}
			parentField = p;
			if (p != null) {
				p.children.Add (this);
				if (!p.gameObject.inScene) {
					MarkTemplate (this);
				}
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScaleField = new Vector3 (Div (scale.x, ps.x), Div (scale.y, ps.y), Div (scale.z, ps.z));
			}
		}

		static void MarkTemplate (Transform t)
		{
			t.gameObject.inScene = false;
			foreach (Transform c in t.children) {
				MarkTemplate (c);
			}
		}

		static float Div (float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild (int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws a UnityException saying the child is out of bounds.
			return children [index];
		}

		internal Transform Child (string name)
		{
			foreach (Transform c in children) {
				if (c.gameObject.name == name && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		/// The child at that path ("a/b/c"); the missing parts are made (active, empty objects), as the unwritten scene would hold them.
		public Transform Find (string path)
		{
			Transform t = this;
			foreach (string part in path.Split ('/')) {
				if (part.Length == 0) {
					continue;
				}
				Transform next = t.Child (part);
				if (next == null) {
					// Unity's Transform.Find returns null for a missing part; here an empty active
					// child is made and the walk goes on, so this Find never returns null.
					next = EngineLoop.MakeChild (t, part).transform;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild (string path)
		{
			return Find (path);
		}

		public IEnumerator GetEnumerator ()
		{
			return children.ToArray ().GetEnumerator ();
		}

		public Vector3 localPosition {
			get { return localPositionField; }
			set { localPositionField = value; }
		}

		public Quaternion localRotation {
			get { return localRotationField; }
			set { localRotationField = value; }
		}

		/// Euler angles of localRotation in Unity's order (z, x, y), each in [0, 360).
		public Vector3 localEulerAngles {
			get {
				Quaternion q = localRotationField;
				double ex = System.Math.Asin (System.Math.Max (-1.0, System.Math.Min (1.0, 2.0 * (q.w * q.x - q.y * q.z))));
				double ey = System.Math.Atan2 (2.0 * (q.w * q.y + q.x * q.z), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
				double ez = System.Math.Atan2 (2.0 * (q.w * q.z + q.x * q.y), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
				System.Func<double, float> deg = r => (float)((r * 180.0 / System.Math.PI % 360.0 + 360.0) % 360.0);
				return new Vector3 (deg (ex), deg (ey), deg (ez));
			}
			set { localRotationField = Quaternion.Euler (value); }
		}

		public Vector3 localScale {
			get { return localScaleField; }
			set { localScaleField = value; }
		}

		public Vector3 lossyScale {
			get {
				Vector3 s = localScaleField;
				for (Transform t = parentField; t != null; t = t.parentField) {
					s = Vector3.Scale (s, t.localScaleField);
				}
				return s;
			}
		}

		public Quaternion rotation {
			get {
				Quaternion r = localRotationField;
				for (Transform t = parentField; t != null; t = t.parentField) {
					r = t.localRotationField * r;
				}
				return r;
			}
			set {
				localRotationField = parentField == null ? value : Quaternion.Inverse (parentField.rotation) * value;
			}
		}

		public Vector3 position {
			get { return parentField == null ? localPositionField : parentField.TransformPoint (localPositionField); }
			set { localPositionField = parentField == null ? value : parentField.InverseTransformPoint (value); }
		}

		public Vector3 TransformPoint (Vector3 p)
		{
			Transform t = this;
			Vector3 v = p;
			while (t != null) {
				v = t.localRotationField * Vector3.Scale (v, t.localScaleField) + t.localPositionField;
				t = t.parentField;
			}
			return v;
		}

		public Vector3 InverseTransformPoint (Vector3 p)
		{
			Vector3 v = parentField == null ? p : parentField.InverseTransformPoint (p);
			v = Quaternion.Inverse (localRotationField) * (v - localPositionField);
			Vector3 s = localScaleField;
			return new Vector3 (Div (v.x, s.x), Div (v.y, s.y), Div (v.z, s.z));
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
		}

		public Vector3 right {
			get { return rotation * Vector3.right; }
		}

		public void Rotate (Vector3 euler)
		{
			localRotationField = localRotationField * Quaternion.Euler (euler);
		}

		/// The old RotateAround (axis, angle in radians) about the object's own position.
		public void RotateAround (Vector3 axis, float angle)
		{
			rotation = Quaternion.AngleAxis (angle * Mathf.Rad2Deg, axis) * rotation;
		}
	}
}
