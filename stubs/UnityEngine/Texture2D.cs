// Stand-in for the Unity engine (UnityEngine.Texture2D): keeps its pixels as colours, rows
// bottom-up as the engine keeps them; LoadImage decodes PNG and JPEG through StbImageSharp.
using System;
using StbImageSharp;

namespace UnityEngine
{
	/// <summary>A texture with pixels.</summary>
	public class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		private void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, pixels, pixels.Length);
		}

		public Color32[] GetPixels32()
		{
			return Array.ConvertAll(pixels, c => (Color32)c);
		}

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = colors[i];
		}

		public void Apply()
		{
		}

		public void Compress(bool highQuality)
		{
		}

		/// <summary>Decodes a PNG or JPEG image into this texture, resizing it; false when undecodable.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			return true;
		}
	}
}
