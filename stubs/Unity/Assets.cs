// Stand-in for Unity (UnityEngine): textures (real PNG encoding, image sizes read from PNG/JPEG headers), text assets, materials, fonts, meshes, audio, animation, asset bundles
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public class Texture : Object
	{
		internal int w, h;

		public virtual int width {
			get { return w; }
			set { w = value; }
		}

		public virtual int height {
			get { return h; }
			set { h = value; }
		}

		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		/// The image file it was loaded from (LoadImage), kept as is.
		byte[] encoded;
		bool encodedIsPng;
		/// Pixels, made only when the code writes or reads them (bottom row first, as in Unity).
		Color[] pixels;

		public TextureFormat format;

		public Texture2D (int width, int height) : this (width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D (int width, int height, TextureFormat format, bool mipmap)
		{
			w = width;
			h = height;
			this.format = format;
			name = "";
		}

		public static Texture2D CreateExternalTexture (int width, int height, TextureFormat format, bool mipmap, bool linear, IntPtr nativeTex)
		{
			return new Texture2D (width, height, format, mipmap);
		}

		public void UpdateExternalTexture (IntPtr nativeTex)
		{
		}

		/// Keeps the bytes and takes the size from the PNG or JPEG header; false (and unchanged) when it is neither.
		public bool LoadImage (byte[] data)
		{
			int width, height;
			bool png;
			if (!ImageSize (data, out width, out height, out png)) {
				return false;
			}
			w = width;
			h = height;
			encoded = data;
			encodedIsPng = png;
			pixels = null;
			return true;
		}

		public void LoadRawTextureData (byte[] data)
		{
		}

		internal static bool ImageSize (byte[] d, out int width, out int height, out bool png)
		{
			width = height = 0;
			png = false;
			if (d == null) {
				return false;
			}
			if (d.Length >= 24 && d [0] == 0x89 && d [1] == 'P' && d [2] == 'N' && d [3] == 'G' && Encoding.ASCII.GetString (d, 12, 4) == "IHDR") {
				width = BigEndian (d, 16);
				height = BigEndian (d, 20);
				png = true;
				return width > 0 && height > 0;
			}
			if (d.Length < 4 || d [0] != 0xFF || d [1] != 0xD8) {
				return false;
			}
			int i = 2;
			while (i + 9 < d.Length) {
				if (d [i] != 0xFF) {
					return false;
				}
				byte marker = d [i + 1];
				if (marker == 0xFF) {
					i++;
					continue;
				}
				int len = (d [i + 2] << 8) | d [i + 3];
				if (marker == 0xC0 || marker == 0xC1 || marker == 0xC2) {
					height = (d [i + 5] << 8) | d [i + 6];
					width = (d [i + 7] << 8) | d [i + 8];
					return width > 0 && height > 0;
				}
				if (marker == 0xD9 || marker == 0xDA) {
					return false;
				}
				i += 2 + len;
			}
			return false;
		}

		static int BigEndian (byte[] d, int at)
		{
			return (d [at] << 24) | (d [at + 1] << 16) | (d [at + 2] << 8) | d [at + 3];
		}

		Color[] Pixels {
			get {
				if (pixels == null || pixels.Length != w * h) {
					pixels = new Color[w * h];
					for (int i = 0; i < pixels.Length; i++) {
						pixels [i] = Color.white;
					}
				}
				return pixels;
			}
		}

		Color GetPixel (int x, int y)
		{
			x = Mathf.Clamp (x, 0, w - 1);
			y = Mathf.Clamp (y, 0, h - 1);
			return Pixels [y * w + x];
		}

		void SetPixel (int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < w && y < h) {
				Pixels [y * w + x] = c;
				encoded = null;
			}
		}

		public Color[] GetPixels (int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) {
				for (int i = 0; i < blockWidth; i++) {
					block [j * blockWidth + i] = GetPixel (x + i, y + j);
				}
			}
			return block;
		}

		public void SetPixels (Color[] colors)
		{
			for (int j = 0; j < h; j++) {
				for (int i = 0; i < w; i++) {
					SetPixel (i, j, colors [j * w + i]);
				}
			}
		}

		/// Reads from the screen or RenderTexture.active: nothing is drawn, so the pixels are left as they are.
		public void ReadPixels (Rect source, int destX, int destY)
		{
			encoded = null;
		}

		public void Apply ()
		{
		}

		/// A real PNG: the loaded PNG file itself, else the pixels (white where nothing was written).
		public byte[] EncodeToPNG ()
		{
			if (encoded != null && encodedIsPng) {
				return encoded;
			}
			return Png.Encode (w, h, pixels != null && pixels.Length == w * h ? pixels : null);
		}
	}

	/// Writes PNG files (8-bit RGBA, zlib-compressed, with CRCs).
	static class Png
	{
		static uint[] crcTable;

		public static byte[] Encode (int width, int height, Color[] pixels)
		{
			width = Math.Max (width, 1);
			height = Math.Max (height, 1);
			var raw = new byte[(width * 4 + 1) * height];
			int k = 0;
			for (int y = height - 1; y >= 0; y--) {
				raw [k++] = 0;
				for (int x = 0; x < width; x++) {
					Color c = pixels == null ? Color.white : pixels [y * width + x];
					raw [k++] = Byte (c.r);
					raw [k++] = Byte (c.g);
					raw [k++] = Byte (c.b);
					raw [k++] = Byte (c.a);
				}
			}
			var z = new MemoryStream ();
			using (var zs = new ZLibStream (z, CompressionLevel.Fastest, true)) {
				zs.Write (raw, 0, raw.Length);
			}
			var png = new MemoryStream ();
			png.Write (new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			var ihdr = new byte[13];
			Put (ihdr, 0, (uint)width);
			Put (ihdr, 4, (uint)height);
			ihdr [8] = 8;
			ihdr [9] = 6;
			Chunk (png, "IHDR", ihdr);
			Chunk (png, "IDAT", z.ToArray ());
			Chunk (png, "IEND", new byte[0]);
			return png.ToArray ();
		}

		static byte Byte (float f)
		{
			return (byte)Math.Round (Mathf.Clamp01 (f) * 255f);
		}

		static void Put (byte[] b, int at, uint v)
		{
			b [at] = (byte)(v >> 24);
			b [at + 1] = (byte)(v >> 16);
			b [at + 2] = (byte)(v >> 8);
			b [at + 3] = (byte)v;
		}

		static void Chunk (Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			Put (head, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes (type, 0, 4, head, 4);
			s.Write (head, 0, 8);
			s.Write (data, 0, data.Length);
			uint crc = Crc (Crc (0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
			var tail = new byte[4];
			Put (tail, 0, crc);
			s.Write (tail, 0, 4);
		}

		static uint Crc (uint crc, byte[] b, int from, int count)
		{
			if (crcTable == null) {
				var t = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int i = 0; i < 8; i++) {
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					t [n] = c;
				}
				crcTable = t;
			}
			for (int i = from; i < from + count; i++) {
				crc = crcTable [(crc ^ b [i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture (int width, int height, int depth)
		{
			w = width;
			h = height;
		}

		public void Release ()
		{
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset (byte[] bytes)
		{
			data = bytes;
		}

		public string text {
			get { return Encoding.UTF8.GetString (data).TrimStart ('\uFEFF'); }
		}

		public byte[] bytes {
			get { return data; }
		}

		public override string ToString ()
		{
			return text;
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public void SetFloat (string property, float value)
		{
		}

		public void SetTexture (string property, Texture value)
		{
			if (property == "_MainTex") {
				mainTexture = value;
			}
		}
	}

	public class Font : Object
	{
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;

		public void RecalculateNormals ()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material ();
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public enum AudioType
	{
		UNKNOWN = 0,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20
	}

	public class AudioClip : Object
	{
		internal float[] data = new float[0];
		internal byte[] file;
		int sampleCount;
		int freq = 44100;
		int chans = 1;
		float seconds;

		public float length {
			get { return seconds; }
		}

		public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			var clip = new AudioClip ();
			clip.name = name;
			clip.sampleCount = lengthSamples;
			clip.chans = channels;
			clip.freq = frequency;
			clip.seconds = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			clip.data = new float[lengthSamples * channels];
			return clip;
		}

		/// A clip of an audio file: the length comes from a WAV header, or from an MPEG file's size at 128 kbit/s.
		internal static AudioClip FromFile (byte[] bytes, AudioType type)
		{
			var clip = new AudioClip ();
			clip.file = bytes;
			if (bytes.Length > 44 && Encoding.ASCII.GetString (bytes, 0, 4) == "RIFF") {
				int rate = BitConverter.ToInt32 (bytes, 28);
				clip.seconds = rate > 0 ? (bytes.Length - 44) / (float)rate : 0f;
			} else {
				clip.seconds = bytes.Length / 16000f;
			}
			return clip;
		}

		public bool SetData (float[] values, int offsetSamples)
		{
			Array.Copy (values, 0, data, offsetSamples, Math.Min (values.Length, data.Length - offsetSamples));
			return true;
		}

		public bool GetData (float[] values, int offsetSamples)
		{
			Array.Copy (data, offsetSamples, values, 0, Math.Min (values.Length, data.Length - offsetSamples));
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		bool playing;
		float offset;
		float startedAt;

		/// Playing from Play until the clip's length has passed (or Stop, Pause).
		public bool isPlaying {
			get { return playing && clip != null && time < clip.length; }
		}

		/// The playing position in seconds.
		public float time {
			get { return playing ? offset + Time.time - startedAt : offset; }
			set {
				offset = value;
				startedAt = Time.time;
			}
		}

		public void Play ()
		{
			playing = true;
			startedAt = Time.time;
		}

		public void Stop ()
		{
			playing = false;
			offset = 0f;
		}

		public void Pause ()
		{
			offset = time;
			playing = false;
		}
	}

	/// Plays nothing: it keeps the clip it was asked to play.
	public class Animation : Behaviour
	{
		string clipName;

		public bool isPlaying {
			get { return clipName != null; }
		}

		public bool Play (string animation)
		{
			clipName = animation;
			return true;
		}
	}

	public class AudioListener : Behaviour
	{
	}

	/// A downloaded bundle: its assets are not unpacked; each asset it is asked for is the bundle's bytes as a TextAsset.
	public class AssetBundle : Object
	{
		internal byte[] data;

		/// A file packed in the bundle (a name with an extension) is a TextAsset of the bundle's bytes; any other name is a prefab,
		/// made as Resources makes one (its app script from the player's table under "AssetBundle/<name>").
		public Object LoadAsset (string name)
		{
			if (!System.IO.Path.HasExtension (name)) {
				return Resources.Load ("AssetBundle/" + name, typeof (GameObject));
			}
			return new TextAsset (data) { name = name };
		}

		public void Unload (bool unloadAllLoadedObjects)
		{
		}
	}
}
