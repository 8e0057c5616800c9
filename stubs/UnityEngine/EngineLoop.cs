// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code; only what the game's scripts and the console host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal bool done;
		internal object wait;
		internal double until;
		internal int frame;
	}

	/// <summary>The host's part, not Unity's API: the frame loop that the console host (or a test) drives.</summary>
	public static class EngineLoop
	{
		sealed class Invoke
		{
			internal MonoBehaviour owner;
			internal MethodInfo method;
			internal double due;
			internal float rate;
			internal int frame;
			internal bool dead;
		}

		const double Eps = 1e-6;
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static double now;
		static int frames;
		internal static float delta;
		internal static bool inGui;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<Invoke> invokes = new List<Invoke>();
		static readonly List<Object> pending = new List<Object>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The host's part, not Unity's API: game time in seconds, the sum of the Step lengths.</summary>
		public static float time => (float)now;

		/// <summary>The host's part, not Unity's API: the number of frames Step has run.</summary>
		public static int frameCount => frames;

		/// <summary>The host's part, not Unity's API: runs one frame (Start, Update, coroutines, invokes, OnGUI, then pending Destroys).</summary>
		public static void Step(float seconds)
		{
			now += seconds;
			delta = seconds;
			frames++;
			Behaviour[] all = components.OfType<Behaviour>().ToArray();
			foreach (Behaviour b in all)
				if (!b.started && Alive(b)) { b.started = true; Call(b, "Start"); }
			foreach (Behaviour b in all)
				if (b.started && Alive(b)) Call(b, "Update");
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && c.frame < frames && Ready(c)) Advance(c);
			foreach (Invoke i in invokes.ToArray())
			{
				if (i.dead || i.frame >= frames || now + Eps < i.due || i.owner.dying || i.owner.go == null || !i.owner.go.activeInHierarchy) continue;
				i.due += i.rate;
				if (i.rate <= 0) { i.dead = true; invokes.Remove(i); }
				Run(i.owner, i.method);
			}
			inGui = true;
			// OnGUI runs once per Step here; Unity calls it several times a frame, once for each
			// GUI event such as layout, repaint and input.
			foreach (Behaviour b in all)
				if (b.started && Alive(b)) Call(b, "OnGUI");
			inGui = false;
			GUI.click = null;
			for (int k = 0; k < pending.Count; k++) Kill(pending[k]);
			pending.Clear();
		}

		/// <summary>The host's part, not Unity's API: forgets every object, coroutine, invoke and pending Destroy (no lifecycle calls), zeroes the clock, clears log handlers, the GUI click and the label handler.</summary>
		public static void Reset()
		{
			objects.Clear();
			components.Clear();
			foreach (Coroutine c in routines) c.done = true;
			routines.Clear();
			invokes.Clear();
			pending.Clear();
			now = 0;
			delta = 0;
			frames = 0;
			inGui = false;
			Application.ClearHandlers();
			GUI.click = null;
			GUILayout.onLabel = null;
		}

		static bool Alive(Behaviour b) => b.enabled && !b.dying && !b.destroyed && b.go != null && b.go.activeInHierarchy;

		// Awake / OnEnable / OnDisable for one behaviour, from its object's state now.
		internal static void Sync(Behaviour b)
		{
			if (b.destroyed || b.go == null) return;
			if (!b.awoken && !b.dying && b.go.activeInHierarchy) { b.awoken = true; Call(b, "Awake"); }
			bool on = b.enabled && !b.dying && b.go.activeInHierarchy;
			if (on == b.live) return;
			b.live = on;
			Call(b, on ? "OnEnable" : "OnDisable");
		}

		// The lifecycle walk after SetActive / SetParent / Instantiate / Destroy: parents first, components in order.
		internal static void Refresh(GameObject go)
		{
			bool active = go.activeInHierarchy;
			if (go.wasActive && !active) StopRoutines(c => ReferenceEquals(c.owner.go, go));
			go.wasActive = active;
			for (int i = 0; i < go.components.Count; i++)
				if (go.components[i] is Behaviour b) Sync(b);
			foreach (Transform child in go.transform.children.ToArray()) Refresh(child.go);
		}

		static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
				m = t.GetMethod(name, Members, null, Type.EmptyTypes, null);
			return methods[(type, name)] = m;
		}

		internal static void Call(Behaviour b, string name)
		{
			MethodInfo m = Find(b.GetType(), name);
			if (m != null) Run(b, m);
		}

		static void Run(Behaviour b, MethodInfo m)
		{
			try
			{
				if (m.Invoke(b, null) is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (Exception e) { LogException(e); }
		}

		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Debug.Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
		}

		internal static Coroutine Begin(MonoBehaviour b, IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException(nameof(routine));
			if (b.go == null || b.dying || b.destroyed || !b.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + b.go?.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { routine = routine, owner = b };
			routines.Add(c);
			Advance(c);
			return c;
		}

		static bool Ready(Coroutine c)
		{
			if (c.wait is WaitForSeconds) return now + Eps >= c.until;
			if (c.wait is Coroutine other) return other.done;
			return true;
		}

		static void Advance(Coroutine c)
		{
			bool more = false;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { LogException(e); }
			if (c.done) return;
			if (!more) { c.done = true; routines.Remove(c); return; }
			c.wait = c.routine.Current;
			c.frame = frames;
			// Waiting coroutines resume in the order they began to wait.
			routines.Remove(c);
			routines.Add(c);
			if (c.wait is WaitForSeconds w) c.until = now + w.seconds;
		}

		internal static void StopRoutines(Predicate<Coroutine> which)
		{
			foreach (Coroutine c in routines)
				if (which(c)) c.done = true;
			routines.RemoveAll(c => c.done);
		}

		internal static void Repeat(MonoBehaviour b, string name, float delay, float rate)
		{
			MethodInfo m = Find(b.GetType(), name);
			if (m == null) { Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called."); return; }
			invokes.Add(new Invoke { owner = b, method = m, due = now + delay, rate = rate, frame = frames });
		}

		internal static void Cancel(MonoBehaviour b)
		{
			foreach (Invoke i in invokes)
				if (ReferenceEquals(i.owner, b)) i.dead = true;
			invokes.RemoveAll(i => i.dead);
		}

		internal static void Destroy(Object o)
		{
			if (o == null || pending.Any(p => ReferenceEquals(p, o))) return;
			if (o is Transform) { Debug.LogError("Destroying the transform component is not allowed; destroy its game object instead."); return; }
			pending.Add(o);
		}

		static void Kill(Object o)
		{
			if (o.destroyed) return;
			o.dying = true;
			if (o is GameObject g)
			{
				Refresh(g);
				Transform t = g.transform;
				t.up?.children.Remove(t);
				t.up = null;
				Bury(g);
			}
			else if (o is Component c)
			{
				if (c is Behaviour b) Sync(b);
				c.go?.components.Remove(c);
				Forget(c);
			}
			else o.destroyed = true;
		}

		static void Bury(GameObject g)
		{
			g.destroyed = true;
			objects.Remove(g);
			foreach (Component c in g.components) Forget(c);
			foreach (Transform child in g.transform.children) Bury(child.go);
		}

		static void Forget(Component c)
		{
			c.destroyed = c.dying = true;
			components.Remove(c);
			if (c is MonoBehaviour mb)
			{
				StopRoutines(r => ReferenceEquals(r.owner, mb));
				Cancel(mb);
			}
		}

		internal static Object Clone(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				Object o = original.Copy();
				o.name = original.name + "(Clone)";
				return o;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(src, map);
			copy.name = src.name + "(Clone)";
			foreach (Object o in map.Values)
				if (o is Component c && !(c is Transform)) Remap(c, map);
			Refresh(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name) { self = src.self };
			RectTransform from = (RectTransform)src.transform, to = (RectTransform)g.transform;
			map[src] = g;
			map[from] = to;
			// Only local position, scale and size reach the clone's transform; Unity's Instantiate
			// copies every transform value, such as rotation, anchors and pivot.
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.sizeDelta = from.sizeDelta;
			foreach (Component sc in src.components)
			{
				if (sc is Transform) continue;
				Component c = (Component)sc.Copy();
				c.go = g;
				c.destroyed = c.dying = false;
				if (c is Behaviour b) b.awoken = b.started = b.live = false;
				g.components.Add(c);
				components.Add(c);
				map[sc] = c;
			}
			foreach (Transform child in src.transform.children)
			{
				Transform ct = CopyTree(child.go, map).transform;
				ct.up = to;
				to.children.Add(ct);
			}
			return g;
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			// Every reference field is remapped, private and unserialized ones included; Unity's
			// Instantiate copies and remaps only serialized fields.
			for (Type t = c.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Members))
					if (!f.FieldType.IsValueType && f.FieldType != typeof(string))
						f.SetValue(c, RemapValue(f.GetValue(c), map));
		}

		static object Counterpart(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object m) ? m : v;

		static object RemapValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object _:
					return Counterpart(v, map);
				case UnityEventBase e:
					UnityEventBase ev = (UnityEventBase)Activator.CreateInstance(e.GetType(), true);
					// Listeners added at run time are carried over to the clone and retargeted to
					// cloned objects; Unity's Instantiate does not copy AddListener listeners,
					// since they are not serialized.
					foreach (Delegate d in e.listeners)
						ev.listeners.Add(d.Target is Object t && map.TryGetValue(t, out Object m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
					return ev;
				case Array a when a.Rank == 1:
					Array arr = (Array)a.Clone();
					for (int i = 0; i < arr.Length; i++) arr.SetValue(Counterpart(arr.GetValue(i), map), i);
					return arr;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					IList list = (IList)Activator.CreateInstance(v.GetType());
					foreach (object x in l) list.Add(Counterpart(x, map));
					return list;
			}
			return v;
		}
	}
}
