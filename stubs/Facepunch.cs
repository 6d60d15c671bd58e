// Stand-in for the library behind `using Facepunch;`: object pools, FacepunchBehaviour's invokes on
// the engine's loop, CoroutineEx and the attributes that the project's files use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facepunch
{
	public static class Pool {
		static readonly Dictionary<Type, Stack<object>> free = new Dictionary<Type, Stack<object>>();

		public static T Get<T>() where T : class, new() {
			return free.TryGetValue(typeof(T), out Stack<object> stack) && stack.Count > 0 ? (T)stack.Pop() : new T();
		}

		public static void Free<T>(ref T obj) where T : class {
			if (obj == null) return;
			if (!free.TryGetValue(obj.GetType(), out Stack<object> stack)) free[obj.GetType()] = stack = new Stack<object>();
			stack.Push(obj);
			obj = null;
		}

		public static List<T> GetList<T>() => Get<List<T>>();

		public static void FreeList<T>(ref List<T> list) {
			list?.Clear();
			Free(ref list);
		}
	}

	public static class CoroutineEx {
		public static WaitForSeconds waitForSeconds(float seconds) => new WaitForSeconds(seconds);
	}

	public class ServerVar : Attribute {
		public string Help;
	}

	public class ReadOnly : Attribute { }
}

public class FacepunchBehaviour : MonoBehaviour {
	/// <summary>Runs action after delay, then every repeat seconds give or take variance.</summary>
	public void InvokeRandomized(Action action, float delay, float repeat, float variance) {
		Engine.Schedule(this, action, delay, () => {
			Engine.Guard(action);
			return repeat + (UnityEngine.Random.value * 2f - 1f) * variance;
		});
	}

	public void CancelInvoke(Action action) {
		Engine.timers.RemoveAll(timer => timer.owner == this && action.Equals(timer.key));
	}
}
