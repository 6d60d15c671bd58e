// Stand-in for the Unity engine: plain math, objects, a frame loop (Engine.Frame) and a
// rendering surface with no pixels. Only what the project's files and its start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public Vector2 normalized { get { float m = MathF.Sqrt(x * x + y * y); return m > 0f ? new Vector2(x / m, y / m) : new Vector2(0f, 0f); } }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public float sqrMagnitude => x * x + y * y + z * z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a - b).sqrMagnitude);
		public override string ToString() => $"({x:0.000}, {y:0.000}, {z:0.000})";
	}

	public struct Quaternion {
		internal N.Quaternion q;
		const float Deg2Rad = MathF.PI / 180f;
		public static Quaternion Euler(float x, float y, float z) => new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Deg2Rad, x * Deg2Rad, z * Deg2Rad) };
		public static Quaternion LookRotation(Vector3 forward) {
			float m = MathF.Sqrt(forward.sqrMagnitude);
			if (m == 0f) return new Quaternion { q = N.Quaternion.Identity };
			return Euler(-MathF.Asin(forward.y / m) / Deg2Rad, MathF.Atan2(forward.x, forward.z) / Deg2Rad, 0f);
		}
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
		public static Vector3 operator *(Quaternion a, Vector3 v) {
			N.Vector3 r = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), a.q);
			return new Vector3(r.X, r.Y, r.Z);
		}
		public override string ToString() => $"({q.X:0.000}, {q.Y:0.000}, {q.Z:0.000}, {q.W:0.000})";
	}

	public struct Bounds {
		public Vector3 min, max;
		public Bounds(Vector3 center, Vector3 size) {
			Vector3 half = size / 2f;
			min = center - half;
			max = center + half;
		}
		public void Encapsulate(Vector3 p) {
			min = new Vector3(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y), MathF.Min(min.z, p.z));
			max = new Vector3(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y), MathF.Max(max.z, p.z));
		}
		public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z;
	}

	public static class Random {
		static readonly System.Random rng = new System.Random();
		public static float value => (float)rng.NextDouble();
		public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
		public static Vector2 insideUnitCircle {
			get {
				while (true) {
					Vector2 p = new Vector2(value * 2f - 1f, value * 2f - 1f);
					if (p.x * p.x + p.y * p.y <= 1f) return p;
				}
			}
		}
		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
					if (p.sqrMagnitude <= 1f) return p;
				}
			}
		}
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
	}

	public struct Color {
		public float r, g, b, a;
		public static Color black => new Color { a = 1f };
	}

	public static class Time {
		/// <summary>
		/// Moves only by the seconds passed to Engine.Frame, unlike Unity, where it follows real
		/// elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get; internal set; }
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	/// <summary>
	/// The engine's loop: Frame advances the clock, runs the invokes and coroutines that are due,
	/// then sends OnPreRender and OnGUI to each enabled behaviour of an active GameObject.
	/// </summary>
	public static class Engine {
		internal class Timer {
			public MonoBehaviour owner;
			public object key;
			public float due;
			public Func<float> step; // the delay to the next step, or below zero when done
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Timer> timers = new List<Timer>();

		public static void Frame(float seconds) {
			Time.realtimeSinceStartup += seconds;
			foreach (Timer timer in timers.ToArray()) {
				if (timer.due > Time.realtimeSinceStartup || !timers.Contains(timer)) continue;
				float delay = timer.step();
				if (delay < 0f) timers.Remove(timer);
				else timer.due = Time.realtimeSinceStartup + delay;
			}
			// Every active, enabled behaviour gets OnPreRender and one OnGUI per frame, and none
			// gets Update; Unity sends OnPreRender only to scripts on a camera and may call OnGUI
			// several times a frame.
			foreach (string message in new[] { "OnPreRender", "OnGUI" }) {
				foreach (GameObject go in objects.ToArray()) {
					foreach (Component c in go.components.ToArray()) {
						if (c is Behaviour b && b.isActiveAndEnabled) Send(c, message);
					}
				}
			}
		}

		internal static void Schedule(MonoBehaviour owner, object key, float delay, Func<float> step) {
			timers.Add(new Timer { owner = owner, key = key, due = Time.realtimeSinceStartup + delay, step = step });
		}

		internal static bool Guard(Action action) {
			try {
				action();
				return true;
			} catch (Exception e) {
				Debug.LogError((e as TargetInvocationException)?.InnerException ?? e);
				return false;
			}
		}

		internal static void Send(Component c, string message) {
			MethodInfo method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null) Guard(() => method.Invoke(c, null));
		}
	}

	public class Object {
		internal static readonly List<Object> live = new List<Object>();
		public string name;
		public HideFlags hideFlags;
		public Object() { live.Add(this); }
		/// <summary>
		/// Only drops the object from the live list; with no == overload here, a destroyed object
		/// does not compare equal to null as it would in Unity.
		/// </summary>
		public static void DestroyImmediate(Object obj) => live.Remove(obj);
	}

	public static class Resources {
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.FindAll(o => o is T).ConvertAll(o => (T)o).ToArray();
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component);
			// Sends OnEnable alone; Unity would first call Awake and later Start, neither of which
			// this stub ever sends.
			if (component is Behaviour b && b.isActiveAndEnabled) Engine.Send(component, "OnEnable");
			return component;
		}

		/// <summary>
		/// Reaches only this object's own components, unlike Unity, which also carries the change
		/// to children; isActiveAndEnabled here ignores parents.
		/// </summary>
		public void SetActive(bool value) {
			if (value == activeSelf) return;
			activeSelf = value;
			foreach (Component c in components.ToArray()) {
				if (c is Behaviour b && b.enabled) Engine.Send(c, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T[] GetComponentsInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			Collect(transform, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, List<T> found) where T : Component {
			foreach (Component c in t.gameObject.components) {
				if (c is T match) found.Add(match);
			}
			foreach (Transform child in t.children) Collect(child, found);
		}
	}

	public class Transform : Component {
		/// <summary>
		/// A plain field, so moving a parent leaves its children where they are, unlike Unity's
		/// world position.
		/// </summary>
		public Vector3 position;
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent;

		public void SetParent(Transform p) {
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		public bool enabled {
			get => isEnabled;
			set {
				bool wasActiveAndEnabled = isActiveAndEnabled;
				isEnabled = value;
				if (wasActiveAndEnabled != isActiveAndEnabled) Engine.Send(this, wasActiveAndEnabled ? "OnDisable" : "OnEnable");
			}
		}
		public bool isActiveAndEnabled => isEnabled && gameObject.activeSelf;
	}

	public class MonoBehaviour : Behaviour {
		/// <summary>Runs to the first yield now; the rest runs on the frame loop.</summary>
		public void StartCoroutine(IEnumerator routine) {
			// These steps go on after the GameObject is deactivated, whereas Unity stops a
			// behaviour's coroutines then.
			Func<float> step = () => {
				bool more = false;
				if (!Engine.Guard(() => more = routine.MoveNext()) || !more) return -1f;
				return routine.Current is WaitForSeconds wait ? wait.seconds : 0f;
			};
			float delay = step();
			if (delay >= 0f) Engine.Schedule(this, null, delay, step);
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class ExecuteInEditMode : Attribute { }

	public enum HideFlags { None, HideAndDontSave }
	public enum FilterMode { Point, Bilinear }
	public enum TextureFormat { RGB24, ARGB32, RGBA32, DXT1, DXT5 }
	public enum RenderTextureFormat { ARGBFloat }
	public enum RenderTextureReadWrite { Linear }
	public enum ScaleMode { ScaleToFit }
	public enum RuntimePlatform { LinuxPlayer }

	public class Texture : Object {
		public int width, height;
		public FilterMode filterMode;
	}

	public class Texture2D : Texture {
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear = false) {
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public void Compress(bool highQuality) {
			format = format == TextureFormat.RGB24 || format == TextureFormat.DXT1 ? TextureFormat.DXT1 : TextureFormat.DXT5;
		}
	}

	public class RenderTexture : Texture {
		public RenderTextureFormat format { get; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public bool Create() => true;
	}

	public class Shader : Object {
		/// <summary>
		/// Always returns a shader, unlike Unity, which returns null for a name it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object {
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
	}

	public static class Graphics {
		public static void SetRenderTarget(RenderTexture target) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}

	public static class GL {
		public static bool sRGBWrite;
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		/// <summary>
		/// Calls back at once on the calling thread, unlike Unity, which takes a native function
		/// pointer and runs it later on the render thread.
		/// </summary>
		public static void IssuePluginEvent(Action<int> callback, int eventID) => callback(eventID);
	}

	public static class SystemInfo {
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
	}

	public static class Application {
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
	}

	public static class GUI {
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => Console.WriteLine($"GUI.DrawTexture {position} {image.width}x{image.height}");
		public static void Label(Rect position, string text) => Console.WriteLine($"GUI.Label {position} {text}");
	}
}
