namespace ChartDirector.Internal
{
	// WBMP loader
	internal class WbmpDecoder
	{
		private int width;
		private int height;

		// variable length unsigned integer
		private static int ReadMultiByteInt(System.IO.Stream stream)
		{
			int value = 0;
			int b;
			do
			{
				b = stream.ReadByte();
				if (b < 0)
					throw new System.IO.IOException("Invalid WBMP format - unexpected EOF");
				value = ((value << 7) | (b & 0x7f));
			} while ((b & 0x80) != 0);
			return value;
		}

		// load the image file and return the file data as an array of integer
		internal int[] Decode(System.IO.Stream stream)
		{
			int type = stream.ReadByte();
			if (type != 0)
				throw new System.IO.IOException("Invalid WBMP format - WBMP type is " + type +
                    "???");
			ReadMultiByteInt(stream);		// headerField (unused) - typically 0
			width = System.Math.Max(0, ReadMultiByteInt(stream));
			height = System.Math.Max(0, ReadMultiByteInt(stream));

			int[] pixels = new int[width * height];

			// if image size = 0, return empty array	
			if (width == 0 || height == 0)
				return pixels;

			int rowBytes = (width + 7) / 8;
			byte[] buffer = new byte[rowBytes * height];
			if (MathUtil.ReadFully(stream, buffer, buffer.Length) != buffer.Length)
				throw new System.IO.IOException("Invalid WBMP format - unexpected EOF");

			int index = 0;		// array index

			// each bit is a pixel: 0 = black, 1 = white
			for (int y = 0; y < height; ++y)
			{
				int rowStart = y * rowBytes;
				for (int col = 0; col < rowBytes; ++col)
				{
					int bits = buffer[rowStart + col];
					int count = System.Math.Min(8, width - col * 8);
					for (int bit = 0; bit < count; ++bit)
						pixels[index++] = (((bits >> (7 - bit)) & 0x1) == 0) ? 
                            0 : (int)0xffffff;
				}
			}

			return pixels;
		}

		internal int Width() { return width; }
		internal int Height() { return height; }
	}

}
