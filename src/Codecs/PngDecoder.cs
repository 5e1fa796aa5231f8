/*
 * Decodes a single PNG image into a Texture2D through the Pngcs reader. Initialize opens the
 * reader on the stream and records a message on failure. DecodeToTexture reads every row, expands
 * packed or palette samples, normalizes each channel to 0..1 and writes the row flipped
 * vertically, because PNG rows run top-down and texture rows bottom-up. The texture must be at
 * least the image's size.
 */
using UnityEngine;
using System;
using System.IO;
using Hjg.Pngcs;

namespace SolveTo.Codecs
{
	internal class PngDecoder : IContentDecoder
	{
		// PNG decoder utilizes Pngcs.
		protected PngReader reader;

		private string errorMessage = "";

		public int Width
		{
			get
			{
				return reader.ImgInfo.Cols;
			}
		}

		public int Height
		{
			get
			{
				return reader.ImgInfo.Rows;
			}
		}

		public bool HasAnimation
		{
			get
			{
				return false;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}

		/// <summary>
		/// Reader construction reads the header, so Width and Height are valid only after this
		/// returns true.
		/// </summary>
		public bool Initialize(Stream s)
		{
			try
			{
				reader = new PngReader(s);
			}
			catch(Exception ex)
			{
				errorMessage = "Error reading PNG: " + ex.Message;
				return false;
			}
			return true;
		}

		public int DecodeToTexture(Texture2D tex)
		{
			ImageInfo imgInfo = reader.ImgInfo;
			Hjg.Pngcs.Chunks.PngChunkPLTE plte = reader.GetMetadata().GetPLTE();
			Hjg.Pngcs.Chunks.PngChunkTRNS trns = reader.GetMetadata().GetTRNS();
			Color[] pixels = tex.GetPixels();
			int[] buf = null;

			for (int i = 0; i < Height; ++i)
			{
				ImageLine scanline = reader.ReadRowInt(i);
				if (imgInfo.Packed)
					scanline = scanline.unpackToNewImageLine();

				// Palette rows are expanded to RGB or RGBA integers of 0..255, with transparency
				// from the tRNS chunk when present.
				if (imgInfo.Indexed)
					buf = ImageLineHelper.Palette2rgb (scanline, plte, trns, buf);

				for (int j = 0; j < Width; ++j)
				{
					// Every component of c is overwritten below, so the value read here does not
					// affect the result.
					Color c = pixels [ i * tex.width + j ];

					if (imgInfo.Indexed)
					{
						// The expanded buffer's width per pixel gives the channel count, 3 for RGB
						// and 4 with alpha.
						int channels = buf.Length / Width;
						if (channels == 1 || channels == 2)
						{
							c.r = (float)buf[j * channels] / 255;
							c.g = (float)buf[j * channels] / 255;
							c.b = (float)buf[j * channels] / 255;
						}
						else
						{
							c.r = (float)buf[j * channels] / 255;
							c.g = (float)buf[j * channels + 1] / 255;
							c.b = (float)buf[j * channels + 2] / 255;
						}
						if (channels == 2 || channels == 4)
							c.a = (float)buf[j * channels + channels - 1] / 255;
						else
							c.a = 1.0f;
					}
					else
					{
						if (imgInfo.Channels == 1 || imgInfo.Channels == 2)
						{
							// Samples are divided by the largest value for the bit depth, 255 for
							// 8 bits and 65535 for 16, and grey is copied into all three colour
							// channels.
							c.r = (float)scanline.Scanline[j * imgInfo.Channels] / ((1 << imgInfo.BitDepth) - 1);
							c.g = (float)scanline.Scanline[j * imgInfo.Channels] / ((1 << imgInfo.BitDepth) - 1);
							c.b = (float)scanline.Scanline[j * imgInfo.Channels] / ((1 << imgInfo.BitDepth) - 1);
						}
						else
						{
							c.r = (float)scanline.Scanline[j * imgInfo.Channels] / ((1 << imgInfo.BitDepth) - 1);
							c.g = (float)scanline.Scanline[j * imgInfo.Channels + 1] / ((1 << imgInfo.BitDepth) - 1);
							c.b = (float)scanline.Scanline[j * imgInfo.Channels + 2] / ((1 << imgInfo.BitDepth) - 1);
						}
						if (imgInfo.Alpha)
							c.a = (float)scanline.Scanline[j * imgInfo.Channels + imgInfo.Channels - 1] / ((1 << imgInfo.BitDepth) - 1);
						else
							c.a = 1.0f;
					}

					// Row i of the PNG lands on texture row Height-1-i; in a 100-row image, row 0
					// becomes row 99.
					pixels[(Height - 1 - i) * tex.width + j] = c;
				}
			}

			tex.SetPixels(pixels);

			// -1 tells the caller there are no further frames.
			return -1; // No animations with PNG
		}
	}
}
