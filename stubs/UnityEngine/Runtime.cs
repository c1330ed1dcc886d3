// Stand-in for Unity's Time, Input, Screen, Debug, Application, PlayerPrefs and Resources.
// Input is set by the host's typed commands; Application.persistentDataPath is the folder named by the
// PERSISTENT_DATA_PATH environment variable (default: "persistent" beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {

	public static class Time {
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
		internal static void Reset() {
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0;
			timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0;
		}
	}

	public static class Input {
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition { get; private set; }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }

		// the host's side: what the user does before the next frame
		public static void SetKey(KeyCode key, bool pressed) {
			if (pressed && held.Add(key)) down.Add(key);
			if (!pressed && held.Remove(key)) up.Add(key);
		}
		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		public static void MoveMouse(Vector3 position) { mousePosition = position; }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		/// <summary>
		/// Axis values set by the host last only one frame, as the key down and up events do; in
		/// Unity an axis keeps its value while its input is held.
		/// </summary>
		internal static void EndFrame() { down.Clear(); up.Clear(); axes.Clear(); }
		internal static void Reset() { held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
	}

	public enum KeyCode {
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		LeftBracket = 91, Backslash = 92, RightBracket = 93,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Screen {
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool lockCursor { get; set; }
		public static bool fullScreen { get; set; } = true;

		// the window keeps its fixed size; a chosen resolution is remembered in PlayerPrefs, as Unity does (and printed)
		public static Resolution[] resolutions {
			// A fixed list of three sizes, whatever the display; Unity lists the resolutions the
			// monitor supports.
			get { return new[] { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 } }; }
		}
		public static Resolution currentResolution {
			get { return new Resolution { width = PlayerPrefs.GetInt(WIDTH_KEY, 1280), height = PlayerPrefs.GetInt(HEIGHT_KEY, 720) }; }
		}
		const string WIDTH_KEY = "Screenmanager Resolution Width", HEIGHT_KEY = "Screenmanager Resolution Height";
		public static void SetResolution(int width, int height, bool fullscreen) {
			PlayerPrefs.SetInt(WIDTH_KEY, width);
			PlayerPrefs.SetInt(HEIGHT_KEY, height);
			fullScreen = fullscreen;
			Console.WriteLine("Screen.SetResolution " + width + "x" + height + (fullscreen ? " fullscreen" : ""));
		}
	}

	public struct Resolution {
		public int width, height;
	}

	public static class Cursor {
		public static bool visible { get; set; } = true;
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		// a development build: the DEVELOPER_TOOLS setting is set
		public static bool isDebugBuild { get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DEVELOPER_TOOLS")); } }

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context object is ignored here; Unity uses it to highlight that object in the
		/// editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		/// <summary>
		/// Both do nothing here; Unity draws the line in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0) { }

		static void Write(LogType type, object message) {
			Exception ex = message as Exception;
			string text = ex != null ? ex.GetType().Name + ": " + ex.Message : (message ?? "Null").ToString();
			string stack = ex != null ? ex.StackTrace ?? "" : "";
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (ex != null) Console.WriteLine(stack);
			Application.logMessage?.Invoke(text, stack, type);
		}
	}

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logMessage;

		public static void RegisterLogCallback(LogCallback handler) { logMessage = handler; }
		public static void LoadLevel(string name) { Engine.RequestLoad(name); }
		public static AsyncOperation LoadLevelAsync(string name) {
			AsyncOperation op = new AsyncOperation();
			Engine.RequestLoad(name);
			Engine.AfterLoad(() => op.isDone = true);
			return op;
		}
		public static void Quit() { Console.WriteLine("Application.Quit"); Engine.QuitRequested = true; }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// the report server is on this machine: the network counts as reachable
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		// no browser: the URL is printed
		public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL " + url); }
		// nothing is rendered: the file is a blank (black) PNG of the screen's size
		public static void CaptureScreenshot(string filename) { File.WriteAllBytes(filename, Png.Blank(Screen.width, Screen.height)); }
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	// a minimal PNG writer: 8-bit RGB, one zlib stream
	static class Png {
		public static byte[] Blank(int width, int height) {
			byte[] raw = new byte[(width * 3 + 1) * height];   // each row: filter byte 0, then black pixels
			MemoryStream z = new MemoryStream();
			using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)width); BigEndian(header, 4, (uint)height);
			header[8] = 8; header[9] = 2;   // bit depth 8, colour type RGB
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] data) {
			byte[] b = new byte[4];
			BigEndian(b, 0, (uint)data.Length); s.Write(b, 0, 4);
			byte[] td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
			Array.Copy(data, 0, td, 4, data.Length);
			s.Write(td, 0, td.Length);
			BigEndian(b, 0, Crc(td)); s.Write(b, 0, 4);
		}
		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
		static uint Crc(byte[] data) {
			uint c = 0xFFFFFFFF;
			foreach (byte x in data) {
				c ^= x;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}
	}

	// kept in playerprefs.json under persistentDataPath
	public static class PlayerPrefs {
		static string File { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, JsonElement> Read() {
			return System.IO.File.Exists(File)
				? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File))
				: new Dictionary<string, JsonElement>();
		}
		static void Write(string key, object value) {
			Dictionary<string, JsonElement> all = Read();
			all[key] = JsonSerializer.SerializeToElement(value);
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(all));
		}
		public static int GetInt(string key, int defaultValue = 0) { return Read().TryGetValue(key, out JsonElement e) ? e.GetInt32() : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0) { return Read().TryGetValue(key, out JsonElement e) ? e.GetSingle() : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Read().TryGetValue(key, out JsonElement e) ? e.GetString() : defaultValue; }
		public static void SetInt(string key, int value) { Write(key, value); }
		public static void SetFloat(string key, float value) { Write(key, value); }
		public static void SetString(string key, string value) { Write(key, value); }
		/// <summary>
		/// Does nothing, because each Set call above already rewrites the file; in Unity this is
		/// the call that writes the preferences to disk.
		/// </summary>
		public static void Save() { }
	}

	// Resources.Load reads the "Resources" folder beside the program (src/Assets/Resources, copied);
	// assets that the host builds (prefabs) are registered under their path
	public static class Resources {
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		public static void Register(string path, Object asset) { registered[path] = asset; }

		/// <summary>
		/// Unloads nothing and is done at once; Unity frees unreferenced assets in the background.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
		// the objects of the type, active or not (here those of the scene; Unity's also lists loaded assets)
		public static T[] FindObjectsOfTypeAll<T>() where T : Object {
			return Engine.objects.Where(go => !go.destroyed).SelectMany(go => new Object[] { go }.Concat(go.components)).OfType<T>().ToArray();
		}
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type) {
			if (registered.TryGetValue(path, out Object o) && type.IsInstanceOfType(o)) return o;
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f =>
				string.Equals(Path.GetFileNameWithoutExtension(f), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) : null;
			if (file == null) return null;
			if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(System.IO.File.ReadAllText(file)) { name = Path.GetFileName(path) };
			// A texture file gives a blank 1x1 texture, whatever the file holds; Unity loads the
			// image at its own size.
			if (type.IsAssignableFrom(typeof(Texture2D))) return new Texture2D(1, 1) { name = Path.GetFileName(path) };
			// Any other requested type, such as a prefab or an audio clip, gives null from a file
			// here, while Unity would load it.
			return null;
		}
	}

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}
}
