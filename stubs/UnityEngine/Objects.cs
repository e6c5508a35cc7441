// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, ScriptableObject, the asset types (Sprite, TextAsset, AudioClip), coroutine yield
// types, serialization attributes and Vector2/Vector3. The lifecycle work is done by EngineHost (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Base of everything the engine owns; a destroyed object compares equal to null and is false.</summary>
	public class Object
	{
		internal bool destroyed;
		internal bool destroying;

		public virtual string name { get; set; }

		public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool aLive = a, bLive = b;
			if (!aLive || !bLive) return !aLive && !bLive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

		public override string ToString() => $"{name} ({GetType().FullName})";

		internal Object cloneAsset() => (Object)this.MemberwiseClone();

		public static void Destroy(Object obj) => EngineHost.destroy(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			// The flag is set on child objects too, whereas Unity applies DontDestroyOnLoad only
			// to root GameObjects and logs a warning for others.
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object => EngineHost.instantiate(original, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineHost.instantiate(original, parent);

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

		/// <summary>
		/// Only components are gathered, so FindObjectsOfType&lt;GameObject&gt;() always returns an
		/// empty array here, while Unity returns the active GameObjects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var go in EngineHost.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components)
					if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}
	}

	/// <summary>A scene object: name, active state, components and (through its Transform) children.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			this.transform = new Transform();
			this.transform.owner = this;
			this.components.Add(this.transform);
			EngineHost.objects.Add(this);
		}

		public Transform transform { get; }

		public GameObject gameObject => this;

		public bool activeSelf => this.active;

		public bool activeInHierarchy => this.active && (this.transform.parentTransform == null || this.transform.parentTransform.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (this.destroyed || this.active == value) return;
			bool before = this.activeInHierarchy;
			this.active = value;
			if (before != this.activeInHierarchy) EngineHost.activationChanged(this, !before);
		}

		internal void setActiveSilently(bool value) => this.active = value;

		public T AddComponent<T>() where T : Component => (T)EngineHost.addComponent(this, typeof(T), 0);

		public Component AddComponent(Type componentType) => EngineHost.addComponent(this, componentType, 0);

		public T GetComponent<T>()
		{
			foreach (var c in this.components)
				if (c is T t && !c.destroyed) return t;
			return default;
		}

		public Component GetComponent(Type type) => this.components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			collect(this, includeInactive, found);
			return found.ToArray();
		}

		private static void collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
			foreach (var c in go.components)
				if (c is T t && !c.destroyed) found.Add(t);
			foreach (var child in go.transform.children)
				collect(child.gameObject, includeInactive, found);
		}

		/// <summary>The first active GameObject with that name, or null.</summary>
		public static GameObject Find(string name) =>
			EngineHost.objects.FirstOrDefault(go => !go.destroyed && go.name == name && go.activeInHierarchy);
	}

	/// <summary>Something attached to a GameObject.</summary>
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject => this.owner;

		public Transform transform => this.owner?.transform;

		public override string name
		{
			get => this.owner?.name;
			set { if (this.owner != null) this.owner.name = value; }
		}

		public T GetComponent<T>() => this.owner.GetComponent<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => this.owner.GetComponentsInChildren<T>(includeInactive);
	}

	/// <summary>A component that can be enabled and disabled.</summary>
	public class Behaviour : Component
	{
		[SerializeField] private bool m_Enabled = true;

		public bool enabled
		{
			get => this.m_Enabled;
			set
			{
				if (this.m_Enabled == value) return;
				this.m_Enabled = value;
				if (this.owner != null && this.owner.activeInHierarchy && !this.destroyed)
					EngineHost.enabledChanged(this, value);
			}
		}

		internal bool isActiveAndEnabled => this.m_Enabled && !this.destroyed && this.owner != null && this.owner.activeInHierarchy;
	}

	/// <summary>Base of scripts: receives the engine's messages and runs coroutines.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.startCoroutine(this, routine);
	}

	/// <summary>Position, scale and the parent/child hierarchy (no rotation).</summary>
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		[SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
		[SerializeField] private Vector3 m_LocalScale = Vector3.one;

		public Transform parent
		{
			get => this.parentTransform;
			set => this.SetParent(value);
		}

		public void SetParent(Transform parent)
		{
			if (parent == this.parentTransform) return;
			var world = this.position;
			var lossy = this.lossyScale;
			bool before = this.gameObject.activeInHierarchy;
			this.attach(parent);
			var parentScale = parent == null ? Vector3.one : parent.lossyScale;
			this.m_LocalScale = Vector3.divide(lossy, parentScale);
			this.position = world;
			if (before != this.gameObject.activeInHierarchy) EngineHost.activationChanged(this.gameObject, !before);
		}

		internal void attach(Transform parent)
		{
			this.parentTransform?.children.Remove(this);
			this.parentTransform = parent;
			parent?.children.Add(this);
		}

		/// <summary>The direct child with that name, or null.</summary>
		public Transform Find(string name) => this.children.FirstOrDefault(c => c.name == name);

		public Vector3 localPosition
		{
			get => this.m_LocalPosition;
			set => this.m_LocalPosition = value;
		}

		public Vector3 localScale
		{
			get => this.m_LocalScale;
			set => this.m_LocalScale = value;
		}

		public Vector3 lossyScale => this.parentTransform == null ? this.m_LocalScale : Vector3.scale(this.parentTransform.lossyScale, this.m_LocalScale);

		public Vector3 position
		{
			get => this.parentTransform == null ? this.m_LocalPosition : this.parentTransform.position + Vector3.scale(this.parentTransform.lossyScale, this.m_LocalPosition);
			set => this.m_LocalPosition = this.parentTransform == null ? value : Vector3.divide(value - this.parentTransform.position, this.parentTransform.lossyScale);
		}
	}

	/// <summary>An asset class whose fields are data (loaded from JSON by Resources.Load).</summary>
	public class ScriptableObject : Object
	{
		internal static void awaken(ScriptableObject instance)
		{
			EngineHost.send(instance, "Awake");
			EngineHost.send(instance, "OnEnable");
		}
	}

	/// <summary>Blank image asset.</summary>
	public class Sprite : Object { }

	/// <summary>Text file asset.</summary>
	public class TextAsset : Object
	{
		public TextAsset() { }

		public TextAsset(string text) => this.text = text;

		public string text { get; set; } = "";
	}

	/// <summary>Silent sound asset; length is frame-time seconds an AudioSource plays it.</summary>
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	/// <summary>Base of the values a coroutine may yield.</summary>
	public class YieldInstruction { }

	/// <summary>A running coroutine; yielding it waits for its end.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Coroutine waitingFor;
		internal int lastFrame = -1;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;

		public RequireComponent(Type requiredComponent) => this.type = requiredComponent;
	}

	[Serializable]
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		/// <summary>
		/// Components are compared exactly, unlike Unity, whose Vector3 == also treats vectors
		/// within a tiny tolerance of each other as equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		internal static Vector3 scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

		internal static Vector3 divide(Vector3 a, Vector3 b) =>
			new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		public bool Equals(Vector3 other) => this == other;
		public override bool Equals(object other) => other is Vector3 v && this == v;
		public override int GetHashCode() => HashCode.Combine(this.x, this.y, this.z);
		public override string ToString() => $"({this.x:F1}, {this.y:F1}, {this.z:F1})";
	}
}
