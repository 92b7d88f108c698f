// Stand-in for Unity (UnityEngine): GameObject, Component, Behaviour (components, activation, lookup)
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component> ();
		internal bool activeSelfField = true;
		internal bool inScene = true;
		internal bool keepOnLoad;
		Transform transformField;

		public string tag = "Untagged";
		public int layer;

		public GameObject () : this ("New Game Object")
		{
		}

		public GameObject (string name) : this (name, false)
		{
			EngineLoop.Register (this);
		}

		/// Made without registering (clones, templates, paths inside templates).
		internal GameObject (string name, bool unregistered)
		{
			this.name = name;
			transformField = new Transform ();
			transformField.gameObject = this;
			components.Add (transformField);
		}

		public Transform transform {
			get { return transformField; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return activeSelfField; }
		}

		public bool activeInHierarchy {
			get {
				for (Transform t = transformField; t != null; t = t.parentField) {
					if (!t.gameObject.activeSelfField) {
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive (bool value)
		{
			if (value == activeSelfField || destroyed) {
				activeSelfField = value;
				return;
			}
			bool before = activeInHierarchy;
			activeSelfField = value;
			bool after = activeInHierarchy;
			if (before != after) {
				EngineLoop.ActiveChanged (this, after);
			}
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof (T));
		}

		public Component AddComponent (Type type)
		{
			if (type == typeof (Transform)) {
				return transformField;
			}
			// a script without a parameterless constructor is made as Unity makes it: its own constructors do not run
			Component c = type.GetConstructor (AnyInstance, Type.EmptyTypes) != null ? (Component)Activator.CreateInstance (type, true) : Uninitialized (type);
			c.gameObject = this;
			components.Add (c);
			EngineLoop.Attached (c, true);
			return c;
		}

		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// An object of type made by the parameterless constructor of its nearest base class that has one.
		static Component Uninitialized (Type type)
		{
			object o = RuntimeHelpers.GetUninitializedObject (type);
			Type b = type.BaseType;
			while (b.GetConstructor (AnyInstance, Type.EmptyTypes) == null) {
				b = b.BaseType;
			}
			b.GetConstructor (AnyInstance, Type.EmptyTypes).Invoke (o, null);
			return (Component)o;
		}

		internal Component Find (Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType (c) && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		/// The component of that type; an engine or NGUI component the object lacks is added (the scene that would hold it is not written).
		/// An app script is not: the app tests for it and adds it itself; the player's scene table places those the scenes hold.
		public T GetComponent<T> ()
		{
			return (T)(object)GetComponent (typeof (T));
		}

		public Component GetComponent (Type type)
		{
			Component c = Find (type);
			// Unity's GetComponent returns null when the object lacks the component; here a
			// missing concrete engine or NGUI type is added and returned instead, so a null result
			// only ever means an abstract, non-component or app script type.
			if (c == null && CanAdd (type) && !EngineLoop.IsAppScript (type)) {
				c = AddComponent (type);
			}
			return c;
		}

		internal static bool CanAdd (Type type)
		{
			return typeof (Component).IsAssignableFrom (type) && !type.IsAbstract && !type.IsInterface;
		}

		public T[] GetComponents<T> ()
		{
			var list = new List<T> ();
			foreach (Component c in components) {
				if (c is T && !c.destroyed) {
					list.Add ((T)(object)c);
				}
			}
			return list.ToArray ();
		}

		public T GetComponentInChildren<T> ()
		{
			T found = Search<T> (transformField, false);
			// Unity returns null when no active object in the hierarchy holds one; here the lookup
			// falls back to GetComponent, which may add the component to this object even when the
			// object is inactive.
			if (found == null && CanAdd (typeof (T))) {
				found = GetComponent<T> ();
			}
			return found;
		}

		static T Search<T> (Transform t, bool includeInactive)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) {
				return default (T);
			}
			foreach (Component c in t.gameObject.components) {
				if (c is T && !c.destroyed) {
					return (T)(object)c;
				}
			}
			foreach (Transform child in t.children.ToArray ()) {
				T found = Search<T> (child, includeInactive);
				if (found != null) {
					return found;
				}
			}
			return default (T);
		}

		public T[] GetComponentsInChildren<T> ()
		{
			return GetComponentsInChildren<T> (false);
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			var list = new List<T> ();
			Collect (transformField, includeInactive, list);
			return list.ToArray ();
		}

		static void Collect<T> (Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) {
				return;
			}
			foreach (Component c in t.gameObject.components) {
				if (c is T && !c.destroyed) {
					list.Add ((T)(object)c);
				}
			}
			foreach (Transform child in t.children) {
				Collect (child, includeInactive, list);
			}
		}

		public T GetComponentInParent<T> ()
		{
			for (Transform t = transformField; t != null; t = t.parentField) {
				if (!t.gameObject.activeInHierarchy) {
					continue;
				}
				foreach (Component c in t.gameObject.components) {
					if (c is T && !c.destroyed) {
						return (T)(object)c;
					}
				}
			}
			return default (T);
		}

		/// A live scene object by name, or by path from a root ("a/b/c"); null when absent.
		public static GameObject Find (string name)
		{
			if (string.IsNullOrEmpty (name)) {
				return null;
			}
			if (name.Contains ("/")) {
				string[] parts = name.TrimStart ('/').Split ('/');
				foreach (GameObject root in EngineLoop.Roots) {
					if (root.name != parts [0] || !root.activeInHierarchy) {
						continue;
					}
					Transform t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) {
						t = t.Child (parts [i]);
					}
					if (t != null && t.gameObject.activeInHierarchy) {
						return t.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in EngineLoop.LiveObjects ()) {
				if (go.name == name && go.activeInHierarchy) {
					return go;
				}
			}
			return null;
		}

		/// Calls the method of that name (public or private, with the value when it takes one) on each script of the object.
		public void SendMessage (string methodName, object value)
		{
			EngineLoop.SendMessage (this, methodName, value);
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject {
			get { return go; }
			internal set { go = value; }
		}

		public Transform transform {
			get { return go.transform; }
		}

		public override string name {
			get { return go == null ? base.name : go.name; }
			set {
				if (go == null) {
					base.name = value;
				} else {
					go.name = value;
				}
			}
		}

		public string tag {
			get { return go.tag; }
			set { go.tag = value; }
		}

		public T GetComponent<T> ()
		{
			return go.GetComponent<T> ();
		}

		public Component GetComponent (Type type)
		{
			return go.GetComponent (type);
		}

		public T[] GetComponents<T> ()
		{
			return go.GetComponents<T> ();
		}

		public T GetComponentInChildren<T> ()
		{
			return go.GetComponentInChildren<T> ();
		}

		public T[] GetComponentsInChildren<T> ()
		{
			return go.GetComponentsInChildren<T> (false);
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			return go.GetComponentsInChildren<T> (includeInactive);
		}

		public T GetComponentInParent<T> ()
		{
			return go.GetComponentInParent<T> ();
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;

		public bool enabled {
			get { return enabledField; }
			set {
				if (value == enabledField) {
					return;
				}
				enabledField = value;
				EngineLoop.EnabledChanged (this);
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledField && go != null && go.activeInHierarchy; }
		}
	}
}
