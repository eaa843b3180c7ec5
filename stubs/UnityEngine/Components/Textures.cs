// Stand-in for the Unity engine: textures. A Texture2D keeps real pixels (read, written, encoded to and
// loaded from PNG); a RenderTexture is a target nothing draws to; a MovieTexture holds its play state.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width, m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		// A texture that is not shipped: one blank pixel.
		internal Texture2D() : this(1, 1, TextureFormat.ARGB32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Reset(width, height);
		}

		void Reset(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		// Stored as the format keeps it: 8 bits a channel, no alpha for RGB24.
		Color Stored(Color c)
		{
			return new Color(Quantize(c.r), Quantize(c.g), Quantize(c.b), format == TextureFormat.RGB24 ? 1f : Quantize(c.a));
		}

		static float Quantize(float v) { return (float)Math.Round(Mathf.Clamp01(v) * 255f) / 255f; }

		// Coordinates wrap, as with the default repeat mode.
		public Color GetPixel(int x, int y)
		{
			x = ((x % m_Width) + m_Width) % m_Width;
			y = ((y % m_Height) + m_Height) % m_Height;
			return m_Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			// A coordinate outside the texture is ignored in this stub; Unity instead wraps or
			// clamps it by the texture's wrap mode.
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = Stored(color);
		}

		public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			// Only an array of exactly width*height is taken here; Unity throws only when the
			// array is shorter, as its message says.
			if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < colors.Length; ++i) m_Pixels[i] = Stored(colors[i]);
		}

		// Pixels are kept on this side only: nothing to upload.
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// Copies from the active render texture or the screen; nothing draws to either, so they are black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int y = 0; y < (int)source.height; ++y)
				for (int x = 0; x < (int)source.width; ++x)
					SetPixel(destX + x, destY + y, Color.black);
		}

		#region PNG
		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int channels = alpha ? 4 : 3;
			byte[] raw = new byte[(m_Width * channels + 1) * m_Height];
			int o = 0;
			for (int y = m_Height - 1; y >= 0; --y)
			{
				raw[o++] = 0;
				for (int x = 0; x < m_Width; ++x)
				{
					Color c = m_Pixels[y * m_Width + x];
					raw[o++] = ToByte(c.r);
					raw[o++] = ToByte(c.g);
					raw[o++] = ToByte(c.b);
					if (alpha) raw[o++] = ToByte(c.a);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, m_Width);
			WriteInt(header, 4, m_Height);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			WriteChunk(png, "IHDR", header);
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads an 8-bit, non-interlaced PNG (grey, grey-alpha, RGB, RGBA or palette) and takes its size.
		public bool LoadImage(byte[] data)
		{
			// Only PNG is read here, so JPG data, which Unity also loads, gives false. The texture
			// also keeps its format, so loading into an RGB24 texture drops alpha; Unity switches
			// a texture loaded from PNG to a 32-bit format with alpha.
			if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return false;
			int w = 0, h = 0, colorType = 0;
			byte[] palette = null, transparency = null;
			MemoryStream idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length;)
			{
				int length = ReadInt(data, p);
				string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				int start = p + 8;
				if (start + length > data.Length) return false;
				if (type == "IHDR")
				{
					w = ReadInt(data, start);
					h = ReadInt(data, start + 4);
					colorType = data[start + 9];
					if (data[start + 8] != 8 || data[start + 12] != 0) return false;
				}
				else if (type == "PLTE") palette = Slice(data, start, length);
				else if (type == "tRNS") transparency = Slice(data, start, length);
				else if (type == "IDAT") idat.Write(data, start, length);
				else if (type == "IEND") break;
				p = start + length + 4;
			}
			int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : -1;
			if (w <= 0 || h <= 0 || channels < 0 || (colorType == 3 && palette == null)) return false;
			byte[] raw;
			try
			{
				MemoryStream output = new MemoryStream();
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(output);
				raw = output.ToArray();
			}
			catch (InvalidDataException) { return false; }
			int stride = w * channels;
			if (raw.Length < (stride + 1) * h) return false;
			byte[] previous = new byte[stride], line = new byte[stride];
			Reset(w, h);
			for (int y = 0; y < h; ++y)
			{
				int filter = raw[y * (stride + 1)];
				Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
				Unfilter(filter, line, previous, channels);
				for (int x = 0; x < w; ++x)
				{
					int i = x * channels;
					Color c;
					if (colorType == 0) c = Gray(line[i], 255);
					else if (colorType == 4) c = Gray(line[i], line[i + 1]);
					else if (colorType == 2) c = new Color(line[i] / 255f, line[i + 1] / 255f, line[i + 2] / 255f, 1f);
					else if (colorType == 6) c = new Color(line[i] / 255f, line[i + 1] / 255f, line[i + 2] / 255f, line[i + 3] / 255f);
					else
					{
						int k = line[i];
						byte a = transparency != null && k < transparency.Length ? transparency[k] : (byte)255;
						c = new Color(palette[k * 3] / 255f, palette[k * 3 + 1] / 255f, palette[k * 3 + 2] / 255f, a / 255f);
					}
					m_Pixels[(h - 1 - y) * w + x] = Stored(c);
				}
				byte[] swap = previous; previous = line; line = swap;
			}
			return true;
		}

		static void Unfilter(int filter, byte[] line, byte[] previous, int bpp)
		{
			for (int i = 0; i < line.Length; ++i)
			{
				int left = i >= bpp ? line[i - bpp] : 0, up = previous[i], upLeft = i >= bpp ? previous[i - bpp] : 0;
				int add = 0;
				if (filter == 1) add = left;
				else if (filter == 2) add = up;
				else if (filter == 3) add = (left + up) / 2;
				else if (filter == 4)
				{
					int pa = Math.Abs(up - upLeft), pb = Math.Abs(left - upLeft), pc = Math.Abs(left + up - 2 * upLeft);
					add = pa <= pb && pa <= pc ? left : pb <= pc ? up : upLeft;
				}
				line[i] = (byte)(line[i] + add);
			}
		}

		static Color Gray(byte v, byte a) { return new Color(v / 255f, v / 255f, v / 255f, a / 255f); }
		static byte ToByte(float v) { return (byte)Math.Round(Mathf.Clamp01(v) * 255f); }
		static byte[] Slice(byte[] data, int start, int length) { byte[] s = new byte[length]; Array.Copy(data, start, s, 0, length); return s; }
		static int ReadInt(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }
		static void WriteInt(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteInt(head, 0, data.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			byte[] crcInput = new byte[4 + data.Length];
			Array.Copy(head, 4, crcInput, 0, 4);
			Array.Copy(data, 0, crcInput, 4, data.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc32.Compute(crcInput));
			s.Write(crc, 0, 4);
		}
		#endregion
	}

	public class RenderTexture : Texture
	{
		// The texture that ReadPixels reads from; null for the screen.
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}
	}

	public class MovieTexture : Texture
	{
		bool m_Playing;
		float m_StartTime;

		public AudioClip audioClip { get; set; }
		public bool loop { get; set; }
		// Length in seconds: the sound track's, as no picture stream is held.
		public float duration { get { return audioClip != null ? audioClip.length : 0f; } }

		// Plays until stopped or, unless looping, until its length has passed.
		public bool isPlaying { get { return m_Playing && (loop || Time.realtimeSinceStartup - m_StartTime < duration); } }

		public void Play()
		{
			if (!isPlaying) m_StartTime = Time.realtimeSinceStartup;
			m_Playing = true;
		}

		public void Stop() { m_Playing = false; }
	}

	// The CRC-32 used by PNG and by Animator.StringToHash.
	internal static class Crc32
	{
		static readonly uint[] s_Table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; ++n)
			{
				uint c = n;
				for (int k = 0; k < 8; ++k) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		public static uint Compute(byte[] data)
		{
			uint c = 0xFFFFFFFFu;
			foreach (byte b in data) c = s_Table[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFFu;
		}
	}
}
