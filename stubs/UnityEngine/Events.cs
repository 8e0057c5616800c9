// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code; only what the game's scripts and the console host use.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		/// <summary>
		/// Every listener is cleared here; Unity's RemoveAllListeners removes only runtime
		/// listeners and keeps persistent ones.
		/// </summary>
		public void RemoveAllListeners() => listeners.Clear();

		internal void Fire(Action<Delegate> call)
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try { call(d); }
				catch (Exception e) { EngineLoop.LogException(e); }
			}
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { if (call != null) listeners.Add(call); }
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		public void Invoke() => Fire(d => ((UnityAction)d)());
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { if (call != null) listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void Invoke(T0 arg0) => Fire(d => ((UnityAction<T0>)d)(arg0));
	}
}
