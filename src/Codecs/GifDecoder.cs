/*
 * Decodes a GIF stream one frame per call into a Texture2D. Initialize must run first: it checks
 * the header, reads the screen descriptor and global palette, scans the leading extensions for a
 * NETSCAPE loop count, and records where the first frame's blocks begin so later loops can seek
 * back there, so the stream must be seekable. Each DecodeToTexture call reads extensions up to one
 * image descriptor, LZW-decodes the frame's palette indices and paints them over the texture after
 * applying the previous frame's disposal. It returns the frame delay in milliseconds, 0 when no
 * image block was found, or -1 when playback has ended. Stream position, loop counters, disposal
 * method and saved images persist between calls.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace SolveTo.Codecs
{
	// GIF specification: http://edn.embarcadero.com/article/29998

	internal class GifDecoder : IContentDecoder
	{
		private Stream stream;
		private Header header;
		private LogicalScreenDescriptor screen;
		/// <summary>
		/// -1 means no NETSCAPE block and no graphic control extension was seen before the first
		/// frame; 0, taken from a NETSCAPE count of 0, never satisfies the end test, so playback
		/// restarts forever.
		/// </summary>
		private int loops;
		private int currentLoop;
		/// <summary>
		/// Stream offset of the block introducer that starts the first frame, the seek target for
		/// every new loop.
		/// </summary>
		private long firstFramePosition;
		private bool eof;

		private Color32[] globalColorTable;
		/// <summary>
		/// Disposal read from the most recent graphic control extension; it starts as
		/// ClearToBackground, so the first frame clears its own area.
		/// </summary>
		private DisposalMethods disposalMethod;
		/// <summary>
		/// Snapshot restored by the PreviousImage disposal.
		/// </summary>
		private Color32[] previousImage;
		/// <summary>
		/// Header of the last frame drawn, whose area the next frame's disposal affects.
		/// </summary>
		private ImageHeader? previousFrame;

		private string errorMessage = "";

		public int Width
		{
			get
			{
				return screen.logicalScreenWidth;
			}
		}

		public int Height
		{
			get
			{
				return screen.logicalScreenHeight;
			}
		}

		public bool HasAnimation
		{
			get
			{
				return loops >= 0;
			}
		}

		public int Loops
		{
			get
			{
				return loops;
			}
		}

		public string ErrorMessage
		{
			get
			{
				return errorMessage;
			}
		}

		public bool Initialize(Stream s)
		{
			try
			{
				stream = s;
				loops = -1;
				currentLoop = 1;
				eof = false;
				disposalMethod = DisposalMethods.ClearToBackground;

				// Decode gif header
				header = new Header(stream);
				// Only the signature and the three listed version strings are accepted; anything
				// else fails without touching the rest of the stream.
				if (header.signature != "GIF" || 
					(header.version != "87a" && 
					 header.version != "89a" &&
					 header.version != "89b"))
				{
					errorMessage = "Error reading GIF: not a GIF file";
					return false;
				}

				// Decode logical screen descriptor
				screen = new LogicalScreenDescriptor(stream);

				// Read global color table
				if (screen.HasGlobalColorTable ())
				{
					globalColorTable = new Color32[screen.GlobalColorTableSize()];
					// Each palette entry is three bytes, red, green then blue, made fully opaque.
					for (int i = 0; i < screen.GlobalColorTableSize(); ++i)
					{
						globalColorTable[i] = new Color32((byte)stream.ReadByte(), (byte)stream.ReadByte(), (byte)stream.ReadByte(), 255);
					}
				}

				// Skip to first graphic control extension, parsing NETSCAPE extension
				BlockTypes blockType = (BlockTypes)stream.ReadByte();
				// The position is recorded after each introducer byte is read, so it sits one past
				// that byte until the backup below.
				firstFramePosition = stream.Position;
				while (blockType == BlockTypes.Extension)
				{
					BlockTypes label = (BlockTypes)stream.ReadByte();
					if (label == BlockTypes.ApplicationExtension)
					{
						ApplicationExtension extension = new ApplicationExtension(stream);
						// The extension object is built partly just to consume its bytes; only a
						// NETSCAPE identifier changes the loop count.
						if (extension.identifier == "NETSCAPE")
							loops = extension.numIterations;
					}
					else if (label == BlockTypes.CommentExtension)
					{
						CommentExtension extension = new CommentExtension(stream);
					}
					else if (label == BlockTypes.GraphicControlExtension)
					{
						// Reaching the first frame's control block without a loop count yields a
						// single pass; the break leaves the position just after this block's 0x21
						// introducer.
						if (loops == -1)
							loops = 1;
						break;
					}

					blockType = (BlockTypes)stream.ReadByte();
					firstFramePosition = stream.Position;
				}

				// Prepare for the first frame read
				firstFramePosition -= 1; // Back up before extension data
				stream.Seek(firstFramePosition, SeekOrigin.Begin);
			}
			catch(Exception ex)
			{
				errorMessage = "Error reading GIF: " + ex.Message;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Calls after the last loop keep returning -1 without reading.
		/// </summary>
		public int DecodeToTexture(Texture2D tex)
		{
			// Stop once the last loop has been played
			if (eof && loops > 0 && currentLoop == loops)
				return -1;

			// Read block type
			BlockTypes blockType = (BlockTypes)stream.ReadByte();

			// If we reached the logical end of the stream, start a new loop (or signal end of animation)
			if (blockType == BlockTypes.ImageTerminator || stream.Position == stream.Length)
			{
				// With loops 3, passes 1 and 2 seek back here and the third pass ends with eof
				// set; a file with no loop count (-1) ends after one pass.
				if (loops < 0 || loops > 0 && currentLoop >= loops)
				{
					eof = true;
					return -1;
				}
				// The byte re-read after seeking is the first frame's introducer, so the extension
				// loop below starts on it.
				stream.Seek(firstFramePosition, SeekOrigin.Begin);
				blockType = (BlockTypes)stream.ReadByte();
				currentLoop++;
			}

			Color32[] colorTable = globalColorTable;
			short transparentIndex = -1;
			int duration = 0;
			// Captured before the loop so the disposal applied now is the one set by the previous
			// frame's control block; the new one, stored in disposalMethod, applies when the next
			// frame is prepared.
			DisposalMethods method = disposalMethod;

			// Skip through extensions until we hit an image descriptor
			while (blockType == BlockTypes.Extension)
			{
				BlockTypes label = (BlockTypes)stream.ReadByte();

				if (label == BlockTypes.GraphicControlExtension)
				{
					GraphicsControlExtension extension = new GraphicsControlExtension(stream);
					// GIF delays are in hundredths of a second, so a delay of 5 becomes 50
					// milliseconds.
					duration = extension.delay * 10;
					if (extension.HasTransparency())
						transparentIndex = extension.transparentColorIndex;
					disposalMethod = extension.GetDisposalMethod();
				}
				else if (label == BlockTypes.PlainTextExtension)
				{
					PlainTextExtension extension = new PlainTextExtension(stream);
				}
				else if (label == BlockTypes.ApplicationExtension)
				{
					ApplicationExtension extension = new ApplicationExtension(stream);
					if (extension.identifier == "NETSCAPE")
						loops = extension.numIterations;
				}
				else if (label == BlockTypes.CommentExtension)
				{
					CommentExtension extension = new CommentExtension(stream);
				}

				blockType = (BlockTypes)stream.ReadByte();
			}

			// End of animation, or the stream ended
			if (blockType != BlockTypes.ImageDescriptor)
				return 0;

			// Decode image descriptor
			ImageHeader imageHeader = new ImageHeader(stream);

			// Read local color table
			if (imageHeader.HasLocalColorTable())
			{
				colorTable = new Color32[imageHeader.LocalColorTableSize()];
				for (int i = 0; i < imageHeader.LocalColorTableSize(); ++i)
				{
					colorTable[i] = new Color32((byte)stream.ReadByte(), (byte)stream.ReadByte(), (byte)stream.ReadByte(), 255);
				}
			}

			// Read image data
			byte lzwMinimumCodeSize = (byte)stream.ReadByte();
			byte[] indexStream = ReadSubBlocks(stream);
			byte[] indexData = LzwDecode(lzwMinimumCodeSize, imageHeader, indexStream);

			// The previous frame's area is disposed; on the first frame its own header stands in.
			PrepareTexture(tex, method, previousFrame ?? imageHeader, transparentIndex);
			UpdateTexture(tex, indexData, imageHeader, colorTable, transparentIndex);
			// Finalization uses this frame's disposal to decide whether to snapshot the result.
			FinalizeTexture(tex, disposalMethod);
			previousFrame = imageHeader;

			return duration;
		}

		/// <summary>
		/// Concatenates length-prefixed sub-blocks until a zero length; an end-of-stream -1 also
		/// stops the loop, and an immediate terminator gives an empty array.
		/// </summary>
		private static byte[] ReadSubBlocks(Stream s)
		{
			byte[] data = new byte[0];
			int numBytes = s.ReadByte();
			while (numBytes > 0)
			{
				byte[] tmp = new byte[numBytes + data.Length];
				data.CopyTo(tmp, 0);
				s.Read(tmp, data.Length, numBytes);
				data = tmp;
				numBytes = s.ReadByte();
			}
			return data;
		}

		/// <summary>
		/// Entries 0..numCodes-1 are single-byte strings; the two empty entries take the clear and
		/// end-of-information slots so that table indices equal codes.
		/// </summary>
		private List<byte[]> InitCodeTable(int numCodes)
		{
			List<byte[]> codeTable = new List<byte[]>();
			for (int i = 0; i < numCodes; ++i)
				codeTable.Add(new byte[]{(byte)i});
			codeTable.Add(new byte[0]); // Clear code
			codeTable.Add(new byte[0]); // End of information code
			return codeTable;
		}

		/// <summary>
		/// Standard GIF LZW: each code outputs its table string and adds the previous string plus
		/// one byte. Output goes into a width*height index buffer, in deinterlaced order when the
		/// frame is interlaced.
		/// </summary>
		private byte[] LzwDecode(byte minCodeSize, ImageHeader imageHeader, byte[] data)
		{
			// For a minimum code size of 2, clear is 4, end is 5 and codes start 3 bits wide.
			int clearCode = 1 << minCodeSize;
			int eiCode = clearCode + 1;
			byte codeSize = (byte)(minCodeSize + 1);
			int bytePos = 0;
			int bitPos = 0;
			int i = 0;

			List<byte[]> codeTable = InitCodeTable(clearCode);
			byte[] indexStream = new byte[imageHeader.imageWidth * imageHeader.imageHeight];

			ushort oldCode = 0;
			ushort code = 0;
			while (true)
			{
				oldCode = code;
				code = ReadCode(codeSize, data, ref bytePos, ref bitPos);

				if (code == clearCode)
				{
					codeTable = InitCodeTable(clearCode);
					codeSize = (byte)(minCodeSize + 1);
					continue;
				}
				else if (code == eiCode)
				{
					break;
				}
				else if (code < codeTable.Count)
				{
					// Directly after a clear code there is no previous string to extend, so
					// nothing is added.
					if (oldCode != clearCode)
					{
						byte[] newCode = new byte[codeTable[oldCode].Length + 1];
						codeTable[oldCode].CopyTo(newCode, 0);
						newCode[codeTable[oldCode].Length] = codeTable[code][0];
						codeTable.Add(newCode);
					}
				}
				else
				{
					// A code one past the table end is the case where the new string is the
					// previous string plus its own first byte; any larger code is rejected.
					if (code != codeTable.Count)
						throw new Exception("Invalid LZW code.");
					byte[] newCode = new byte[codeTable[oldCode].Length + 1];
					codeTable[oldCode].CopyTo(newCode, 0);
					newCode[codeTable[oldCode].Length] = codeTable[oldCode][0];
					codeTable.Add(newCode);
				}

				byte[] colorValues = codeTable[code];
				for (int j = 0; j < colorValues.Length; ++j)
				{
					// Output past width*height is dropped, which keeps malformed data inside the
					// buffer.
					if (i >= indexStream.Length)
						break;
					if (imageHeader.IsInterlaced())
						indexStream[DeinterlaceIndex(i++, imageHeader.imageWidth, imageHeader.imageHeight)] = colorValues[j];
					else
						indexStream[i++] = colorValues[j];
				}

				// Codes widen once the table fills the current width, for example from 3 to 4 bits
				// at 8 entries, and never past 12 bits.
				if (codeTable.Count == (1 << codeSize) && codeSize < 12)
				{
					codeSize++;
				}
			}
			return indexStream;
		}

		/// <summary>
		/// Reads codes least significant bit first, across byte boundaries; from bit 0 of
		/// 0b10101100 a 3-bit read yields bits 0, 0, 1, giving code 4.
		/// </summary>
		private ushort ReadCode(byte codeSize, byte[] data, ref int bytePos, ref int bitPos)
		{
			ushort code = 0;
			for (int j = 0; j < codeSize; ++j)
			{
				if ((data [bytePos] & (1 << bitPos)) != 0)
					code |= (ushort)(1 << j);

				bitPos = (bitPos + 1) % 8;
				if (bitPos == 0)
					bytePos++;
			}
			return code;
		}

		private void UpdateTexture(Texture2D tex, byte[] indexStream, ImageHeader imageHeader, Color32[] colorTable, short transparentIndex)
		{
			Color32[] pixels = tex.GetPixels32();
			int pos = 0;
			// Texture rows count from the bottom and GIF rows from the top; with height 100, top
			// 10 and frame height 20 the origin is row 70, and the first decoded row lands on row
			// 89.
			int imageOrigin = Height - imageHeader.topPosition - imageHeader.imageHeight;
			for (int y = imageHeader.imageHeight - 1; y >= 0; --y)
			{
				int row = y + imageOrigin;
				for (int x = imageHeader.leftPosition; x < imageHeader.leftPosition + imageHeader.imageWidth; ++x)
				{
					// Transparent indices, indices outside the palette and pixels outside the
					// texture leave the existing pixel, but pos still advances so later rows stay
					// aligned.
					if (row >= 0 && row < tex.height && x < tex.width &&
						indexStream[pos] != transparentIndex &&
						colorTable != null && indexStream[pos] < colorTable.Length)
						pixels[row * tex.width + x] = colorTable[indexStream[pos]];
					++pos;
				}
			}
			tex.SetPixels32(pixels);
		}

		/// <summary>
		/// Maps output order to the real row through the four GIF interlace passes: rows 0,8,...,
		/// then 4,12,..., then 2,6,..., then the odd rows. For height 10 the order is
		/// 0,8,4,2,6,1,3,5,7,9, so index 5 maps to row 1.
		/// </summary>
		private int DeinterlaceIndex(int index, ushort width, ushort height)
		{
			int y = index / width;
			int x = index % width;

			if (y * 8 < height)
				return (y * 8) * width + x;

			// Subtracting the row count of the earlier pass makes y the position within the
			// current pass.
			y -= (int)Mathf.Ceil(height / 8.0f);
			if (y * 8 + 4 < height)
				return (y * 8 + 4) * width + x;

			y -= (int)Mathf.Ceil((height - 4.0f) / 8.0f);
			if (y * 4 + 2 < height)
				return (y * 4 + 2) * width + x;

			y -= (int)Mathf.Ceil((height - 2.0f) / 4.0f);
			if (y * 2 + 1 < height)
				return (y * 2 + 1) * width + x;

			return index;
		}

		private void PrepareTexture(Texture2D tex, DisposalMethods method, ImageHeader imageHeader, short transparentIndex)
		{
			// Runs before the new frame is drawn; it undoes the previous frame according to that
			// frame's disposal.
			if (method == DisposalMethods.KeepImage || method == DisposalMethods.Unspecified)
			{
				// NOP
			}
			else if (method == DisposalMethods.ClearToBackground && globalColorTable != null && screen.backgroundColor < globalColorTable.Length )
			{
				Color32 transparent = new Color32(0,0,0,0);

				Color32[] pixels = tex.GetPixels32();
				int imageOrigin = Height - imageHeader.topPosition - imageHeader.imageHeight;
				for (int y = imageHeader.imageHeight - 1; y >= 0; --y)
				{
					int row = y + imageOrigin;
					if (row < 0 || row >= tex.height)
						continue;
					for (int x = imageHeader.leftPosition; x < imageHeader.leftPosition + imageHeader.imageWidth && x < tex.width; ++x)
					{
						// The background index shows as fully transparent when it is also the
						// transparent index in use.
						if (transparentIndex >= 0 && screen.backgroundColor == transparentIndex)
							pixels[row * tex.width + x] = transparent;
						else
							pixels[row * tex.width + x] = globalColorTable[screen.backgroundColor];
					}
				}
				tex.SetPixels32(pixels);
			}
			else if (method == DisposalMethods.PreviousImage)
			{
				// Restores the last image saved by FinalizeTexture or by the first-frame snapshot
				// below.
				tex.SetPixels32(previousImage);
			}

			// The image before the first frame, for a restore to previous after it
			if (previousImage == null)
				previousImage = tex.GetPixels32();
		}

		/// <summary>
		/// A frame that keeps its image becomes the restore target for later PreviousImage
		/// disposals; Apply uploads the changed pixels.
		/// </summary>
		private void FinalizeTexture(Texture2D tex, DisposalMethods method)
		{
			if (method == DisposalMethods.KeepImage || method == DisposalMethods.Unspecified)
				previousImage = tex.GetPixels32();
			tex.Apply();
		}

		// Private Types

		private struct Header
		{
			public string signature;
			public string version;

			public Header(Stream s)
			{
				// 0-2: Signature
				byte[] fields = new byte[3];
				s.Read(fields, 0, 3);
				signature = Encoding.ASCII.GetString(fields);

				// 3-5: Version
				s.Read (fields, 0, 3);
				version = Encoding.ASCII.GetString(fields);
			}
		}

		private struct LogicalScreenDescriptor
		{
			// 6-7: Logical screen width (unsigned inter 16)
			public ushort logicalScreenWidth;

			// 8-9: Logical screen height (unsigned inter 16)
			public ushort logicalScreenHeight;

			// 10: Bitfield
			public byte bitField;

			// 11: Background color
			public byte backgroundColor;

			// 12: Pixel aspect ratio
			public byte pixelAspectRatio;

			public LogicalScreenDescriptor(Stream s)
			{
				// 6-9: Image size
				byte[] fields = new byte[2];
				s.Read(fields, 0, 2);
				// BitConverter follows the host byte order, which matches the file's little-endian
				// fields on little-endian machines.
				logicalScreenWidth = BitConverter.ToUInt16(fields, 0);
				s.Read(fields, 0, 2);
				logicalScreenHeight = BitConverter.ToUInt16(fields, 0);

				bitField = (byte)s.ReadByte();

				backgroundColor = (byte)s.ReadByte();

				pixelAspectRatio = (byte)s.ReadByte();
			}

			public bool HasGlobalColorTable()
			{
				// Bit 7 of the packed byte flags a global palette.
				return (bitField & 0x80) != 0 ? true : false;
			}

			/// <summary>
			/// Bits 4 to 6 plus one.
			/// </summary>
			public byte BitsPerPixel()
			{
				return (byte)(((bitField & 0x70) >> 4) + 1);
			}

			/// <summary>
			/// Size is 2 to the power of (low three bits + 1); low bits 7 give 256 entries.
			/// </summary>
			public int GlobalColorTableSize()
			{
				byte m = (byte)((bitField & 0x7) + 1);
				return 1 << m;
			}
		}

		private struct ImageHeader
		{
			public ushort leftPosition;
			public ushort topPosition;
			public ushort imageWidth;
			public ushort imageHeight;
			public byte bitField;

			public ImageHeader(Stream s)
			{
				byte[] fields = new byte[2];

				s.Read(fields, 0, 2);
				leftPosition = BitConverter.ToUInt16(fields, 0);

				s.Read(fields, 0, 2);
				topPosition = BitConverter.ToUInt16(fields, 0);

				s.Read(fields, 0, 2);
				imageWidth = BitConverter.ToUInt16(fields, 0);

				s.Read(fields, 0, 2);
				imageHeight = BitConverter.ToUInt16(fields, 0);

				bitField = (byte)s.ReadByte();
			}

			public bool HasLocalColorTable()
			{
				return (bitField & 0x80) != 0 ? true : false;
			}

			public bool IsInterlaced()
			{
				// Bit 6 marks interlaced rows, bit 7 a local palette, and the low three bits size
				// that palette as for the global one.
				return (bitField & 0x40) != 0 ? true : false;
			}

			public int LocalColorTableSize()
			{
				byte m = (byte)((bitField & 0x7) + 1);
				return 1 << m;
			}
		}

		private struct GraphicsControlExtension
		{
			public byte blockSize;
			public byte bitField;
			public ushort delay;
			public byte transparentColorIndex;

			public GraphicsControlExtension(Stream s)
			{
				blockSize = (byte)s.ReadByte();

				bitField = (byte)s.ReadByte();

				byte[] fields = new byte[2];
				s.Read(fields, 0, 2);
				delay = BitConverter.ToUInt16(fields, 0);

				transparentColorIndex = (byte)s.ReadByte();

				// Block terminator
				s.ReadByte();
			}

			public bool HasTransparency()
			{
				return (bitField & 0x1) != 0 ? true : false;
			}

			public DisposalMethods GetDisposalMethod()
			{
				// Disposal sits in bits 2 to 4 of the packed byte; bit 0 flags the transparent
				// index.
				return (DisposalMethods)((bitField >> 2) & 0x7);
			}
		}

		private struct PlainTextExtension
		{
			public string text;

			public PlainTextExtension(Stream s)
			{
				// Skip extension fields, block size should always be 12 but just naively skip it anyway
				byte numBytes = (byte)s.ReadByte();
				// The fixed header is skipped by its stated length before the text sub-blocks.
				s.Seek(numBytes, SeekOrigin.Current);

				// Read text field
				byte[] data = ReadSubBlocks(s);
				text = Encoding.ASCII.GetString (data);
			}
		}

		private struct ApplicationExtension
		{
			public string identifier;
			public string authCode;
			public ushort numIterations;

			/// <summary>
			/// Reads a size byte, an 8-byte identifier and a 3-byte code into one reused buffer.
			/// For NETSCAPE the next 4 bytes are a sub-block length, an ID byte and a 16-bit loop
			/// count at offset 2; other applications' data is skipped.
			/// </summary>
			public ApplicationExtension(Stream s)
			{
				numIterations = 0;

				// Skip over block size
				s.ReadByte();

				byte[] data = new byte[8];
				s.Read(data, 0, 8);
				identifier = Encoding.ASCII.GetString(data);

				s.Read(data, 0, 3);
				authCode = Encoding.ASCII.GetString(data, 0, 3);

				if (identifier == "NETSCAPE")
				{
					s.Read(data, 0, 4);
					numIterations = BitConverter.ToUInt16(data, 2);

					// Skip Block Terminator
					s.ReadByte();
				}
				else
				{
					// Skip data sub-blocks
					ReadSubBlocks(s);
				}
			}
		}

		private struct CommentExtension
		{
			public string comment;

			public CommentExtension(Stream s)
			{
				// Read data sub-blocks
				byte[] data = ReadSubBlocks(s);
				comment = Encoding.ASCII.GetString(data);
			}
		}

		/// <summary>
		/// Introducer bytes and extension label bytes share one enum; labels are read only after an
		/// Extension byte, so their values never collide in use.
		/// </summary>
		private enum BlockTypes
		{
			PlainTextExtension = 0x01,
			Extension = 0x21,
			ImageDescriptor = 0x2C,
			ImageTerminator = 0x3B,
			GraphicControlExtension = 0xF9,
			CommentExtension = 0xFE,
			ApplicationExtension = 0xFF,
		}

		private enum DisposalMethods
		{
			Unspecified = 0x00,
			KeepImage = 0x01,
			ClearToBackground = 0x02,
			PreviousImage = 0x03,
		}
	}
}
