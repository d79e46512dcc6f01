/*
 * Decodes a PNG stream into an int array of 0xRRGGBB colors whose top byte holds inverted alpha: 0
 * is opaque, and -16777216 marks a fully transparent pixel. Decode checks the signature, then
 * ReadChunk handles one chunk at a time until IEND. Each chunk runs through BeginChunk, a handler
 * that returns how many bytes it consumed, and EndChunk. EndChunk skips the rest of the chunk and
 * verifies its checksum. The whole image is decoded when the first IDAT arrives: IdatStream
 * inflates the data and opens later IDAT chunks itself. DecodePass unfilters each row and converts
 * it for every color type and bit depth.
 */
using System;
using System.IO;

namespace ChartDirector.Internal
{
	internal class PngDecoder
	{
		/// <summary>
		/// Chunk type tags compared against the 4-byte type field read big-endian.
		/// </summary>
		private const int ChunkIHDR = 0x49484452;
		private const int ChunkIDAT = 0x49444154;
		private const int ChunkIEND = 0x49454E44;
		private const int ChunkPLTE = 0x504C5445;
		private const int ChunkTRNS = 0x74524E53;

		private Stream input;
		private int width;
		private int height;
		private int bitDepth;
		private int colorType;
		private bool interlaced;
		private int[] pixels;
		private int[] palette;
		private byte[] buffer = new byte[32768];
		private Checksum crc = new Checksum();
		/// <summary>
		/// Default key -16777216 is negative, while decoded gray and RGB values are not, so without
		/// a tRNS chunk no pixel matches the key.
		/// </summary>
		private int transparentColor = -16777216;
		private int transparentRed = -1;
		private int transparentBlue = -1;
		private int transparentGreen = -1;

		internal PngDecoder(Stream input)
		{
			this.input = input;
		}

		private void CheckSignature()
		{
			// The 8-byte signature is read as two ints outside the checksum, since it belongs to
			// no chunk.
			if (ReadUncheckedInt() != unchecked((int)0x89504E47) || ReadUncheckedInt() != 0x0D0A1A0A)
				throw new IOException("Invalid PNG format - incorrect signature");
		}

		private int ReadHeader(int length)
		{
			if (length < 13)
				throw new IOException("Invalid PNG format - header too short");
			width = ReadInt();
			height = ReadInt();
			bitDepth = ReadByte();
			colorType = ReadByte();
			ReadByte();
			ReadByte();
			interlaced = ReadByte() != 0;
			// Allocating pixels also marks the header as seen, which ReadChunk checks before any
			// other chunk.
			pixels = new int[width * height];
			return 13;
		}

		private int ReadPalette(int length)
		{
			if (colorType != 3)
				return 0;
			ReadBytes(length);
			// A 12-byte chunk gives 4 entries. The table is always 256 long, so any 8-bit index
			// stays in range and unlisted entries read as 0.
			int count = Math.Min(256, length / 3);
			palette = new int[256];
			for (int i = 0; i < count; i++)
			{
				int p = i * 3;
				palette[i] = buffer[p] << 16 | buffer[p + 1] << 8 | buffer[p + 2];
			}
			return length;
		}

		private int ReadTransparency(int length)
		{
			switch (colorType)
			{
				case 3:
					if (palette == null)
						return 0;
					ReadBytes(length);
					for (int i = 0; i < Math.Min(length, palette.Length); i++)
					{
						// PNG alpha is stored inverted in the top byte, so alpha 0x80 becomes
						// 0x7F; alpha 0 replaces the entry with the transparent marker.
						int alpha = buffer[i] ^ 255;
						if (alpha == 255)
							palette[i] = -16777216;
						else
							palette[i] |= alpha << 24;
					}
					return length;
				case 0:
					if (length != 2)
						return 0;
					transparentColor = ReadShort();
					return 2;
				case 2:
					if (length != 6)
						return 0;
					if (bitDepth == 8)
					{
						// With 8-bit samples only the low byte of each 16-bit key sample is used,
						// packed as one 0xRRGGBB key. Deeper samples keep three full-width keys.
						transparentColor = ReadShort() << 16 & 0xFF0000 | ReadShort() << 8 & 0xFF00 | ReadShort() & 0xFF;
					}
					else
					{
						transparentRed = ReadShort();
						transparentGreen = ReadShort();
						transparentBlue = ReadShort();
					}
					return 6;
				default:
					return 0;
			}
		}

		internal void Decode()
		{
			CheckSignature();
			while (ReadChunk() != ChunkIEND)
			{
			}
		}

		private int ReadUncheckedInt()
		{
			input.Read(buffer, 0, 4);
			return buffer[0] << 24 | buffer[1] << 16 | buffer[2] << 8 | buffer[3];
		}

		private int BeginChunk()
		{
			crc.Reset();
			return ReadUncheckedInt();
		}

		/// <summary>
		/// Every checked read goes through here and feeds the chunk checksum; the buffer grows when
		/// a chunk needs more than it holds.
		/// </summary>
		private void ReadBytes(int count)
		{
			if (buffer.Length < count)
				buffer = new byte[count];
			if (MathUtil.ReadFully(input, buffer, count) != count)
				throw new IOException("Unexpected EOF");
			crc.Update(buffer, 0, count);
		}

		private int ReadByte()
		{
			ReadBytes(1);
			return buffer[0];
		}

		private int ReadShort()
		{
			ReadBytes(2);
			return buffer[0] << 8 | buffer[1];
		}

		private int ReadInt()
		{
			ReadBytes(4);
			return buffer[0] << 24 | buffer[1] << 16 | buffer[2] << 8 | buffer[3];
		}

		private void Skip(int count)
		{
			while (count > 0)
			{
				ReadBytes(Math.Min(count, buffer.Length));
				// Subtracting the full buffer length can drive count below zero on the last piece,
				// which just ends the loop.
				count -= buffer.Length;
			}
		}

		private void EndChunk(int remaining)
		{
			Skip(remaining);
			// The stored checksum is read unchecked so it is not folded into the value it is
			// compared with.
			if ((int)crc.GetValue() != ReadUncheckedInt())
				throw new IOException("Invalid PNG format - CRC error");
		}

		private int ReadChunk()
		{
			int length = BeginChunk();
			int type = ReadInt();
			if (pixels == null && type != ChunkIHDR)
				throw new IOException("Invalid PNG format - no header");

			int consumed;
			switch (type)
			{
				case ChunkIHDR:
					consumed = ReadHeader(length);
					break;
				case ChunkIDAT:
					if (colorType == 3 && palette == null)
						throw new IOException("Invalid PNG format - no palatte");
					consumed = ReadImageData(length);
					break;
				case ChunkPLTE:
					consumed = ReadPalette(length);
					break;
				case ChunkTRNS:
					consumed = ReadTransparency(length);
					break;
				default:
					consumed = 0;
					break;
			}
			// Handlers return 0 for chunks they ignore or reject, so the whole payload is skipped
			// here and still checksummed.
			EndChunk(length - consumed);
			return type;
		}

		private static void ApplySub(byte[] row, int bytesPerPixel)
		{
			// Filter bytes wrap modulo 256 through the byte cast; the first bytesPerPixel bytes
			// have no left neighbor and stay as read.
			for (int i = bytesPerPixel; i < row.Length; i++)
				row[i] = (byte)(row[i] + row[i - bytesPerPixel]);
		}

		private static void ApplyUp(byte[] row, byte[] previous)
		{
			for (int i = 0; i < row.Length; i++)
				row[i] = (byte)(row[i] + previous[i]);
		}

		private static void ApplyAverage(byte[] row, byte[] previous, int bytesPerPixel)
		{
			for (int i = 0; i < bytesPerPixel; i++)
				row[i] = (byte)(row[i] + previous[i] / 2);
			for (int i = bytesPerPixel; i < row.Length; i++)
				row[i] = (byte)(row[i] + (previous[i] + row[i - bytesPerPixel]) / 2);
		}

		private static int Abs(int value)
		{
			if (value >= 0)
				return value;
			return -value;
		}

		/// <summary>
		/// Picks whichever of left, up and upper-left is closest to left + up - upLeft, preferring
		/// them in that order on ties. For example 10, 20, 15 gives an estimate of 15 and returns
		/// 15.
		/// </summary>
		private static int Paeth(int left, int up, int upLeft)
		{
			int estimate = left + up - upLeft;
			int distLeft = Abs(estimate - left);
			int distUp = Abs(estimate - up);
			int distUpLeft = Abs(estimate - upLeft);
			if (distLeft <= distUp && distLeft <= distUpLeft)
				return left;
			if (distUp <= distUpLeft)
				return up;
			return upLeft;
		}

		private static void ApplyPaeth(byte[] row, byte[] previous, int bytesPerPixel)
		{
			for (int i = 0; i < bytesPerPixel; i++)
				row[i] = (byte)(row[i] + previous[i]);
			for (int i = bytesPerPixel; i < row.Length; i++)
				row[i] = (byte)(row[i] + Paeth(row[i - bytesPerPixel], previous[i], previous[i - bytesPerPixel]));
		}

		private int ReadImageData(int length)
		{
			IdatStream stream = new IdatStream(this, length);
			if (interlaced)
			{
				for (int pass = 0; pass < 7; pass++)
					DecodePass(stream, Adam7Passes.StartX[pass], Adam7Passes.StartY[pass], Adam7Passes.StepX[pass],
						Adam7Passes.StepY[pass]);
			}
			else
			{
				DecodePass(stream, 0, 0, 1, 1);
			}
			// IdatStream may have moved on to later IDAT chunks. In either case, length minus this
			// value leaves exactly the unread part of the chunk now open for EndChunk.
			return length - stream.GetRemaining();
		}

		private void DecodePass(IdatStream stream, int startX, int startY, int stepX, int stepY)
		{
			if (startX >= width || startY >= height)
				return;

			// Counts the columns this pass covers; width 10, start 1, step 2 gives 5 columns: 1,
			// 3, 5, 7 and 9.
			int passWidth = (width - startX + stepX - 1) / stepX;
			int rowBytes = passWidth;
			if (bitDepth < 8)
			{
				int pixelsPerByte = 8 / bitDepth;
				// Sub-byte depths pack several pixels per byte, rounded up; depth 2 with 5 pixels
				// needs 2 bytes.
				rowBytes = (passWidth + pixelsPerByte - 1) / pixelsPerByte;
			}
			else
			{
				rowBytes *= bitDepth / 8;
				switch (colorType)
				{
					case 2:
						rowBytes *= 3;
						break;
					case 6:
						rowBytes *= 4;
						break;
					case 4:
						rowBytes *= 2;
						break;
				}
			}

			byte[] current = new byte[rowBytes];
			byte[] previous = new byte[rowBytes];
			// Filters work on whole bytes, so packed depths use a distance of 1; 16-bit RGBA gives
			// 8.
			int bytesPerPixel = Math.Max(1, rowBytes / passWidth);

			for (int row = startY; row < height; row += stepY)
			{
				// Swapping makes the last decoded row the filter's previous row; both buffers
				// start zeroed, which the first row of a pass needs.
				byte[] swap = current;
				current = previous;
				previous = swap;

				// The filter type byte is read separately, then the full row overwrites it.
				stream.Read(current, 0, 1);
				int filter = current[0];
				stream.Read(current, 0, current.Length);
				switch (filter)
				{
					case 1:
						ApplySub(current, bytesPerPixel);
						break;
					case 2:
						ApplyUp(current, previous);
						break;
					case 3:
						ApplyAverage(current, previous, bytesPerPixel);
						break;
					case 4:
						ApplyPaeth(current, previous, bytesPerPixel);
						break;
				}

				int start = row * width + startX;
				int end = row * width + width;
				int p = 0;

				switch (colorType)
				{
					case 2:
						if (bitDepth == 8)
						{
							for (int i = start; i < end; i += stepX)
							{
								int c = current[p++] << 16;
								c |= current[p++] << 8;
								c |= current[p++];
								pixels[i] = (c == transparentColor) ? -16777216 : c;
							}
						}
						else
						{
							for (int i = start; i < end; i += stepX)
							{
								int r = current[p++] << 8 | current[p++];
								int g = current[p++] << 8 | current[p++];
								int b = current[p++] << 8 | current[p++];
								if (r == transparentRed && g == transparentGreen && b == transparentBlue)
									pixels[i] = -16777216;
								else
									pixels[i] = r << 8 & 0xFF0000 | g & 0xFF00 | b >> 8;
							}
						}
						break;

					case 6:
						if (bitDepth == 8)
						{
							for (int i = start; i < end; i += stepX)
							{
								if (current[p + 3] == 0)
								{
									pixels[i] = -16777216;
									p += 4;
								}
								else
								{
									int c = current[p++] << 16;
									c |= current[p++] << 8;
									c |= current[p++];
									c |= (current[p++] ^ 255) << 24;
									pixels[i] = c;
								}
							}
						}
						else
						{
							for (int i = start; i < end; i += stepX)
							{
								// For 16-bit RGBA the high byte of each sample is at even offsets,
								// so the low bytes are stepped over and alpha is judged by its
								// high byte at p + 6.
								if (current[p + 6] == 0)
								{
									pixels[i] = -16777216;
									p += 8;
								}
								else
								{
									int c = current[p++] << 16;
									p++;
									c |= current[p++] << 8;
									p++;
									c |= current[p++];
									p++;
									c |= (current[p++] ^ 255) << 24;
									p++;
									pixels[i] = c;
								}
							}
						}
						break;

					case 4:
						if (bitDepth == 8)
						{
							for (int i = start; i < end; i += stepX)
							{
								if (current[p + 1] == 0)
								{
									pixels[i] = -16777216;
									p += 2;
								}
								else
								{
									int g = current[p++];
									g |= g << 16 | g << 8;
									g |= (current[p++] ^ 255) << 24;
									pixels[i] = g;
								}
							}
						}
						else
						{
							for (int i = start; i < end; i += stepX)
							{
								if (current[p + 2] == 0)
								{
									pixels[i] = -16777216;
									p += 4;
								}
								else
								{
									int g = current[p++];
									p++;
									g |= g << 16 | g << 8;
									g |= (current[p++] ^ 255) << 24;
									p++;
									pixels[i] = g;
								}
							}
						}
						break;

					case 0:
						if (bitDepth == 16)
						{
							for (int i = start; i < end; i += stepX)
							{
								int g = current[p++] << 8 | current[p++];
								if (g == transparentColor)
									pixels[i] = -16777216;
								else
									pixels[i] = g << 8 & 0xFF0000 | g & 0xFF00 | g >> 8 & 0xFF;
							}
						}
						else if (bitDepth == 8)
						{
							for (int i = start; i < end; i += stepX)
							{
								int g = current[p++];
								if (g == transparentColor)
									pixels[i] = -16777216;
								else
									pixels[i] = g << 16 | g << 8 | g;
							}
						}
						else
						{
							// Samples are unpacked most significant first. With depth 2 the shifts
							// run 6, 4, 2 and 0, and then the next byte loads. The shift resets
							// each row, so rows start on a byte boundary.
							int mask = (1 << bitDepth) - 1;
							int shift = 0;
							byte bits = 0;
							for (int i = start; i < end; i += stepX)
							{
								if (shift <= 0)
								{
									bits = current[p++];
									shift = 8 - bitDepth;
								}
								else
								{
									shift -= bitDepth;
								}
								int g = bits >> shift & mask;
								if (g == transparentColor)
								{
									pixels[i] = -16777216;
								}
								else
								{
									// Bits are repeated to fill 8: depth 2 sample 0b10 becomes
									// 0b10101010 (170), and depth 1 sample 1 becomes 255.
									for (int filled = bitDepth; filled < 8; filled += bitDepth)
										g |= g << bitDepth;
									pixels[i] = g << 16 | g << 8 | g;
								}
							}
						}
						break;

					case 3:
						if (bitDepth == 8)
						{
							for (int i = start; i < end; i += stepX)
								pixels[i] = palette[current[p++]];
						}
						else
						{
							int mask = (1 << bitDepth) - 1;
							int shift = 0;
							byte bits = 0;
							for (int i = start; i < end; i += stepX)
							{
								if (shift <= 0)
								{
									bits = current[p++];
									shift = 8 - bitDepth;
								}
								else
								{
									shift -= bitDepth;
								}
								pixels[i] = palette[bits >> shift & mask];
							}
						}
						break;
				}
			}
		}

		internal int GetWidth()
		{
			return width;
		}

		internal int GetHeight()
		{
			return height;
		}

		internal int[] GetPixels()
		{
			return pixels;
		}

		private class IdatStream
		{
			internal PngDecoder Decoder;
			private int remaining;
			private Inflater inflater;

			internal IdatStream(PngDecoder decoder, int length)
			{
				Decoder = decoder;
				inflater = new Inflater();
				remaining = length;
			}

			/// <summary>
			/// Blocks until exactly count bytes are produced. When the inflater yields nothing, the
			/// next piece of the current chunk is fed in. When the chunk is used up, it is
			/// checksummed and the next chunk must be IDAT.
			/// </summary>
			internal void Read(byte[] data, int offset, int count)
			{
				try
				{
					while (count > 0)
					{
						int inflated = inflater.Inflate(data, offset, count);
						if (inflated <= 0)
						{
							// A loop rather than a single check, so zero-length IDAT chunks are
							// passed over.
							while (remaining == 0)
							{
								Decoder.EndChunk(0);
								remaining = Decoder.BeginChunk();
								if (Decoder.ReadInt() != ChunkIDAT)
									throw new IOException("Invalid PNG format - pixel stream too short");
							}
							int len = Math.Min(remaining, Decoder.buffer.Length);
							Decoder.ReadBytes(len);
							remaining -= len;
							inflater.SetInput(Decoder.buffer, 0, len);
						}
						else
						{
							offset += inflated;
							count -= inflated;
						}
					}
				}
				catch (InflateException)
				{
					throw new IOException("Invalid PNG format - image compression error");
				}
			}

			internal int GetRemaining()
			{
				return remaining;
			}
		}
	}
}
