// Stand-in for Unity's rendering objects (Shader, Material, Mesh, Renderer and its kinds, MeshFilter, LensFlare, RenderSettings, GL, Gizmos):
// they hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	/// <summary>
	/// Materials, meshes and renderers keep only what game code sets and reads back; no call here
	/// reaches a GPU. Shader.Find does not give null for an unknown name, unlike Unity, which
	/// returns null for a shader it cannot find.
	/// </summary>
	public class Shader : Object {
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		// no shader files here: every name finds a (blank) shader of that name
		public static Shader Find(string name) {
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	// property values by name; a colour never set reads white
	public class Material : Object {
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : "Material"; }
		public Material(Material source) {
			shader = source.shader; name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
		public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float f) ? f : 0; }
		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
		/// <summary>
		/// Always true and makes nothing current, while Unity's SetPass activates the pass for GL
		/// drawing and can return false.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	public class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		/// <summary>
		/// A public array field, so changing its elements changes the mesh itself, while Unity's
		/// normals property returns a copy each time.
		/// </summary>
		public Vector3[] normals = new Vector3[0];
		public Bounds bounds;

		// setting the vertices recalculates the bounds, as Unity does
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
		public int vertexCount { get { return _vertices.Length; } }
		public void RecalculateBounds() {
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(_vertices[0], Vector3.zero);
			foreach (Vector3 v in _vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component {
		[SerializeField] Mesh meshValue;
		bool instanced;
		public Mesh sharedMesh { get { return meshValue; } set { meshValue = value; instanced = false; } }
		// the first access copies the shared mesh, as Unity
		public Mesh mesh {
			// With no mesh assigned this returns null, while Unity creates a new empty mesh and
			// assigns it to the filter.
			get {
				if (!instanced && meshValue != null) {
					Mesh m = meshValue;
					meshValue = new Mesh { name = m.name + " Instance", vertices = m.vertices, normals = (Vector3[])m.normals.Clone(), bounds = m.bounds };
				}
				instanced = true;
				return meshValue;
			}
			set { meshValue = value; instanced = true; }
		}
	}

	public class Renderer : Component {
		[SerializeField] bool enabledValue = true;
		[SerializeField] Material[] materialsValue = new Material[0];
		bool instanced;

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }

		public Material sharedMaterial {
			get { return materialsValue.Length > 0 ? materialsValue[0] : null; }
			set { SetFirst(value); instanced = false; }
		}
		public Material[] sharedMaterials {
			get { return (Material[])materialsValue.Clone(); }
			set { materialsValue = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
		}
		// the first access replaces the shared materials with copies that belong to this renderer, as Unity
		public Material material {
			get { Instance(); return sharedMaterial; }
			set { SetFirst(value); instanced = true; }
		}
		public Material[] materials {
			get { Instance(); return (Material[])materialsValue.Clone(); }
			set { materialsValue = value == null ? new Material[0] : (Material[])value.Clone(); instanced = true; }
		}
		void SetFirst(Material m) {
			if (materialsValue.Length == 0) materialsValue = new Material[1];
			else materialsValue = (Material[])materialsValue.Clone();
			materialsValue[0] = m;
		}
		void Instance() {
			if (instanced) return;
			materialsValue = materialsValue.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
			instanced = true;
		}

		// world bounds of the mesh (the MeshFilter's, else a unit cube) as a box around its corners
		public Bounds bounds {
			get {
				Bounds local = LocalBounds();
				Vector3 lo = local.min, hi = local.max;
				Bounds b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				return b;
			}
		}
		Bounds LocalBounds() {
			MeshFilter f = GetComponent<MeshFilter>();
			return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	// the points of the line are kept; nothing is drawn
	public class LineRenderer : Renderer {
		[SerializeField] Vector3[] positions = new Vector3[0];
		public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
			positions[index] = position;
		}
	}

	public class LensFlare : Behaviour {
		public float brightness = 1;
		public Color color = Color.white;
	}

	public static class RenderSettings {
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1);
	}

	// immediate-mode drawing: nothing is drawn
	public static class GL {
		public const int LINES = 1;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	// editor drawing: nothing is drawn
	public static class Gizmos {
		public static Color color = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
