// Stand-in for Unity (UnityEngine): Object, the base of engine objects (lifetime, Instantiate, Destroy, the null comparison of destroyed objects)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int id = ++nextId;
		string objName;
		internal bool destroyed;

		public virtual string name {
			get { return objName; }
			set { objName = value; }
		}

		public override string ToString ()
		{
			return (name ?? "") + " (" + GetType ().FullName + ")";
		}

		public override bool Equals (object other)
		{
			if (other != null && !(other is Object)) {
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode ()
		{
			return id;
		}

		static bool IsNull (Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator == (Object a, Object b)
		{
			if ((object)a == null || (object)b == null) {
				return IsNull (a) && IsNull (b);
			}
			return ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool (Object o)
		{
			return !IsNull (o);
		}

		public static void Destroy (Object obj)
		{
			if (IsNull (obj)) {
				return;
			}
			EngineLoop.QueueDestroy (obj);
		}

		public static void Destroy (Object obj, float t)
		{
			if (IsNull (obj)) {
				return;
			}
			EngineLoop.DestroyLater (obj, t);
		}

		/// Keeps the object through Application.LoadLevel.
		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target as GameObject;
			if (target is Component) {
				go = ((Component)target).gameObject;
			}
			if (go != null) {
				// kept objects are roots (Unity keeps only roots); a child, made by field filling where the scene had a root, becomes one
				go.transform.SetParent (null, true);
				go.keepOnLoad = true;
			}
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return (T)FindObjectOfType (typeof (T));
		}

		public static Object FindObjectOfType (Type type)
		{
			foreach (GameObject go in EngineLoop.LiveObjects ()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				// Only components are searched here, so asking for GameObject or a non-component
				// asset type gives null; Unity's FindObjectOfType also returns such objects.
				foreach (Component c in go.components) {
					if (type.IsInstanceOfType (c) && !c.destroyed) {
						return c;
					}
				}
			}
			return null;
		}

		public static Object Instantiate (Object original)
		{
			return Cloner.Clone (original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T> (T original) where T : Object
		{
			return (T)Cloner.Clone (original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone (original, null, true, position, rotation);
		}

		public static Object Instantiate (Object original, Transform parent)
		{
			return Cloner.Clone (original, parent, false, Vector3.zero, Quaternion.identity);
		}

		/// Copy of an asset (not a GameObject or Component): a plain memberwise copy.
		internal virtual Object CopyAsset ()
		{
			Object copy = (Object)MemberwiseClone ();
			copy.id = ++nextId;
			copy.name = name + "(Clone)";
			return copy;
		}
	}

	/// Clones GameObject hierarchies (Object.Instantiate): the fields of the stand-in components all, those of app scripts the serialised ones; lists and arrays are copied, references inside the hierarchy point to the clones.
	static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]> ();

		public static Object Clone (Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null) {
				throw new ArgumentException ("The Object you want to instantiate is null.");
			}
			GameObject srcRoot;
			Component srcComp = original as Component;
			if (srcComp != null) {
				srcRoot = srcComp.gameObject;
			} else {
				srcRoot = original as GameObject;
			}
			if (srcRoot == null) {
				return original.CopyAsset ();
			}
			var map = new Dictionary<Object, Object> ();
			var order = new List<GameObject> ();
			GameObject root = CopyStructure (srcRoot, null, map, order);
			root.name = srcRoot.name + "(Clone)";
			foreach (GameObject src in order) {
				foreach (Component c in src.components) {
					if (c is Transform) {
						continue;
					}
					Component copy = (Component)Activator.CreateInstance (c.GetType (), true);
					map [c] = copy;
				}
			}
			foreach (GameObject src in order) {
				GameObject dst = (GameObject)map [src];
				foreach (Component c in src.components) {
					if (c is Transform) {
						continue;
					}
					Component copy = (Component)map [c];
					copy.gameObject = dst;
					CopyFields (c, copy, map);
					if (c is Behaviour) {
						((Behaviour)copy).enabledField = ((Behaviour)c).enabledField;
					}
					dst.components.Add (copy);
				}
			}
			if (parent != null) {
				root.transform.SetParentQuiet (parent, false);
			}
			if (placed) {
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			foreach (GameObject go in order) {
				GameObject dst = (GameObject)map [go];
				EngineLoop.Register (dst);
			}
			foreach (GameObject go in order) {
				GameObject dst = (GameObject)map [go];
				foreach (Component c in dst.components.ToArray ()) {
					EngineLoop.Attached (c, false);
				}
			}
			if (srcComp != null) {
				return map [srcComp];
			}
			return root;
		}

		static GameObject CopyStructure (GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> order)
		{
			var dst = new GameObject (src.name, true);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.activeSelfField = src.activeSelfField;
			Transform st = src.transform, dt = dst.transform;
			dt.localPositionField = st.localPositionField;
			dt.localRotationField = st.localRotationField;
			dt.localScaleField = st.localScaleField;
			if (parent != null) {
				dt.parentField = parent;
				parent.children.Add (dt);
			}
			map [src] = dst;
			map [st] = dt;
			order.Add (src);
			foreach (Transform child in st.children) {
				CopyStructure (child.gameObject, dt, map, order);
			}
			return dst;
		}

		static FieldInfo[] Fields (Type t)
		{
			FieldInfo[] fields;
			if (fieldCache.TryGetValue (t, out fields)) {
				return fields;
			}
			var list = new List<FieldInfo> ();
			for (Type k = t; k != null && k != typeof (MonoBehaviour) && k != typeof (Behaviour) && k != typeof (Component); k = k.BaseType) {
				bool app = k.Namespace != "UnityEngine" && !k.IsDefined (typeof (StandInAttribute), false);
				foreach (FieldInfo f in k.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (typeof (Delegate).IsAssignableFrom (f.FieldType) || f.IsInitOnly) {
						continue;
					}
					// an app script's fields that Unity does not serialise keep their initial values, as in Unity
					if (app && (f.IsDefined (typeof (NonSerializedAttribute), false) || !f.IsPublic && !f.IsDefined (typeof (SerializeField), false))) {
						continue;
					}
					list.Add (f);
				}
			}
			fields = list.ToArray ();
			fieldCache [t] = fields;
			return fields;
		}

		static void CopyFields (Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields (src.GetType ())) {
				f.SetValue (dst, CopyValue (f.GetValue (src), map));
			}
		}

		static object Remap (object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			Object mapped;
			if ((object)o != null && map.TryGetValue (o, out mapped)) {
				return mapped;
			}
			return v;
		}

		static object CopyValue (object v, Dictionary<Object, Object> map)
		{
			if (v == null) {
				return null;
			}
			Array arr = v as Array;
			if (arr != null) {
				Array copy = (Array)arr.Clone ();
				if (arr.Rank == 1) {
					for (int i = 0; i < copy.Length; i++) {
						copy.SetValue (CopyValue (copy.GetValue (i), map), i);
					}
				}
				return copy;
			}
			Type t = v.GetType ();
			if (t.IsGenericType && t.GetGenericTypeDefinition () == typeof (List<>)) {
				IList copy = (IList)Activator.CreateInstance (t);
				foreach (object item in (IList)v) {
					copy.Add (CopyValue (item, map));
				}
				return copy;
			}
			// an app's [Serializable] class is a value in Unity: each clone gets its own copy
			if (t.IsClass && t.IsDefined (typeof (SerializableAttribute), false) && t.Assembly != typeof (object).Assembly && !(v is Object)) {
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject (t);
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					f.SetValue (copy, CopyValue (f.GetValue (v), map));
				}
				return copy;
			}
			// a callback on an object of the copied hierarchy calls the copy's object, as Unity's serialised delegates do
			Delegate d = v as Delegate;
			Object target;
			if (d != null && d.Target is Object && map.TryGetValue ((Object)d.Target, out target)) {
				return Delegate.CreateDelegate (t, target, d.Method);
			}
			// In an app script, any other reference, such as a Dictionary or a class not marked
			// [Serializable], is shared between the original and the clone here; Unity does not
			// serialise such fields, so its clone keeps the field's initial value.
			return Remap (v, map);
		}
	}
}
