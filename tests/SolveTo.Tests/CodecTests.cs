/*
 * Runs the GIF, PNG and JPEG decoders on the network's creatives and on byte-edited or truncated
 * copies of them. Each decoder is first given a stream through Initialize and then asked to
 * DecodeToTexture into a texture larger than the image. The value returned is a frame delay for
 * animated GIFs, 0 for a still GIF frame, and -1 once nothing more is to be drawn. At reads pixels
 * back in the file's top-left coordinates.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Hjg.Pngcs;
using SolveTo.Codecs;
using UnityEngine;
using Xunit;

namespace SolveTo.Tests
{
	/// <summary>The decoders on the ad network's creatives; (x, y) are from the file's top left.</summary>
	public class CodecTests
	{
		private static readonly Color32 Red = new Color32(255, 0, 0, 255);
		private static readonly Color32 Blue = new Color32(0, 0, 255, 255);
		private static readonly Color32 Green = new Color32(0, 255, 0, 255);
		private static readonly Color32 Yellow = new Color32(255, 255, 0, 255);

		/// <summary>
		/// The image's top row lands at texture row height-1, counting from the bottom. For
		/// example, with height 50 and width 512, point (100, 0) is index 49*512+100 = 25188.
		/// </summary>
		private static Color32 At(Texture2D tex, int height, int x, int y)
		{
			return tex.GetPixels32()[(height - 1 - y) * tex.width + x];
		}

		private static T Init<T>(string file) where T : IContentDecoder, new()
		{
			T decoder = new T();
			Assert.True(decoder.Initialize(new MemoryStream(Game.Creative(file))));
			return decoder;
		}

		[Fact]
		public void AnimatedGifDecodesEachFrameWithItsDelayAndLoops()
		{
			GifDecoder gif = Init<GifDecoder>("animated_320x50.gif");
			Assert.Equal((320, 50), (gif.Width, gif.Height));
			Assert.True(gif.HasAnimation);
			Texture2D tex = new Texture2D(512, 64);

			// Each call draws the next frame and returns its delay: 200, then 400, and then the
			// loop starts again with the first frame.
			Assert.Equal(200, gif.DecodeToTexture(tex));
			Assert.Equal(Red, At(tex, 50, 100, 0));
			Assert.Equal(Blue, At(tex, 50, 300, 49));

			Assert.Equal(400, gif.DecodeToTexture(tex));
			Assert.Equal(Green, At(tex, 50, 100, 0));
			Assert.Equal(Yellow, At(tex, 50, 300, 49));

			Assert.Equal(200, gif.DecodeToTexture(tex));
			Assert.Equal(Red, At(tex, 50, 100, 0));
			Assert.Equal(Blue, At(tex, 50, 300, 49));
			Assert.Equal(Green, At(tex, 50, 10, 5));
		}

		[Fact]
		public void InterlacedGifHasItsRowsInOrderAndEndsAfterItsLoop()
		{
			GifDecoder gif = Init<GifDecoder>("interlaced_32x16.gif");
			Texture2D tex = new Texture2D(32, 16);

			Assert.Equal(0, gif.DecodeToTexture(tex));
			// Row y must be grey y*17, from 0 at the top to 255 at row 15, so the interlaced
			// passes have to end up in their proper rows.
			for (int y = 0; y < 16; y++)
				Assert.Equal(new Color32((byte)(y * 17), (byte)(y * 17), (byte)(y * 17), 255), At(tex, 16, 5, y));
			Assert.Equal(-1, gif.DecodeToTexture(tex));
			Assert.Equal(-1, gif.DecodeToTexture(tex));
		}

		/// <summary>Decodes on another thread and fails the test if that does not end within five seconds.</summary>
		private static Task<int> Decode(GifDecoder gif, Texture2D tex)
		{
			Task<int> decode = Task.Run(() => gif.DecodeToTexture(tex));
			// Waiting on the continuation rather than the decode itself returns true when the
			// decode ends, whether or not it faults, so a fault does not throw here.
			Assert.True(decode.ContinueWith(t => { }).Wait(5000), "the decode hangs");
			return decode;
		}

		private static GifDecoder Gif(byte[] file, int length)
		{
			GifDecoder gif = new GifDecoder();
			// Only the first length bytes are readable, which gives a truncated file.
			Assert.True(gif.Initialize(new MemoryStream(file, 0, length)));
			return gif;
		}

		[Fact]
		public void GifTruncatedInsideImageDataFailsInsteadOfHanging()
		{
			Assert.True(Decode(Gif(Game.Creative("animated_320x50.gif"), 0x60), new Texture2D(512, 64)).IsFaulted);
		}

		[Fact]
		public async Task GifTruncatedAmidExtensionsEndsTheCallInsteadOfHanging()
		{
			Assert.Equal(0, await Decode(Gif(Game.Creative("animated_320x50.gif"), 0x21), new Texture2D(512, 64)));
		}

		[Fact]
		public void GifFirstFrameRestoringToPreviousLetsTheSecondFrameDraw()
		{
			byte[] file = Game.Creative("animated_320x50.gif");
			// In the GIF graphic control byte, 0x0D is binary 1101: bits 2 to 4 give disposal 3,
			// and the low bit sets the transparency flag. 0x09 below gives disposal 2 in the same
			// way.
			file[0x1C] = 0x0D; // first frame's disposal: restore to previous
			GifDecoder gif = Gif(file, file.Length);
			Texture2D tex = new Texture2D(512, 64);
			Assert.Equal(200, gif.DecodeToTexture(tex));
			Assert.Equal(400, gif.DecodeToTexture(tex));
			Assert.Equal(Green, At(tex, 50, 100, 0));
			Assert.Equal(Yellow, At(tex, 50, 300, 49));
		}

		[Fact]
		public void GifClearsThePreviousFramesAreaToTheBackground()
		{
			byte[] file = Game.Creative("animated_320x50.gif");
			file[0x1C] = 0x09; // first frame's disposal: clear to background
			file[0x19A] = 25; // second frame: the top half only
			GifDecoder gif = Gif(file, file.Length);
			Texture2D tex = new Texture2D(512, 64);
			gif.DecodeToTexture(tex);
			gif.DecodeToTexture(tex);
			Assert.Equal(Green, At(tex, 50, 100, 0));
			// Row 49 lies outside the shortened second frame, so it keeps what the first frame's
			// disposal left there instead of the first frame's blue.
			Assert.Equal(Red, At(tex, 50, 300, 49));
		}

		[Fact]
		public void GifWithAnotherApplicationExtensionStillEndsAfterItsLoop()
		{
			byte[] file = Game.Creative("interlaced_32x16.gif");
			byte[] xmp = Encoding.Latin1.GetBytes("!\u00FF\u000BXMP DataXMP\u0001\0\0"); // before and after the control extension
			// The inserted block is an application extension with an 11-byte identifier and one
			// one-byte sub-block. It is placed before and after the 8 bytes starting at 0x3D, the
			// length of a graphic control extension.
			byte[] withXmp = file.Take(0x3D).Concat(xmp).Concat(file.Skip(0x3D).Take(8)).Concat(xmp).Concat(file.Skip(0x45)).ToArray();
			GifDecoder gif = Gif(withXmp, withXmp.Length);
			Texture2D tex = new Texture2D(32, 16);
			Assert.Equal(0, gif.DecodeToTexture(tex));
			Assert.Equal(-1, gif.DecodeToTexture(tex));
		}

		[Fact]
		public void PngDecoderPlacesIndexedAndTruecolourPixelsBottomUp()
		{
			Texture2D tex = new Texture2D(512, 64);
			Assert.Equal(-1, Init<PngDecoder>("indexed_320x50.png").DecodeToTexture(tex));
			Assert.Equal(Yellow, At(tex, 50, 5, 5));
			Assert.Equal(Red, At(tex, 50, 100, 0));
			Assert.Equal(Blue, At(tex, 50, 300, 49));
			Assert.Equal(0, At(tex, 50, 100, 25).a);
			Assert.Equal(0, At(tex, 50, 300, 25).a);

			tex = new Texture2D(512, 256);
			Init<PngDecoder>("rgba_300x250.png").DecodeToTexture(tex);
			Assert.Equal(Red, At(tex, 250, 250, 0));
			Assert.Equal(Blue, At(tex, 250, 250, 249));
			Assert.Equal(new Color32(0, 255, 0, 128), At(tex, 250, 150, 120));
			Assert.Equal(0, At(tex, 250, 5, 5).a);
		}

		[Fact]
		public void PngPaletteOfTwoBitIndicesKeepsItsColours()
		{
			MemoryStream file = new MemoryStream();
			// Two columns, one row, bit depth 2, no alpha, not grayscale, indexed. Both indices
			// therefore share one byte and must be unpacked by the decoder.
			PngWriter writer = new PngWriter(file, new ImageInfo(2, 1, 2, false, false, true));
			Hjg.Pngcs.Chunks.PngChunkPLTE palette = writer.GetMetadata().CreatePLTEChunk();
			palette.SetNentries(3);
			palette.SetEntry(1, 0, 128, 255);
			palette.SetEntry(2, 64, 32, 16);
			writer.SetUseUnPackedMode(true);
			writer.WriteRowInt(new[] { 1, 2 }, 0);
			writer.End();

			PngDecoder png = new PngDecoder();
			Assert.True(png.Initialize(new MemoryStream(file.ToArray())));
			Texture2D tex = new Texture2D(2, 1);
			png.DecodeToTexture(tex);
			Assert.Equal(new Color32(0, 128, 255, 255), At(tex, 1, 0, 0));
			Assert.Equal(new Color32(64, 32, 16, 255), At(tex, 1, 1, 0));
		}

		[Fact]
		public void JpgDecoderCopiesThePhotoBottomUp()
		{
			JpgDecoder jpg = Init<JpgDecoder>("photo_300x250.jpg");
			Assert.Equal((300, 250), (jpg.Width, jpg.Height));
			Texture2D tex = new Texture2D(512, 256);

			Assert.Equal(-1, jpg.DecodeToTexture(tex));
			foreach ((int x, int y, Color32 expected) in new[] { (250, 10, Red), (150, 100, Red), (150, 240, Blue), (30, 30, Yellow) })
			{
				Color32 c = At(tex, 250, x, y);
				// JPEG is lossy, so the summed channel difference only has to stay under 60.
				Assert.True(System.Math.Abs(c.r - expected.r) + System.Math.Abs(c.g - expected.g) + System.Math.Abs(c.b - expected.b) < 60, x + "," + y + ": " + c);
			}
		}

		[Fact]
		public void FactoryPicksTheDecoderForTheContentType()
		{
			AdContent.AdContentType type;
			Assert.IsType<JpgDecoder>(DecoderFactory.CreateDecoder("image/jpeg", out type));
			Assert.Equal(AdContent.AdContentType.JPG, type);
			Assert.IsType<PngDecoder>(DecoderFactory.CreateDecoder("image/png", out type));
			Assert.Equal(AdContent.AdContentType.PNG, type);
			Assert.IsType<GifDecoder>(DecoderFactory.CreateDecoder("image/gif", out type));
			Assert.Equal(AdContent.AdContentType.GIF, type);
			// A known content type without a decoder still reports its type through the out
			// parameter.
			Assert.Null(DecoderFactory.CreateDecoder("audio/ogg", out type));
			Assert.Equal(AdContent.AdContentType.OGG, type);
			Assert.Null(DecoderFactory.CreateDecoder("application/octet-stream", out type));
			Assert.Equal(AdContent.AdContentType.UNKOWN, type);
		}

		[Fact]
		public void DecodersRejectBytesOfAnotherFormat()
		{
			byte[] ogg = Game.Creative("video_320x50.ogg");
			Assert.False(new GifDecoder().Initialize(new MemoryStream(ogg)));
			Assert.False(new JpgDecoder().Initialize(new MemoryStream(ogg)));
			PngDecoder png = new PngDecoder();
			Assert.False(png.Initialize(new MemoryStream(ogg)));
			Assert.StartsWith("Error reading PNG: ", png.ErrorMessage);
		}
	}
}
