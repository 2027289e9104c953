// Stand-in for the game engine (namespace UnityEngine): objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string mName = string.Empty;

		public virtual string name { get => mName; set => mName = value; }

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive(this);
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// Returns only the name here; in Unity, ToString gives the name followed by the type in
		/// parentheses.
		/// </summary>
		public override string ToString() => name;

		internal virtual Object Clone() => (Object)MemberwiseClone();

		public static Object Instantiate(Object original) =>
			original is GameObject go ? Instantiate(go, go.transform.position, go.transform.rotation) : original.Clone();

		// Copies a GameObject with its children and components; references inside the copy point at the copy.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = (GameObject)original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = source.CloneTree(null, map);
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					Engine.CopyFields(from, (Component)pair.Value, map);
				}
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.AwakeTree();
			return copy;
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj)
			{
				Engine.destroyQueue.Add((obj, Time.time + t));
			}
		}

		public static Object FindObjectOfType(Type type) =>
			Engine.SceneObjects().SelectMany(g => g.components).FirstOrDefault(c => type.IsInstanceOfType(c));
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool inScene = true;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { go = this });
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public AudioSource audio => GetComponent<AudioSource>();
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();

		internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>() =>
			Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { go = this };
			components.Add(c);
			if (inScene && activeInHierarchy)
			{
				Engine.Call(c, "Awake");
			}
			return c;
		}

		/// <summary>
		/// Only flips the flags here; unlike Unity, it calls no OnEnable, OnDisable or Awake on the
		/// objects it turns on or off.
		/// </summary>
		public void SetActiveRecursively(bool state)
		{
			foreach (GameObject g in Tree())
			{
				g.activeSelf = state;
			}
		}

		/// <summary>
		/// Compares the whole name here, so a path such as "Parent/Child" matches nothing; Unity's
		/// Find follows a name containing slashes down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) =>
			Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) =>
			Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

		internal IEnumerable<GameObject> Tree() =>
			new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));

		internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(name) { tag = tag, layer = layer, activeSelf = activeSelf };
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.CopyLocal(transform, parent);
			foreach (Component c in components.Skip(1))
			{
				Component made = (Component)Activator.CreateInstance(c.GetType(), true);
				made.go = copy;
				copy.components.Add(made);
				map[c] = made;
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.CloneTree(copy.transform, map);
			}
			return copy;
		}

		internal void AwakeTree()
		{
			foreach (GameObject g in Tree().Where(g => g.activeInHierarchy))
			{
				foreach (Component c in g.components.ToList())
				{
					Engine.Call(c, "Awake");
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public AudioSource audio => go.audio;
		public Renderer renderer => go.renderer;
		public Collider collider => go.collider;
		public Camera camera => go.GetComponent<Camera>();
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
	}

	public enum Space { World, Self }

	public class Transform : Component
	{
		Vector3 localPosition;
		Quaternion mLocalRotation = Quaternion.identity;
		Transform mParent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => mParent;
			// Keeps world position and rotation but leaves localScale as it was; Unity's parent
			// setter also changes localScale so that the world scale stays the same.
			set
			{
				Vector3 pos = position;
				Quaternion rot = rotation;
				mParent?.children.Remove(this);
				mParent = value;
				mParent?.children.Add(this);
				position = pos;
				rotation = rot;
			}
		}

		internal void CopyLocal(Transform from, Transform newParent)
		{
			localPosition = from.localPosition;
			mLocalRotation = from.mLocalRotation;
			localScale = from.localScale;
			mParent = newParent;
			newParent?.children.Add(this);
		}

		internal Vector3 lossyScale => mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

		internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

		public Vector3 position
		{
			get => mParent == null ? localPosition : mParent.TransformPoint(localPosition);
			set
			{
				if (mParent == null)
				{
					localPosition = value;
				}
				else
				{
					Vector3 s = mParent.lossyScale;
					Vector3 p = Quaternion.Inverse(mParent.rotation) * (value - mParent.position);
					localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
				}
			}
		}

		public Quaternion localRotation { get => mLocalRotation; set => mLocalRotation = value; }

		public Quaternion rotation
		{
			get => mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation;
			set => mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public void Rotate(float xAngle, float yAngle, float zAngle) => mLocalRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
				mLocalRotation *= Quaternion.AngleAxis(angle, axis);
			else
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine, null);

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			return Engine.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this && c.methodName == methodName))
			{
				c.done = true;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
