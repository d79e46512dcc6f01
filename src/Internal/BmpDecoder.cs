/*
 * Decodes a BMP byte array into a row-major array of RGB ints, with optional alpha, reading header
 * fields as little-endian integers at fixed offsets. Pixels, Width and Height describe the image
 * only after LoadBitmap returns true. The pixel buffer is reused across calls when it is large
 * enough, so it may be longer than Width times Height.
 */
namespace ChartDirector.Internal
{
	internal class BmpDecoder
	{
		private int width = 0;
		private int height = 0;
		private int[] pixels = null;

		internal BmpDecoder()
		{

		}

		// load the BMP file and returns its 32-bit data
		internal bool LoadBitmap(byte[] data, bool useAlpha)
		{
			int dataOffset = data[10] | (data[11] << 8) | (data[12] << 16) | (data[13] << 24);
			int paletteOffset = (data[14] | (data[15] << 8) | (data[16] << 16) | (data[17] << 24)) + 14;
			int w = data[18] | (data[19] << 8) | (data[20] << 16) | (data[21] << 24);
			int h = data[22] | (data[23] << 8) | (data[24] << 16) | (data[25] << 24);
			int bitsPerPixel = data[28] | (data[29] << 8);
			int paletteSize = data[46] | (data[47] << 8) | (data[48] << 16) | (data[49] << 24);
			// Each row is padded to a multiple of 4 bytes; for example, w = 10 at 24 bits gives 30
			// bytes, rounded up to 32.
			int rowBytes = ((w * bitsPerPixel + 7) / 8 + 3) / 4 * 4;
			if (!MathUtil.IsBetween(1, w, 1000000) || !MathUtil.IsBetween(1, h, 1000000) || !MathUtil.IsBetween(1, w * h, 
				1000000000))
				return false;

			// a palette size of 0 means the full palette for the bit depth
			if (paletteSize <= 0 && bitsPerPixel <= 8)
				paletteSize = 1 << bitsPerPixel;

			int[] palette = null;
			if (paletteSize > 0)
			{
				palette = new int[paletteSize];
				for (int p = 0; p < paletteSize; ++p)
				{
					int entryOffset = paletteOffset + 4 * p;
					// Palette entries take 4 bytes each, and the first three bytes become the low,
					// middle and high bytes of the color.
					palette[p] = data[entryOffset] | (data[entryOffset + 1] << 8) | (data[entryOffset + 2] << 16);
				}
			}

			this.width = w;
			this.height = h;
			int size = this.width * this.height;
			if (this.pixels == null || size > this.pixels.Length)
				this.pixels = new int[size];

			for (int y = 0; y < this.height; ++y)
			{
				int index = y * this.width;
				// Rows are stored bottom-up, so output row y reads stored row height - y - 1.
				int offset = (this.height - y - 1) * rowBytes + dataOffset;
				switch (bitsPerPixel)
				{
					case 32:
						{
							for (int x = 0; x < this.width; ++x)
							{
								int pixel = data[offset++];
								pixel |= data[offset++] << 8;
								pixel |= data[offset++] << 16;
								if (useAlpha)
									pixel |= (data[offset++] ^ 0xff) << 24;
								else
									++offset;
								this.pixels[index++] = pixel;
							}

							break;
						}

					case 24:
						{
							for (int x = 0; x < this.width; ++x)
							{
								int pixel = data[offset++];
								pixel |= data[offset++] << 8;
								pixel |= data[offset++] << 16;
								this.pixels[index++] = pixel;
							}

							break;
						}

					case 16:
						{
							for (int x = 0; x < this.width; ++x)
							{
								int value = data[offset++] | (data[offset++] << 8);
								int blue = value & 31;
								// Expands each 5-bit channel to 8 bits by copying its top bits
								// into the low bits, so 31 maps to 255 and 0 stays 0.
								blue = (blue << 3) | (blue >> 2);
								int green = (value >> 5) & 31;
								green = (green << 3) | (green >> 2);
								int red = (value >> 10) & 31;
								red = (red << 3) | (red >> 2);
								this.pixels[index++] = (red << 16) | (green << 8) | blue;
							}

							break;
						}

					case 8:
						{
							for (int x = 0; x < this.width; ++x)
								this.pixels[index++] = palette[data[offset++]];

							break;
						}

					// handle 1, 2 and 4 bits depth
					case 1:
					case 2:
					case 4:
						{
							int mask = (1 << bitsPerPixel) - 1;
							int shift = 0;
							byte current = 0;
							for (int x = 0; x < this.width; ++x)
							{
								if (shift <= 0)
								{
									current = data[offset++];
									// Pixels are packed from the most significant bit; at 4 bits,
									// the first pixel of a byte uses shift 4 and the next uses
									// shift 0.
									shift = 8 - bitsPerPixel;
								}
								else
									shift -= bitsPerPixel;

								this.pixels[index++] = palette[(int)((uint)current >> shift) & mask];
							}

							break;
						}

					default:
						return false;
				}
			}

			return true;
		}

		internal int[] Pixels() { return pixels; }
		internal int Width() { return width; }
		internal int Height() { return height; }
	}

}
