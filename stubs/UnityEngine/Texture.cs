// Stand-in for the Unity engine: Texture, Texture2D (a real pixel buffer), RenderTexture and TextureFormat.
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5,
	}

	public class Texture : Object
	{
		protected Texture()
		{
		}

		public virtual int width
		{
			get { return 0; }
		}

		public virtual int height
		{
			get { return 0; }
		}
	}

	// Pixels are kept row by row from the bottom row up, as the engine keeps them; image files run top down.
	public class Texture2D : Texture
	{
		int w;
		int h;
		TextureFormat textureFormat;
		Color32[] pixels;

		// An ARGB32 texture of that size, every pixel transparent black.
		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = System.Math.Max(0, width);
			h = System.Math.Max(0, height);
			textureFormat = format;
			pixels = new Color32[w * h];
			if (format == TextureFormat.RGB24)
			{
				for (int i = 0; i < pixels.Length; i++)
				{
					pixels[i].a = 255;
				}
			}
		}

		public override int width
		{
			get { return w; }
		}

		public override int height
		{
			get { return h; }
		}

		internal TextureFormat format
		{
			get { return textureFormat; }
		}

		// A copy of every pixel, bottom row first.
		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != pixels.Length)
			{
				throw new System.ArgumentException("SetPixels32: the array must hold width * height pixels.");
			}
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = Store(colors[i]);
			}
		}

		// Outside the texture nothing happens.
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= w || y >= h)
			{
				return;
			}
			pixels[y * w + x] = Store(color);
		}

		Color32 Store(Color32 c)
		{
			if (textureFormat == TextureFormat.RGB24)
			{
				c.a = 255;
			}
			return c;
		}

		// Uploads the pixels to the graphics card; there is none, and the pixels stay as they are.
		public void Apply()
		{
		}

		// Copies the source rectangle (pixels, from the bottom left) of RenderTexture.active, or of the screen when none
		// is active, to (destX, destY) of this texture. Nothing is rendered, so the screen reads back opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture target = RenderTexture.active;
			int srcW = target != null ? target.width : Screen.width;
			int srcH = target != null ? target.height : Screen.height;
			int sx0 = (int)source.x;
			int sy0 = (int)source.y;
			int rw = (int)source.width;
			int rh = (int)source.height;
			for (int y = 0; y < rh; y++)
			{
				for (int x = 0; x < rw; x++)
				{
					int sx = sx0 + x;
					int sy = sy0 + y;
					int dx = destX + x;
					int dy = destY + y;
					if (sx < 0 || sy < 0 || sx >= srcW || sy >= srcH || dx < 0 || dy < 0 || dx >= w || dy >= h)
					{
						continue;
					}
					Color32 c = target != null ? target.GetPixel(sx, sy) : new Color32(0, 0, 0, 255);
					pixels[dy * w + dx] = Store(c);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(4), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		// Quality 75, as the engine's default.
		public byte[] EncodeToJPG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(3), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 75);
				return stream.ToArray();
			}
		}

		// The pixels as RGB or RGBA bytes, top row first.
		byte[] TopDownBytes(int components)
		{
			byte[] data = new byte[w * h * components];
			int i = 0;
			for (int y = h - 1; y >= 0; y--)
			{
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[y * w + x];
					data[i++] = c.r;
					data[i++] = c.g;
					data[i++] = c.b;
					if (components == 4)
					{
						data[i++] = c.a;
					}
				}
			}
			return data;
		}

		// Replaces size and pixels with the PNG or JPEG image in data; a JPEG makes the texture RGB24, a PNG ARGB32.
		// False, and the texture unchanged, when data is no such image.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return false;
			}
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (System.Exception)
			{
				return false;
			}
			if (image == null || image.Width <= 0 || image.Height <= 0)
			{
				return false;
			}
			bool jpeg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
			w = image.Width;
			h = image.Height;
			textureFormat = jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
			pixels = new Color32[w * h];
			int i = 0;
			for (int y = h - 1; y >= 0; y--)
			{
				for (int x = 0; x < w; x++)
				{
					pixels[y * w + x] = Store(new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
					i += 4;
				}
			}
			return true;
		}
	}

	// A texture a camera renders into. Nothing is rendered: it holds transparent black.
	public class RenderTexture : Texture
	{
		int w;
		int h;

		public RenderTexture(int width, int height, int depth)
		{
			w = width;
			h = height;
		}

		// The render target that ReadPixels reads; null is the screen.
		public static RenderTexture active { get; set; }

		public override int width
		{
			get { return w; }
		}

		public override int height
		{
			get { return h; }
		}

		public bool enableRandomWrite { get; set; }

		internal Color32 GetPixel(int x, int y)
		{
			return new Color32(0, 0, 0, 0);
		}
	}
}
