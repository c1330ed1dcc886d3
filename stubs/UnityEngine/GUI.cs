// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin) and textures.
// Nothing is drawn: each frame's draw calls are recorded as text, and GUI.Button returns true for the
// caption that the host pressed, and GUI.TextField the text that it typed.
using System.Collections.Generic;

namespace UnityEngine {

	public static class GUI {
		static List<string> frame = new List<string>();
		static string pressed, typed;
		public static IList<string> LastFrame { get; private set; } = new List<string>();

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static bool enabled = true;
		public static int depth;
		public static string tooltip = "";
		static readonly GUISkin defaultSkin = new GUISkin();
		static GUISkin currentSkin = defaultSkin;
		// null means the default skin, as Unity
		public static GUISkin skin { get { return currentSkin; } set { currentSkin = value ?? defaultSkin; } }
		public static Matrix4x4 matrix = Matrix4x4.identity;
		static Vector2 origin; // a window's controls are placed in it

		// the host presses a button by its caption, or types text into a text field; the next OnGUI pass that draws one
		// enabled takes it, and after the host's frames Missed tells whether none did (the press is forgotten then)
		public static void Press(string caption) { pressed = caption; }
		public static void Type(string text) { typed = text; }
		public static bool Missed() { bool missed = pressed != null || typed != null; pressed = typed = null; return missed; }
		internal static void BeginFrame() { frame = new List<string>(); enabled = true; color = Color.white; }
		internal static void EndFrame() { LastFrame = frame; }
		internal static void Reset() { pressed = typed = null; LastFrame = new List<string>(); }

		static string Text(GUIContent c) { return c == null ? "" : (c.text ?? "") + (c.image != null ? "[" + c.image.name + "]" : ""); }

		public static void Label(Rect position, string text) { Label(position, new GUIContent(text), skin.label); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
		public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image), skin.label); }
		public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) {
			if (content.text != "" || content.image != null) frame.Add("label: " + Text(content));
		}
		public static void Box(Rect position, string text) { Box(position, new GUIContent(text), skin.box); }
		public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) {
			if (content.text != "" || content.image != null) frame.Add("box: " + Text(content));
		}

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), skin.button); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Button(position, new GUIContent(image), style); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) {
			// an icon button shows its style's background: recorded, and pressed, by "[texture name]"
			string icon = content.image == null && style?.normal.background != null ? "[" + style.normal.background.name + "]" : null;
			string caption = Text(content) + icon;
			frame.Add("button: " + caption + (enabled ? "" : " (disabled)"));
			if (!enabled || pressed == null || (pressed != caption && pressed != content.text && pressed != icon)) return false;
			pressed = null;
			return true;
		}

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill, true); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { DrawTexture(position, image, scaleMode, true); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) {
			if (image != null && color.a > 0) frame.Add("texture: " + image.name);
		}
		/// <summary>
		/// The style is ignored, since nothing is drawn here.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { DrawTexture(position, image); }

		// a toggle flips when the host presses its caption
		public static bool Toggle(Rect position, bool value, string text) {
			frame.Add("toggle: " + text + (value ? " [x]" : " [ ]") + (enabled ? "" : " (disabled)"));
			if (!enabled || pressed == null || pressed != text) return value;
			pressed = null;
			return !value;
		}
		public static string TextField(Rect position, string text) {
			if (enabled && typed != null) { text = typed; typed = null; }
			frame.Add("textfield: " + text);
			return text;
		}
		// a horizontal slider is recorded with its ends on the screen (host mouse coordinates, origin bottom left); the
		// left mouse button held over it moves it to the mouse
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) {
			Vector3 a = matrix.MultiplyPoint(new Vector3(origin.x + position.x, origin.y + position.y, 0));
			Vector3 b = matrix.MultiplyPoint(new Vector3(origin.x + position.xMax, origin.y + position.yMax, 0));
			Vector3 m = Input.mousePosition;
			float y = Screen.height - (a.y + b.y) / 2;
			frame.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "slider: {0:0.#} ({1:0.#} to {2:0.#}) from {3:0},{4:0} to {5:0},{4:0}", value, leftValue, rightValue, a.x, y, b.x));
			if (enabled && Input.GetMouseButton(0) && m.x >= a.x && m.x <= b.x && Screen.height - m.y >= a.y && Screen.height - m.y <= b.y)
				value = leftValue + (rightValue - leftValue) * (m.x - a.x) / (b.x - a.x);
			return Slider(value, leftValue, rightValue);
		}
		/// <summary>
		/// Only clamps the value: unlike Unity's, it never follows the mouse.
		/// </summary>
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return Slider(value, topValue, bottomValue); }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return Slider(value, topValue, bottomValue); }
		static float Slider(float value, float a, float b) { return Mathf.Clamp(value, Mathf.Min(a, b), Mathf.Max(a, b)); }

		// the window's contents are drawn (and recorded) at once, after its title
		public delegate void WindowFunction(int id);
		/// <summary>
		/// The rect always comes back unchanged, unlike Unity, where GUI.DragWindow can move the
		/// window.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) {
			frame.Add("window: " + text);
			origin = clientRect.position;
			try { func?.Invoke(id); } finally { origin = Vector2.zero; }
			return clientRect;
		}
	}

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIContent {
		public string text = "";
		public Texture image;
		public string tooltip = "";
		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
		public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip; }
	}

	public class GUIStyleState {
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle {
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public Vector2 contentOffset;
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) {
			name = other.name; fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap;
			normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
			contentOffset = other.contentOffset;
		}
		static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { background = s.background, textColor = s.textColor }; }

		// a style named in a string is the current skin's style of that name
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		// text metrics of a plain font: characters 0.6 of the font size wide, lines 1.25 high (default size 13)
		float Size { get { return fontSize > 0 ? fontSize : 13; } }
		public Vector2 CalcSize(GUIContent content) {
			string[] lines = (content?.text ?? "").Split('\n');
			float w = 0;
			foreach (string l in lines) w = Mathf.Max(w, l.Length * Size * 0.6f);
			Vector2 size = new Vector2(w, lines.Length * Size * 1.25f);
			if (content?.image != null) size = new Vector2(size.x + content.image.width, Mathf.Max(size.y, content.image.height));
			return size;
		}
		public float CalcHeight(GUIContent content, float width) {
			if (!wordWrap) return CalcSize(content).y;
			int perLine = Mathf.Max(1, (int)(width / (Size * 0.6f))), n = 0;
			foreach (string l in (content?.text ?? "").Split('\n')) n += Mathf.Max(1, (l.Length + perLine - 1) / perLine);
			return n * Size * 1.25f;
		}
	}

	public class GUISkin : Object {
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle box = new GUIStyle { name = "box" };
		readonly Dictionary<string, GUIStyle> custom = new Dictionary<string, GUIStyle>();
		/// <summary>
		/// An unknown name makes a new empty style, unlike Unity, which logs an error and returns
		/// GUIStyle.none. Even "label", "button" or "box" gives a style apart from the fields of
		/// those names.
		/// </summary>
		public GUIStyle GetStyle(string styleName) {
			if (!custom.TryGetValue(styleName, out GUIStyle s)) custom[styleName] = s = new GUIStyle { name = styleName };
			return s;
		}
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	// missing art: a blank texture of the given size
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		// nothing is drawn: the pixels are not kept
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}
}
