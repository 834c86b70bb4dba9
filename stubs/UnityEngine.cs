// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Networking): not the engine, only the
// members that src/ and example/ call, so that the game's scripts run in a console program. Engine.RunFrame runs
// one frame; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class Transform : Component, IEnumerable {
		readonly List<Transform> children = new List<Transform>();
		/// <summary>
		/// Unlike Unity, the child is not removed from an earlier parent's list and keeps no link
		/// to its parent.
		/// </summary>
		public void SetParent(Transform parent) { parent.children.Add(this); }
		public IEnumerator GetEnumerator() => children.GetEnumerator();
	}

	public class GameObject : Object {
		static readonly List<GameObject> all = new List<GameObject>();
		readonly List<Component> components = new List<Component>();
		public Transform transform;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			all.Add(this);
			transform = AddComponent<Transform>();
		}

		/// <summary>
		/// Only the flag changes here, with no OnEnable or OnDisable calls as in Unity.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }
		public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
		/// <summary>
		/// Checks only the object's own flag, so unlike Unity it finds a child of an inactive
		/// parent, and it takes no path of names.
		/// </summary>
		public static GameObject Find(string name) => all.Find(o => o.activeSelf && o.name == name);
		internal static void Clear() => all.Clear();

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			// Awake runs here even on an inactive object, where Unity waits until the object is
			// activated.
			if (component is MonoBehaviour behaviour) Engine.Awake(behaviour);
			return component;
		}
	}

	public class MonoBehaviour : Component {
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine);
	}

	public class YieldInstruction { }

	public class Coroutine : YieldInstruction {
		internal IEnumerator routine;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	/// <summary>
	/// The stand-in's frame loop, which the engine runs between the scripts' calls.
	/// </summary>
	public static class Engine {
		static List<Coroutine> running = new List<Coroutine>();
		static List<MonoBehaviour> starting = new List<MonoBehaviour>();

		static void Call(MonoBehaviour behaviour, string message) {
			behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
		}

		internal static void Awake(MonoBehaviour behaviour) {
			Call(behaviour, "Awake");
			starting.Add(behaviour);
		}

		internal static Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine { routine = routine };
			Step(coroutine);
			if (!coroutine.done) running.Add(coroutine);
			return coroutine;
		}

		static void Step(Coroutine coroutine) {
			try {
				coroutine.done = !coroutine.routine.MoveNext();
			} catch (Exception e) {
				// As in the engine, an exception ends only the coroutine that threw it.
				Debug.LogError(e);
				coroutine.done = true;
			}
		}

		static bool IsWaiting(object yielded) => yielded is Coroutine c && !c.done || yielded is AsyncOperation op && !op.isDone;

		/// <summary>
		/// Runs one frame: the Start of the scripts added since the last one, then one step of each coroutine whose
		/// yielded wait is over.
		/// </summary>
		public static void RunFrame() {
			// Time advances by a fixed sixtieth of a second each frame, not with the clock as in
			// Unity.
			Time.time += 1 / 60f;
			var starts = starting;
			var coroutines = running.ToArray();
			starting = new List<MonoBehaviour>();
			starts.ForEach(b => Call(b, "Start"));
			foreach (var coroutine in coroutines)
				if (!IsWaiting(coroutine.routine.Current)) Step(coroutine);
			running.RemoveAll(c => c.done);
		}

		/// <summary>
		/// Drops every object and coroutine, as loading a new scene does.
		/// </summary>
		public static void Clear() {
			running.Clear();
			starting.Clear();
			GameObject.Clear();
		}
	}

	public static class Time {
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float time { get; internal set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
	}

	public static class Application {
		public static bool isEditor;
		public static string persistentDataPath;
	}

	public enum KeyCode { LeftControl }

	public static class Input {
		/// <summary>
		/// The keys that the example holds down.
		/// </summary>
		public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) => held.Contains(key);
	}

	public static class Debug {
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Log("Warning: " + message);
		public static void LogError(object message) => Log("Error: " + message);
	}

	public record struct Color(float r, float g, float b, float a = 1) {
		public static Color Lerp(Color from, Color to, float t) {
			t = Math.Clamp(t, 0, 1);
			return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
		}
	}

	public static class ColorUtility {
		static int Byte(float value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);

		public static string ToHtmlStringRGB(Color color) => $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";

		public static bool TryParseHtmlString(string html, out Color color) {
			color = default;
			// Only #RRGGBB and #RRGGBBAA parse here; Unity also takes #RGB, #RGBA and colour
			// names.
			if (html == null || (html.Length != 7 && html.Length != 9) || html[0] != '#' ||
				!uint.TryParse(html.AsSpan(1), NumberStyles.AllowHexSpecifier, null, out var rgba))
				return false;
			if (html.Length == 7) rgba = rgba << 8 | 0xFF;
			color = new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
			return true;
		}
	}

	public static class JsonUtility {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		/// <summary>
		/// Bad JSON throws System.Text.Json's JsonException here, where Unity's JsonUtility throws
		/// ArgumentException; public properties are also written here, which Unity skips.
		/// </summary>
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
		public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
	}

	public class Texture : Object {
		public int width, height;
	}

	/// <summary>
	/// A blank image of a size: nothing is drawn here.
	/// </summary>
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public record struct Vector3(float x, float y, float z) {
		public static Vector3 zero => new Vector3(0, 0, 0);
	}
}

namespace UnityEngine.UI {
	public class Image : Component { public Color color; }
	public class RawImage : Component { public Texture texture; }
	public class Button : Component { public bool interactable = true; }
	public class Text : Component { public string text; }
}

namespace UnityEngine.Networking {
	public class DownloadHandler { public string text; }

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	/// <summary>
	/// A real GET through HttpClient; the coroutine that yields SendWebRequest() goes on once it is done.
	/// </summary>
	public class UnityWebRequest : IDisposable {
		string url;
		public int timeout;
		public bool isNetworkError, isHttpError;
		public string error;
		public DownloadHandler downloadHandler = new DownloadHandler();

		public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

		public UnityWebRequestAsyncOperation SendWebRequest() {
			var operation = new UnityWebRequestAsyncOperation();
			Send(operation);
			return operation;
		}

		async void Send(AsyncOperation operation) {
			try {
				using var client = new HttpClient { Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : System.Threading.Timeout.InfiniteTimeSpan };
				using var response = await client.GetAsync(url);
				downloadHandler.text = await response.Content.ReadAsStringAsync();
				isHttpError = (int)response.StatusCode >= 400;
				if (isHttpError) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
			} catch (Exception e) {
				isNetworkError = true;
				error = e.Message;
			}
			operation.isDone = true;
		}

		// Holds nothing native: each send releases its own HttpClient.
		public void Dispose() { }
	}
}
