// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code; only what the game's scripts and the console host use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed, dying;
		string objName = "";

		public virtual string name { get => objName; set => objName = value; }

		internal Object Copy() => (Object)MemberwiseClone();

		public static T Instantiate<T>(T original) where T : Object => (T)EngineLoop.Clone(original);

		public static void Destroy(Object obj) => EngineLoop.Destroy(obj);

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject g in EngineLoop.objects)
				if (g is T t && g.activeInHierarchy) found.Add(t);
			foreach (Component c in EngineLoop.components)
				if (c is T t && c.go != null && c.go.activeInHierarchy) found.Add(t);
			return found.ToArray();
		}

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;

		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);

		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool self = true, wasActive = true;
		readonly RectTransform rt;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject gets a RectTransform in this stub; Unity gives a new GameObject a
			// plain Transform.
			rt = new RectTransform { go = this };
			components.Add(rt);
			EngineLoop.objects.Add(this);
			EngineLoop.components.Add(rt);
		}

		public Transform transform => rt;
		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && !dying && !destroyed && (rt.up == null || rt.up.go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			EngineLoop.Refresh(this);
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.go = this;
			components.Add(c);
			EngineLoop.components.Add(c);
			if (c is Behaviour b) EngineLoop.Sync(b);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return default;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (c.GetType().Name == type) return c;
			return null;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in EngineLoop.objects)
				if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set { if (go != null) go.name = value; } }

		public T GetComponent<T>() => go == null ? default : go.GetComponent<T>();
		public Component GetComponent(string type) => go?.GetComponent(type);
		public T GetComponentInChildren<T>() => go == null ? default : Search<T>(go);

		static T Search<T>(GameObject g)
		{
			if (!g.activeInHierarchy) return default;
			T found = g.GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in g.transform.children)
			{
				found = Search<T>(child.go);
				if (found != null) return found;
			}
			return default;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform up;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent { get => up; set => SetParent(value, true); }
		public int childCount => children.Count;

		/// <summary>
		/// worldPositionStays is ignored in this stub and local position and scale are kept as they
		/// are, whereas Unity with true changes them to keep the world placement.
		/// </summary>
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			for (Transform t = parent; t != null; t = t.up)
				if (ReferenceEquals(t, this)) return;
			up?.children.Remove(this);
			up = parent;
			parent?.children.Add(this);
			if (go != null) EngineLoop.Refresh(go);
		}

		public Transform GetChild(int index) => children[index];

		public Transform FindChild(string name)
		{
			foreach (Transform c in children)
				if (c.name == name) return c;
			return null;
		}

		/// <summary>
		/// Takes only a direct child's exact name in this stub; Unity's Transform.Find also follows
		/// a path split by slashes.
		/// </summary>
		public Transform Find(string name) => FindChild(name);

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	public class Behaviour : Component
	{
		bool on = true;
		internal bool awoken, started, live;

		public bool enabled
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				if (go != null) EngineLoop.Sync(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Begin(this, routine);
		public void StopAllCoroutines() => EngineLoop.StopRoutines(c => ReferenceEquals(c.owner, this));
		public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.Repeat(this, methodName, time, repeatRate);
		public void CancelInvoke() => EngineLoop.Cancel(this);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Sprite : Object
	{
		public Sprite() { }
	}

	public class AudioClip : Object
	{
		public AudioClip() { }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Play only sets isPlaying in this stub: no sound plays, and isPlaying stays true until
		/// Pause, whereas Unity clears it when the clip ends.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
	}

	public class Animator : Behaviour
	{
		/// <summary>The host's part, not Unity's API: every name given to SetTrigger, in order.</summary>
		public List<string> triggers = new List<string>();

		public void SetTrigger(string name) => triggers.Add(name);
	}
}
