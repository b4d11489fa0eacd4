// Stand-in for Unity's rendering (renderers, Material, Mesh, MeshFilter, Camera, textures, Sprite, GUI, Canvas, CanvasGroup): not Unity's code.
// Nothing is drawn; every part keeps the values the code sets and reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Material : Object {
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		/// <summary>
		/// Unity has no parameterless Material constructor: a material there is built from a Shader
		/// or copied from another Material. Here it starts with no properties.
		/// </summary>
		public Material() { }
		public Material(Material source) {
			name = source.name;
			foreach (var p in source.vectors) vectors[p.Key] = p.Value;
			foreach (var p in source.floats) floats[p.Key] = p.Value;
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Color GetColor(string n) { Vector4 v; return vectors.TryGetValue(n, out v) ? (Color)v : Color.white; }
		public void SetColor(string n, Color c) { vectors[n] = c; }
		public Vector4 GetVector(string n) { Vector4 v; vectors.TryGetValue(n, out v); return v; }
		public void SetVector(string n, Vector4 v) { vectors[n] = v; }
		public float GetFloat(string n) { float f; floats.TryGetValue(n, out f); return f; }
		public void SetFloat(string n, float f) { floats[n] = f; }
		public Vector2 GetTextureOffset(string n) { Vector4 v; return vectors.TryGetValue(n + "_ST", out v) ? new Vector2(v.z, v.w) : Vector2.zero; }
		public void SetTextureOffset(string n, Vector2 o) { Vector2 s = GetTextureScale(n); vectors[n + "_ST"] = new Vector4(s.x, s.y, o.x, o.y); }
		public Vector2 GetTextureScale(string n) { Vector4 v; return vectors.TryGetValue(n + "_ST", out v) ? new Vector2(v.x, v.y) : new Vector2(1f, 1f); }
		public void SetTextureScale(string n, Vector2 s) { Vector2 o = GetTextureOffset(n); vectors[n + "_ST"] = new Vector4(s.x, s.y, o.x, o.y); }
	}

	public class Mesh : Object {
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }
	}

	public class Renderer : Component {
		public bool enabled = true, receiveShadows = true;
		Material[] shared = new Material[0];
		Material[] instances;

		public Material sharedMaterial {
			get { return shared.Length > 0 ? shared[0] : null; }
			set { if (shared.Length == 0) shared = new Material[1]; else shared = (Material[])shared.Clone(); shared[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value != null ? (Material[])value.Clone() : new Material[0]; } }

		/// <summary>Unity's per-renderer copies of the materials, named "X (Instance)".</summary>
		public Material[] materials {
			get {
				if (instances == null || instances.Length != shared.Length) instances = new Material[shared.Length];
				for (int i = 0; i < shared.Length; i++)
					if (shared[i] != null && !ReferenceEquals(shared[i], instances[i])) {
						Material m = new Material(shared[i]);
						m.name = shared[i].name + " (Instance)";
						shared[i] = instances[i] = m;
					}
				return (Material[])shared.Clone();
			}
			set { sharedMaterials = value; instances = sharedMaterials; }
		}
		public Material material {
			get { Material[] m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; instances = (Material[])shared.Clone(); }
		}

		/// <summary>World bounds of the MeshFilter's mesh beside it (a point at the position without one).</summary>
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				return WorldBounds(transform, f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero));
			}
		}

		internal static Bounds WorldBounds(Transform t, Bounds local) {
			Vector3 min = local.min, max = local.max;
			Bounds b = new Bounds(t.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
			return b;
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer { }

	public class SpriteRenderer : Renderer {
		public Color color = Color.white;
	}

	public class Camera : Behaviour { }

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class RenderTexture : Texture { }

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

	/// <summary>Keeps its pixels; EncodeToPNG writes a real PNG and LoadImage reads one (8-bit RGB or RGBA).</summary>
	public class Texture2D : Texture {
		Color32[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The format only labels the texture here, and mipChain is ignored, so no mip levels are
		/// made; Unity builds them when mipChain is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width; this.height = height; this.format = format;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { if (colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: wrong number of pixels"); pixels = (Color32[])colors.Clone(); }
		/// <summary>
		/// Unity's Apply uploads the changed pixels to the GPU. Nothing is uploaded here, and
		/// GetPixels32 reads the kept array either way.
		/// </summary>
		public void Apply() { }

		/// <summary>
		/// Always writes 8-bit RGBA (colour type 6), even for an RGB24 texture, which Unity encodes
		/// without an alpha channel.
		/// </summary>
		public byte[] EncodeToPNG() {
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = height - 1; y >= 0; y--) { // PNG rows run top-down, Unity's bottom-up
					z.WriteByte(0);
					for (int x = 0; x < width; x++) { Color32 c = pixels[y * width + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
				}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			BE(ihdr, 0, width); BE(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>Reads a PNG: true and the new size and pixels when it is one Unity's loader would take, false otherwise.</summary>
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
			int w = 0, h = 0, type = 0, depth = 0, interlace = 0, p = 8;
			MemoryStream idat = new MemoryStream();
			while (p + 8 <= data.Length) {
				int len = RBE(data, p); string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				if (p + 12 + len > data.Length) return false;
				if (kind == "IHDR") { w = RBE(data, p + 8); h = RBE(data, p + 12); depth = data[p + 16]; type = data[p + 17]; interlace = data[p + 20]; }
				else if (kind == "IDAT") idat.Write(data, p + 8, len);
				p += 12 + len;
			}
			int bpp = type == 6 ? 4 : type == 2 ? 3 : 0;
			if (w <= 0 || h <= 0 || depth != 8 || bpp == 0 || interlace != 0) return false;
			byte[] rows = new byte[h * (w * bpp + 1)];
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) { int n = 0, r; while (n < rows.Length && (r = z.Read(rows, n, rows.Length - n)) > 0) n += r; }
			int stride = w * bpp;
			byte[] prev = new byte[stride], cur = new byte[stride];
			Color32[] px = new Color32[w * h];
			for (int y = 0; y < h; y++) {
				int f = rows[y * (stride + 1)];
				for (int i = 0; i < stride; i++) {
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0, v = rows[y * (stride + 1) + 1 + i];
					if (f == 1) v += a; else if (f == 2) v += b; else if (f == 3) v += (a + b) / 2;
					else if (f == 4) { int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c); v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; }
					cur[i] = (byte)v;
				}
				for (int x = 0; x < w; x++) px[(h - 1 - y) * w + x] = new Color32(cur[x * bpp], cur[x * bpp + 1], cur[x * bpp + 2], bpp == 4 ? cur[x * bpp + 3] : (byte)255);
				byte[] t = prev; prev = cur; cur = t;
			}
			width = w; height = h; pixels = px;
			return true;
		}

		static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static int RBE(byte[] b, int o) { return b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]; }
		static void Chunk(Stream s, string kind, byte[] body) {
			byte[] head = new byte[8]; BE(head, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, head, 4);
			s.Write(head, 0, 8); s.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8 + body.Length; i++) {
				crc ^= i < 8 ? head[i] : body[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			byte[] tail = new byte[4]; BE(tail, 0, (int)~crc); s.Write(tail, 0, 4);
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>
		/// The pivot argument is ignored and not kept, while Unity's Sprite stores it and exposes
		/// it as pivot.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
			if (texture == null) throw new ArgumentNullException("texture");
			if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) throw new ArgumentException("Sprite.Create: the rect lies outside the texture");
			return new Sprite { texture = texture, rect = rect, name = texture.name };
		}
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState { public Color textColor = Color.black; }

	public class GUIStyle {
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;
	}

	/// <summary>Immediate-mode GUI: nothing is drawn.</summary>
	public static class GUI {
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public class Canvas : Behaviour {
		/// <summary>Layout is not computed, so there is nothing to bring up to date.</summary>
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
		public bool interactable = true;
	}
}
