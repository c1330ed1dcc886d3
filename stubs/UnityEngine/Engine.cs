// Stand-in for Unity's player loop and scene loading. Not a Unity API: the host (and the tests) register
// scene builders by name and step frames; the game's scripts see Unity's messages, coroutines and LoadLevel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		/// <summary>
		/// Every frame advances the clock by exactly 0.02 seconds. In Unity, a frame lasts as long
		/// as it really takes.
		/// </summary>
		public const float FrameTime = 0.02f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool buildingPrefab;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static List<Behaviour> pendingAwake;
		static string pendingScene;
		static float fixedTime;
		static Action afterLoad;

		public static string LoadedScene { get; private set; }
		public static bool QuitRequested { get; internal set; }

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		// builds objects that are assets (prefabs): never in the scene, copied by Instantiate
		public static T Prefab<T>(Func<T> build) {
			bool was = buildingPrefab;
			buildingPrefab = true;
			try { return build(); } finally { buildingPrefab = was; }
		}

		// clears every object and the clock: a fresh player, for tests
		public static void Reset() {
			foreach (GameObject go in objects.ToArray()) { go.keep = false; if (go.transform.parent == null) DestroyNow(go); }
			objects.Clear(); coroutines.Clear(); toDestroy.Clear();
			pendingScene = null; LoadedScene = null; QuitRequested = false; fixedTime = 0;
			Time.Reset(); Input.Reset(); GUI.Reset(); Physics.Reset();
		}

		internal static void RequestLoad(string name) {
			if (!scenes.ContainsKey(name)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			pendingScene = name;
		}

		public static void LoadScene(string name) {
			pendingScene = null;
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keep) DestroyNow(go);
			LoadedScene = name;
			List<Behaviour> awake = pendingAwake = new List<Behaviour>();
			try { scenes[name](); } finally { pendingAwake = null; }
			foreach (Behaviour b in awake) if (!b.destroyed && !b.awoken && b.gameObject.activeInHierarchy) Awake(b);
			Action after = afterLoad;
			afterLoad = null;
			after?.Invoke();
		}
		internal static void AfterLoad(Action action) { afterLoad += action; }

		// runs whole frames for this many seconds of unscaled time
		public static void Run(float seconds) {
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		public static void Frame() {
			Time.Advance(FrameTime);
			fixedTime += Time.deltaTime;
			while (fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0) {
				fixedTime -= Time.fixedDeltaTime;
				foreach (MonoBehaviour b in Live()) if (b.started) Send(b, "FixedUpdate");
				Physics.Simulate();
				Resume(Coroutine.Wait.Fixed);
			}
			foreach (MonoBehaviour b in Live()) if (!b.started && Live(b)) { b.started = true; Send(b, "Start"); }
			foreach (MonoBehaviour b in Live()) if (b.started && Live(b)) Send(b, "Update");
			Resume(Coroutine.Wait.Frame);
			foreach (MonoBehaviour b in Live()) if (b.started && Live(b)) Send(b, "LateUpdate");
			GUI.BeginFrame();
			foreach (MonoBehaviour b in Live()) if (b.started && Live(b)) Send(b, "OnGUI");
			GUI.EndFrame();
			Resume(Coroutine.Wait.EndOfFrame);
			foreach (var d in toDestroy.ToArray())
				if (d.Value <= Time.time) { toDestroy.Remove(d); if (!d.Key.destroyed) DestroyNow(d.Key); }
			if (pendingScene != null) LoadScene(pendingScene);
			Input.EndFrame();
		}

		static bool Live(Behaviour b) { return !b.destroyed && b.enabledValue && b.gameObject.activeInHierarchy; }
		static List<MonoBehaviour> Live() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour b && Live(b) && b.awoken) list.Add(b);
			}
			return list;
		}

		static void Resume(Coroutine.Wait phase) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
				if (c.Ready(phase)) c.Step();
			}
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine);
			owner.coroutines.Add(c);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		// -- messages
		internal static MethodInfo Message(Type type, string name) {
			if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return messages[(type, name)] = m;
		}
		internal static void Send(Component c, string name) {
			MethodInfo m = Message(c.GetType(), name);
			if (m != null && m.GetParameters().Length == 0) Call(c, m, null);
		}
		internal static object Call(Component c, MethodInfo m, object[] args) {
			try {
				object r = m.Invoke(c, args);
				// A message that returns an IEnumerator is started as a coroutine, whatever the
				// message is, even Awake or Update. In Unity, only some messages, such as Start,
				// may be coroutines.
				if (r is IEnumerator e && c is MonoBehaviour mb) return mb.StartCoroutine(e);
				return r;
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException, c);
				return null;
			}
		}

		// -- life cycle
		internal static void Added(Behaviour b) {
			if (b.gameObject.asset) return;
			if (pendingAwake != null) pendingAwake.Add(b);
			else if (b.gameObject.activeInHierarchy) Awake(b);
		}
		static void Awake(Behaviour b) {
			b.awoken = true;
			Send(b, "Awake");
			if (!b.destroyed && b.enabledValue && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
		}
		internal static void ActiveChanged(GameObject go, bool active) {
			List<Behaviour> all = new List<Behaviour>();
			CollectBehaviours(go, all);
			foreach (Behaviour b in all) {
				if (b.destroyed || b.gameObject.activeInHierarchy != active) continue;
				if (active) {
					if (pendingAwake != null && !b.awoken) continue;
					if (!b.awoken) Awake(b);
					else if (b.enabledValue) Send(b, "OnEnable");
				} else if (b.awoken) {
					if (b.enabledValue) Send(b, "OnDisable");
					if (b is MonoBehaviour mb) mb.StopAllCoroutines();
				}
			}
		}
		static void CollectBehaviours(GameObject go, List<Behaviour> all) {
			all.AddRange(go.components.OfType<Behaviour>());
			foreach (Transform t in go.transform.children.ToArray()) CollectBehaviours(t.gameObject, all);
		}

		internal static void DestroyLater(Object obj, float at) {
			if (!toDestroy.Any(d => ReferenceEquals(d.Key, obj))) toDestroy.Add(new KeyValuePair<Object, float>(obj, at));
		}
		internal static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				go.destroyed = true;
				go.transform.destroyed = true;
				objects.Remove(go);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			} else if (obj is Component c && !(c is Transform)) {
				if (c is Behaviour b && b.awoken) {
					if (b.enabledValue && b.gameObject.activeInHierarchy) Send(b, "OnDisable");
					Send(b, "OnDestroy");
					if (b is MonoBehaviour mb) mb.StopAllCoroutines();
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else obj.destroyed = true;
		}

		// -- Instantiate: copies the hierarchy and the serialized fields, pointing references inside it at the copies
		// placed where it is asked for before it awakes, as Unity's Instantiate(original, position, rotation)
		internal static GameObject Clone(GameObject original, Vector3? position = null, Quaternion? rotation = null) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Behaviour> awake = new List<Behaviour>();
			List<Behaviour> outer = pendingAwake;
			pendingAwake = awake;
			GameObject copy;
			try {
				copy = CloneTree(original, null, map);
				if (position != null) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
				foreach (var pair in map.ToArray())
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
			} finally { pendingAwake = outer; }
			copy.name = original.name + "(Clone)";
			if (outer != null) outer.AddRange(awake);
			else foreach (Behaviour b in awake) if (!b.destroyed && !b.awoken && b.gameObject.activeInHierarchy) Awake(b);
			return copy;
		}
		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			copy.activeSelfValue = original.activeSelfValue;
			map[original] = copy;
			map[original.transform] = copy.transform;
			Transform t = copy.transform, o = original.transform;
			if (parent != null) t.SetParent(parent, false);
			t.localPosition = o.localPosition; t.localRotation = o.localRotation; t.localScale = o.localScale;
			foreach (Component c in original.components) {
				if (c is Transform) continue;
				Component cc = copy.AddComponent(c.GetType());
				if (c is Behaviour b) ((Behaviour)cc).enabledValue = b.enabledValue;
				map[c] = cc;
			}
			foreach (Transform child in o.children) CloneTree(child.gameObject, t, map);
			return copy;
		}
		static IEnumerable<FieldInfo> SerializedFields(Type type) {
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) yield return f;
		}
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth) {
			foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
			if (v == null || depth > 7) return v;
			if (v is Object u) return map.TryGetValue(u, out Object m) ? m : u;
			Type type = v.GetType();
			if (v is Array a) {
				Array c = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return c;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object o in (IList)v) list.Add(CopyValue(o, map, depth + 1));
				return list;
			}
			if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false)) {
				object c = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(v, c, map, depth + 1);
				return c;
			}
			return v;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	// AddComponent adds the required components first, when the object lacks them
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute {
		internal readonly Type[] types;
		public RequireComponent(Type type) { types = new[] { type }; }
		public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
	}
	/// <summary>
	/// The item name is ignored and no menu item appears. Unity adds the method to the component's
	/// context menu in the Inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// The tooltip text is dropped. Unity keeps it in the attribute's tooltip field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	/// <summary>
	/// Only isDone is kept. Unity's AsyncOperation also reports progress and has
	/// allowSceneActivation.
	/// </summary>
	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Fixed, EndOfFrame }
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		Wait wait;
		int frame;
		float until = -1;
		Func<bool> condition;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		internal void Stop() {
			done = true;
			owner.coroutines.Remove(this);
			Engine.coroutines.Remove(this);
		}

		internal bool Ready(Wait phase) {
			if (phase != wait) return false;
			if (wait == Wait.Frame && frame == Time.frameCount) return false;
			if (until >= 0 && Time.time < until) return false;
			return condition == null || condition();
		}

		internal void Step() {
			object y;
			try {
				if (!routine.MoveNext()) { Stop(); return; }
				y = routine.Current;
			} catch (Exception e) {
				Debug.LogException(e, owner);
				Stop();
				return;
			}
			wait = Wait.Frame; frame = Time.frameCount; until = -1; condition = null;
			if (y is WaitForSeconds w) { until = Time.time + w.seconds; frame = -1; }
			else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
			else if (y is WaitForFixedUpdate) wait = Wait.Fixed;
			else if (y is Coroutine c) { condition = () => c.done; frame = -1; }
			else if (y is AsyncOperation op) condition = () => op.isDone;
			else if (y is CustomYieldInstruction ci) condition = () => !ci.keepWaiting;
			else if (y is IEnumerator e) {
				Coroutine child = owner.StartCoroutine(e);
				condition = () => child == null || child.done;
				frame = -1;
			}
		}
	}
}
