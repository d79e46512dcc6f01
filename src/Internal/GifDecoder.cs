/*
 * Decodes one image frame of a GIF 87a or 89a stream into an int array of 0xRRGGBB colors, with
 * transparent pixels set to -16777216. DecodeFrame checks the header, reads the color tables and
 * walks the blocks until it reaches the requested image. ReadImage then pulls pixels through
 * NextPixel, which runs LZW decoding over codes from ReadCode. ReadCode in turn takes bytes from
 * NextBlockByte, which reads the data sub-blocks. The bit state, the dictionary and the block
 * buffer are instance fields, so a decoder handles one stream at a time.
 */
using System.IO;

namespace ChartDirector.Internal
{
	internal class GifDecoder
	{
		/// <summary>
		/// LZW codes in GIF are at most 12 bits wide, so 4096 entries bound the dictionary tables
		/// and the decode stack.
		/// </summary>
		private const int MaxCodes = 4096;

		private Stream input;
		private int[] pixels;
		private int width;
		private int height;
		private int blockPos;
		private int blockLength;
		private int bitBuffer;
		private int bitCount;
		private int initCodeSize;
		private int codeSize;
		private int codeLimit;
		private int clearCode;
		private int endCode;
		private int firstChar;
		private int oldCode;
		private int nextCode;
		private int stackPos;
		/// <summary>
		/// Holds the current header record or data sub-block; a sub-block's size byte is at most
		/// 255, so 256 bytes always fit.
		/// </summary>
		private byte[] block = new byte[256];
		private int[] suffix = new int[MaxCodes];
		private int[] prefix = new int[MaxCodes];
		private int[] stack = new int[MaxCodes];

		internal GifDecoder(Stream input)
		{
			this.input = input;
		}

		/// <summary>
		/// The frame number is 1-based. Each image before it is still parsed but skipped, because
		/// pixels is only allocated once the count reaches zero. With a frame of 0 or less, or a
		/// trailer before the frame, pixels stays null.
		/// </summary>
		internal void DecodeFrame(int frame)
		{
			int[] globalColors = new int[256];
			int[] localColors = new int[256];

			ReadBytes(6);
			if (block[0] != 'G' || block[1] != 'I' || block[2] != 'F')
				throw new IOException("Invalid GIF format - non GIF header");
			if (block[3] != '8' || (block[4] != '7' && block[4] != '9') || block[5] != 'a')
				throw new IOException("Unsupported GIF format - not 87a or 89a");

			ReadBytes(7);
			// Bit 0x80 of the packed byte flags a global table of 2 << n entries; for example n =
			// 7 gives 256 colors.
			if ((block[4] & 0x80) != 0)
				ReadColorTable(globalColors, 2 << (block[4] & 7));

			int transparent = -1;
			while (frame > 0)
			{
				int blockType = ReadByte();
				if (blockType == 0x21)
				{
					// A graphic control extension sets the transparent index for the images that
					// follow. Every extension's remaining sub-blocks are then skipped up to the
					// zero-size terminator.
					if (ReadByte() == 0xF9)
					{
						ReadBlock();
						if ((block[0] & 1) != 0)
							transparent = block[3];
					}
					while (ReadBlock() != 0)
					{
					}
				}
				else if (blockType == 0x2C)
				{
					ReadBytes(9);
					// The image descriptor stores width at bytes 4 to 5 and height at bytes 6 to
					// 7, little-endian; bit 0x80 of byte 8 flags a local table and bit 0x40 flags
					// interlacing.
					width = block[5] << 8 | block[4];
					height = block[7] << 8 | block[6];
					if (--frame == 0)
						pixels = new int[width * height];
					if ((block[8] & 0x80) != 0)
					{
						ReadColorTable(localColors, 2 << (block[8] & 7));
						ReadImage(localColors, (block[8] & 0x40) != 0, transparent);
					}
					else
					{
						ReadImage(globalColors, (block[8] & 0x40) != 0, transparent);
					}
				}
				else if (blockType == 0x3B)
				{
					return;
				}
			}
		}

		internal int[] GetPixels()
		{
			return pixels;
		}

		internal int GetWidth()
		{
			return width;
		}

		internal int GetHeight()
		{
			return height;
		}

		private int ReadByte()
		{
			int b = input.ReadByte();
			if (b < 0)
				throw new IOException("Invalid GIF format - unexpected EOF");
			return b;
		}

		private int ReadBytes(int count)
		{
			int read = MathUtil.ReadFully(input, block, count);
			if (read < count)
				throw new IOException("Invalid GIF format - unexpected EOF");
			return read;
		}

		private void ReadColorTable(int[] colors, int count)
		{
			for (int i = 0; i < count; i++)
				colors[i] = ReadByte() << 16 | ReadByte() << 8 | ReadByte();
		}

		private int ReadBlock()
		{
			int size = ReadByte();
			if (size > 0)
				ReadBytes(size);
			return size;
		}

		private void ResetBits()
		{
			blockPos = 0;
			blockLength = 0;
			bitCount = 0;
		}

		/// <summary>
		/// The pre-increment with blockPos and blockLength both at 0 forces a sub-block read on the
		/// first call; a zero-size terminator yields -1.
		/// </summary>
		private int NextBlockByte()
		{
			if (++blockPos >= blockLength)
			{
				blockLength = ReadBlock();
				if (blockLength == 0)
					return -1;
				blockPos = 0;
			}
			return block[blockPos];
		}

		/// <summary>
		/// Codes are packed least significant bit first. For example, with 3 bits buffered and a
		/// 9-bit code wanted, the 3 bits become the low bits and the next byte supplies 6 more.
		/// That leaves 2 bits in bitBuffer. A 12-bit code may need one whole byte plus part of
		/// another.
		/// </summary>
		private int ReadCode(int bits)
		{
			if (bitCount >= bits)
			{
				int code = bitBuffer & ((1 << bits) - 1);
				bitBuffer >>= bits;
				bitCount -= bits;
				return code;
			}

			int result = bitBuffer;
			bits -= bitCount;
			if (bits >= 8)
			{
				if ((bitBuffer = NextBlockByte()) < 0)
					return -1;
				result |= bitBuffer << bitCount;
				bitCount += 8;
				bits -= 8;
			}
			if (bits > 0)
			{
				if ((bitBuffer = NextBlockByte()) < 0)
					return -1;
				result |= (bitBuffer & ((1 << bits) - 1)) << bitCount;
				bitBuffer >>= bits;
				bitCount = 8 - bits;
			}
			else
			{
				bitBuffer = 0;
				bitCount = 0;
			}
			return result;
		}

		private void InitLzw(int minCodeSize)
		{
			ResetBits();
			initCodeSize = minCodeSize;
			codeSize = minCodeSize + 1;
			clearCode = 1 << minCodeSize;
			endCode = clearCode + 1;
			stackPos = -1;
		}

		private int NextPixel()
		{
			if (stackPos > 0)
				return stack[--stackPos];

			int code = ReadCode(codeSize);
			if (code < 0)
				return -1;

			// stackPos of -1 after InitLzw makes the first code take the same path as a clear
			// code. This resets the code width and dictionary, and the first real code must be a
			// literal, which is emitted directly.
			if (stackPos < 0 || code == clearCode)
			{
				codeSize = initCodeSize + 1;
				codeLimit = 1 << codeSize;
				nextCode = clearCode + 2;
				stackPos = 0;
				while (code == clearCode)
					code = ReadCode(codeSize);
				if (code < 0)
					return -1;
				if (code > clearCode)
				{
					while (ReadBlock() != 0)
					{
					}
					return -1;
				}
				oldCode = firstChar = code;
				return code;
			}

			if (code == endCode)
			{
				while (ReadBlock() != 0)
				{
				}
				return -1;
			}

			int current = code;
			// A code not yet in the dictionary is the previous string plus its own first
			// character, so firstChar is pushed and oldCode is expanded instead.
			if (current >= nextCode)
			{
				stack[stackPos++] = firstChar;
				current = oldCode;
			}
			while (current >= clearCode)
			{
				stack[stackPos++] = suffix[current];
				current = prefix[current];
			}
			stack[stackPos++] = current;

			// The new entry is the previous string plus the first character of this one; the width
			// grows a bit each time nextCode reaches the limit, up to 12 bits.
			if (nextCode < MaxCodes && oldCode < nextCode)
			{
				prefix[nextCode] = oldCode;
				suffix[nextCode] = current;
				nextCode++;
				if (nextCode >= codeLimit && codeLimit < MaxCodes)
				{
					codeSize++;
					codeLimit = 1 << codeSize;
				}
			}
			oldCode = code;
			return firstChar = stack[--stackPos];
		}

		private void ReadImage(int[] colors, bool interlaced, int transparent)
		{
			if (pixels == null)
			{
				ReadByte();
				while (ReadBlock() != 0)
				{
				}
				return;
			}

			InitLzw(ReadByte());
			int row = 0;
			int pass = 0;
			int pos = 0;
			int rowEnd = width;
			int pixel;
			while ((pixel = NextPixel()) >= 0)
			{
				if (pixel == transparent)
					pixels[pos] = -16777216;
				else
					pixels[pos] = colors[pixel];

				if (++pos == rowEnd)
				{
					if (interlaced)
					{
						switch (pass)
						{
							case 0:
							case 1:
								row += 8;
								break;
							case 2:
								row += 4;
								break;
							case 3:
								row += 2;
								break;
						}
						// Passes start at rows 0, 4, 2 and 1 with steps of 8, 8, 4 and 2. 8 >>
						// ++pass gives those starts, and reaching 0 after the fourth pass ends
						// decoding.
						if (row >= height && (row = 8 >> ++pass) == 0)
							break;
					}
					else
					{
						row++;
					}
					pos = row * width;
					rowEnd = pos + width;
				}
				if (row >= height)
					break;
			}

			// Stopping on a filled image leaves the end code and terminator unread, so they are
			// drained to position the stream at the next block.
			if (pixel >= 0)
			{
				while (ReadBlock() != 0)
				{
				}
			}
		}
	}
}
