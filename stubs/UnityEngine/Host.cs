// Stand-in for the Unity engine's player loop and scene runtime: the frame loop the host drives
// (EngineHost), Time, message dispatch (Awake/OnEnable/Start/Update/OnDisable/OnDestroy), coroutines,
// Destroy and Instantiate, the blank scene that fills serialized fields, and scene loading (SceneManager).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>Frame time: a fixed 1/30 s per frame, advanced only by EngineHost.step.</summary>
	public static class Time
	{
		/// <summary>
		/// Unlike Unity, where deltaTime is the measured duration of the previous frame, this is
		/// fixed at 1/30 s whatever the wall-clock time.
		/// </summary>
		public static float deltaTime => 1f / 30f;

		public static float time => (float)EngineHost.now;

		public static int frameCount { get; internal set; }
	}

	/// <summary>The host side of the engine: drives frames and owns every live object.</summary>
	public static class EngineHost
	{
		private const int Max_Blank_Depth = 4;
		private const BindingFlags Declared_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static double now;
		private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		private static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new ConcurrentDictionary<(Type, string), MethodInfo>();
		private static bool stepping;

		/// <summary>Raised once a frame, after the Update messages.</summary>
		public static event Action FrameUpdate;

		/// <summary>Runs one frame.</summary>
		public static void step()
		{
			if (stepping) return;
			stepping = true;
			try
			{
				int count = queue.Count;
				for (int i = 0; i < count && queue.TryDequeue(out var action); i++)
					guard(action, "posted action");
				SceneManager.loadPending();
				foreach (var b in behaviours.ToArray())
				{
					if (b.started || !b.isActiveAndEnabled) continue;
					b.started = true;
					send(b, "Start");
				}
				foreach (var b in behaviours.ToArray())
					if (b.started && b.isActiveAndEnabled) send(b, "Update");
				var handlers = FrameUpdate;
				if (handlers != null)
					foreach (Action handler in handlers.GetInvocationList())
						guard(handler, "FrameUpdate");
				foreach (var c in coroutines.ToArray())
					if (!c.done && c.lastFrame != Time.frameCount) advance(c);
				Time.frameCount++;
				now = Time.frameCount / 30.0;
			}
			finally
			{
				stepping = false;
			}
		}

		public static void run(int frames)
		{
			for (int i = 0; i < frames; i++) step();
		}

		/// <summary>Steps frames until the condition holds or the wall-clock timeout passes.</summary>
		public static bool runUntil(Func<bool> condition, double timeoutSeconds = 10)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > timeoutSeconds) return condition();
				step();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Queues an action for the next frame (thread-safe).</summary>
		public static void post(Action action) => queue.Enqueue(action);

		/// <summary>Destroys every object and clears the host state; keeps the registered scene builders.</summary>
		public static void reset()
		{
			foreach (var go in objects.ToArray())
				if (go.transform.parentTransform == null) destroy(go);
			foreach (var go in objects)
			{
				// Made by OnDestroy handlers during the reset: dropped without messages.
				go.destroyed = true;
				foreach (var c in go.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			while (queue.TryDequeue(out _)) { }
			FrameUpdate = null;
			Time.frameCount = 0;
			now = 0;
			PlayerPrefs.resetForHost();
			SceneManager.resetForHost();
			Application.resetForHost();
			Android.UrlSchemeActivity.OpenedUrl = null;
			Advertisements.Advertisement.resetForHost();
			Purchasing.PurchaseStore.resetForHost();
			Tapjoy.OfferWall.ShownPlacements.Clear();
		}

		// ---- messages ----

		internal static void send(Object target, string message)
		{
			var method = messages.GetOrAdd((target.GetType(), message), key => findMessage(key.Item1, key.Item2));
			if (method == null) return;
			try
			{
				var result = method.Invoke(target, null);
				if (result is IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				logException(e.InnerException, message + " of " + target.GetType().Name);
			}
		}

		private static MethodInfo findMessage(Type type, string name)
		{
			for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				var m = t.GetMethod(name, Declared_Fields, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		internal static void guard(Action action, string where)
		{
			try { action(); }
			catch (Exception e) { logException(e, where); }
		}

		internal static void logException(Exception e, string where) => Console.Error.WriteLine($"Exception in {where}: {e}");

		// ---- lifecycle ----

		internal static Component addComponent(GameObject go, Type type, int depth)
		{
			if (!go) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
			if (type == typeof(Transform)) return go.transform;
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException($"{type} is not a component type");
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(required.type) == null) addComponent(go, required.type, depth);
			var component = (Component)Activator.CreateInstance(type, true);
			component.owner = go;
			go.components.Add(component);
			fillBlank(component, go, depth);
			if (component is MonoBehaviour behaviour) awaken(behaviour);
			return component;
		}

		/// <summary>
		/// Awake is sent here even when the GameObject is inactive, whereas Unity holds Awake back
		/// until the object is first active in the hierarchy.
		/// </summary>
		private static void awaken(MonoBehaviour behaviour)
		{
			behaviours.Add(behaviour);
			send(behaviour, "Awake");
			if (behaviour.isActiveAndEnabled) send(behaviour, "OnEnable");
		}

		internal static void activationChanged(GameObject go, bool nowActive)
		{
			foreach (var c in go.components.ToArray())
			{
				if (go.activeInHierarchy != nowActive) return;
				if (c is not MonoBehaviour behaviour || !behaviour.enabled || behaviour.destroyed) continue;
				if (nowActive)
				{
					send(behaviour, "OnEnable");
				}
				else
				{
					stopCoroutines(behaviour);
					send(behaviour, "OnDisable");
				}
			}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf && !child.destroyed) activationChanged(child.gameObject, nowActive);
		}

		internal static void enabledChanged(Behaviour behaviour, bool enabled)
		{
			// OnEnable or OnDisable is sent whatever the GameObject's activity, whereas Unity
			// sends them only while the GameObject is active in the hierarchy.
			if (behaviour is MonoBehaviour) send(behaviour, enabled ? "OnEnable" : "OnDisable");
		}

		/// <summary>
		/// Destruction here completes within the call, with OnDisable and OnDestroy sent before it
		/// returns, whereas Unity's Object.Destroy defers the destruction until after the current
		/// Update loop.
		/// </summary>
		internal static void destroy(Object obj)
		{
			if (!obj || obj.destroying) return;
			switch (obj)
			{
				case GameObject go:
					go.destroying = true;
					if (go.activeInHierarchy)
					{
						go.setActiveSilently(false);
						activationChanged(go, false);
					}
					destroyTree(go);
					go.transform.attach(null);
					break;
				case Transform:
					Console.Error.WriteLine("Destroying the transform component is not allowed.");
					break;
				case Component component:
					destroyComponent(component, true);
					component.owner.components.Remove(component);
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		private static void destroyTree(GameObject go)
		{
			go.destroying = true;
			foreach (var c in go.components.ToArray())
				destroyComponent(c, false);
			foreach (var child in go.transform.children.ToArray())
				destroyTree(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		private static void destroyComponent(Component component, bool sendDisable)
		{
			if (component.destroyed || component.destroying) return;
			component.destroying = true;
			if (component is MonoBehaviour behaviour)
			{
				if (sendDisable && behaviour.isActiveAndEnabled) send(behaviour, "OnDisable");
				stopCoroutines(behaviour);
				send(behaviour, "OnDestroy");
				behaviours.Remove(behaviour);
			}
			component.destroyed = true;
		}

		// ---- coroutines ----

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine { owner = owner };
			if (routine == null || !owner || !owner.gameObject.activeInHierarchy)
			{
				if (routine != null)
					Console.Error.WriteLine($"Coroutine couldn't be started because the game object '{owner?.name}' is inactive or destroyed.");
				coroutine.done = true;
				return coroutine;
			}
			coroutine.stack.Push(routine);
			coroutines.Add(coroutine);
			advance(coroutine);
			return coroutine;
		}

		private static void advance(Coroutine c)
		{
			c.lastFrame = Time.frameCount;
			while (!c.done)
			{
				if (c.waitingFor != null)
				{
					if (!c.waitingFor.done) return;
					c.waitingFor = null;
				}
				var top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					logException(e, "coroutine of " + c.owner.GetType().Name);
					finish(c);
					return;
				}
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						finish(c);
						// Coroutines yielding this one resume at once, as in Unity.
						foreach (var waiter in coroutines.ToArray())
							if (waiter.waitingFor == c && !waiter.done) advance(waiter);
						return;
					}
					continue;
				}
				switch (top.Current)
				{
					case Coroutine other:
						c.waitingFor = other;
						continue;
					case IEnumerator nested:
						c.stack.Push(nested);
						continue;
					default:
						return;
				}
			}
		}

		private static void finish(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
		}

		internal static void stopCoroutines(MonoBehaviour owner)
		{
			foreach (var c in coroutines.ToArray())
				if (c.owner == (object)owner) finish(c);
		}

		// ---- serialized fields: blank scene and Instantiate ----

		internal static bool isSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
			&& !f.IsDefined(typeof(NonSerializedAttribute), false);

		internal static bool isSerializableClass(Type t) =>
			t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
			&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
			&& !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		private static bool isList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		/// <summary>Gives each still-null serialized field of a script (not of the engine's own classes) a blank value.</summary>
		private static void fillBlank(object target, GameObject go, int depth)
		{
			for (var t = target.GetType(); t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (var f in t.GetFields(Declared_Fields))
				{
					if (!isSerialized(f) || f.FieldType.IsValueType || f.GetValue(target) != null) continue;
					var value = blankValue(f.FieldType, f.Name, go, depth);
					if (value != null) f.SetValue(target, value);
				}
			}
		}

		private static object blankValue(Type type, string name, GameObject go, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (isList(type)) return Activator.CreateInstance(type);
			if (depth >= Max_Blank_Depth) return null;
			// Unity leaves an unassigned GameObject or Component field null; here a child
			// GameObject named after the field is created, with the component added, so such
			// fields are never left null by this step within the depth limit.
			if (type == typeof(GameObject)) return child(go, name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract) return null;
				var holder = child(go, name);
				return type == typeof(Transform) ? holder.transform : addComponent(holder, type, depth + 1);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
				var asset = (Object)Activator.CreateInstance(type);
				asset.name = name;
				if (asset is ScriptableObject scriptable) ScriptableObject.awaken(scriptable);
				return asset;
			}
			if (isSerializableClass(type))
			{
				var instance = Activator.CreateInstance(type, true);
				fillBlank(instance, go, depth + 1);
				return instance;
			}
			return null;
		}

		private static GameObject child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.attach(parent.transform);
			return go;
		}

		internal static T instantiate<T>(T original, Transform parent) where T : Object
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var asset = original.cloneAsset();
				asset.name = original.name + "(Clone)";
				asset.destroyed = asset.destroying = false;
				return (T)asset;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var copy = cloneTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component component) copyFields(component, pair.Value, map, 0);
			if (parent != null) copy.transform.attach(parent);
			awakenTree(copy);
			return (T)map[original];
		}

		private static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			go.setActiveSilently(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (var c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.owner = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in source.transform.children)
				if (!child.destroyed) cloneTree(child.gameObject, map).transform.attach(go.transform);
			return go;
		}

		private static void awakenTree(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour behaviour && !behaviour.destroyed) awaken(behaviour);
			foreach (var child in go.transform.children.ToArray())
				awakenTree(child.gameObject);
		}

		private static void copyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (var t = source.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(Declared_Fields))
				{
					if (!isSerialized(f)) continue;
					if (copyValue(f.GetValue(source), map, depth, out var value)) f.SetValue(target, value);
				}
			}
		}

		private static bool copyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsValueType) return true;
			if (value is Object obj)
			{
				if (map.TryGetValue(obj, out var mapped)) copy = mapped;
				return true;
			}
			if (depth > 8) return false;
			var type = value.GetType();
			if (value is Array array)
			{
				var result = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					if (copyValue(array.GetValue(i), map, depth + 1, out var element)) result.SetValue(element, i);
				copy = result;
				return true;
			}
			if (isList(type))
			{
				var result = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
					result.Add(copyValue(item, map, depth + 1, out var element) ? element : null);
				copy = result;
				return true;
			}
			if (isSerializableClass(type))
			{
				copy = Activator.CreateInstance(type, true);
				copyFields(value, copy, map, depth + 1);
				return true;
			}
			return false;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>A loaded scene.</summary>
	public struct Scene
	{
		/// <summary>
		/// Holds only a name, whereas Unity's Scene also carries members such as buildIndex and
		/// isLoaded.
		/// </summary>
		internal Scene(string name) => this.name = name;

		public string name { get; }
	}

	public enum LoadSceneMode { Single, Additive }

	/// <summary>Scene loading: the host registers a builder per scene name; LoadScene runs it on the next frame.</summary>
	public static class SceneManager
	{
		private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		private static string pending;
		private static Scene active = new Scene("");

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>Host side: what a scene holds, built after the previous scene's objects are gone.</summary>
		public static void register(string sceneName, Action builder) => builders[sceneName] = builder;

		/// <summary>
		/// A name with no registered builder still clears the root objects and becomes the active,
		/// empty scene on the next frame, whereas Unity reports an error for a scene missing from
		/// the build and loads nothing.
		/// </summary>
		public static void LoadScene(string sceneName) => pending = sceneName;

		public static Scene GetActiveScene() => active;

		internal static void loadPending()
		{
			if (pending == null) return;
			var name = pending;
			pending = null;
			foreach (var go in EngineHost.objects.ToArray())
				if (go.transform.parentTransform == null && !go.keepOnLoad) Object.Destroy(go);
			active = new Scene(name);
			if (builders.TryGetValue(name, out var builder)) EngineHost.guard(builder, "builder of scene " + name);
			var handlers = sceneLoaded;
			if (handlers == null) return;
			foreach (Action<Scene, LoadSceneMode> handler in handlers.GetInvocationList())
				EngineHost.guard(() => handler(active, LoadSceneMode.Single), "sceneLoaded");
		}

		internal static void resetForHost()
		{
			pending = null;
			active = new Scene("");
		}
	}
}
