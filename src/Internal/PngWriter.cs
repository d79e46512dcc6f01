/*
 * Serializes an image and its metadata as a PNG-style stream of chunks: a raw signature, then
 * chunks that each hold a length, a type code, a payload and a checksum. Every public writer goes
 * through BeginChunk, the Put helpers and EndChunk, which share one running checksum, so chunks
 * must be written one at a time and never interleaved. WriteHeader must come first because it
 * records the width, height, depth, colour type and interlacing that WriteImage and the nested
 * IdatStream later read. WriteImage turns pixels into filtered scanlines, optionally split into
 * seven interlace passes, and deflates them into chunks of at most 32768 bytes. BitmaskWriter
 * separately writes a 1-bit-per-pixel mask with a variable-length integer header.
 */
using System;
using System.IO;

namespace ChartDirector.Internal
{
    /// <summary>
    /// Holds the header settings and the stream for one image, so each instance is meant for
    /// writing a single file from signature to WriteEnd.
    /// </summary>
    internal class PngWriter
    {
        /// <summary>
        /// Destination for every byte; only RawByte, RawBytes and RawInt32 touch it directly.
        /// </summary>
        private Stream output;
        /// <summary>
        /// Image geometry and format from WriteHeader; WritePass relies on them to size and walk
        /// each scanline.
        /// </summary>
        private int width;
        private int height;
        private int bitDepth;
        private int colorType;
        /// <summary>
        /// When true, WriteImage emits the seven-pass interlaced layout instead of plain
        /// top-to-bottom rows.
        /// </summary>
        private bool interlaced;
        /// <summary>
        /// Running checksum of the current chunk's type and payload; BeginChunk resets it and
        /// EndChunk emits its value.
        /// </summary>
        private Checksum crc = new Checksum();

        internal PngWriter(Stream stream)
        {
            this.output = stream;
        }

        internal void WriteHeader(int width, int height, int bitDepth, int colorType, bool interlaced)
        {
            // The two signature words go through RawInt32, not PutInt32, so they stay outside
            // every chunk checksum.
            this.RawInt32(-1991225785);
            this.RawInt32(218765834);
            // Stored before the header chunk is written because WritePass and IdatStream read
            // these fields later.
            this.width = width;
            this.height = height;
            this.bitDepth = bitDepth;
            this.colorType = colorType;
            this.interlaced = interlaced;
            // Compression and filter method are both passed as 0; the interlace flag becomes 1 or
            // 0.
            this.WriteHeaderChunk(width, height, bitDepth, colorType, interlaced ? 1 : 0, 0, 0);
        }

        /// <summary>
        /// Payload is 13 bytes: two 4-byte dimensions plus five single bytes; the fields are
        /// written in a different order from the parameter list.
        /// </summary>
        private void WriteHeaderChunk(int width, int height, int bitDepth, int colorType, int interlaceMethod, int compressionMethod, int filterMethod)
        {
            this.BeginChunk(1229472850, 13);
            this.PutInt32(width);
            this.PutInt32(height);
            this.PutByte(bitDepth);
            this.PutByte(colorType);
            this.PutByte(compressionMethod);
            this.PutByte(filterMethod);
            this.PutByte(interlaceMethod);
            this.EndChunk();
        }

        /// <summary>
        /// Packs the first count colours as 3 bytes each (red, green, blue from bits 16, 8 and 0);
        /// any top alpha byte is dropped and colors must hold at least count entries.
        /// </summary>
        internal void WritePalette(int[] colors, int count)
        {
            byte[] data = new byte[count * 3];
            int pos = 0;
            for (int i = 0; i < count; i++)
            {
                int color = colors[i];
                data[pos++] = (byte)(color >> 16);
                data[pos++] = (byte)(color >> 8);
                data[pos++] = (byte)color;
            }
            // A count of 0 gives an empty payload, which WriteChunk still writes as a zero-length
            // chunk.
            this.WriteChunk(1347179589, data);
        }

        /// <summary>
        /// Takes one int per pixel in row-major order, width times height entries, encoded as
        /// WritePass expects for the header's colour type.
        /// </summary>
        internal void WriteImage(int[] pixels, int level)
        {
            // The stream is created per call and Finish must run at the end, or the last partly
            // filled compressed chunk is never written.
            PngWriter.IdatStream stream = new PngWriter.IdatStream(this, 32768, level);
            if (this.interlaced)
            {
                // Each of the seven passes takes its start offset and stride from Adam7Passes and
                // writes its own scanlines into the same compressed stream.
                for (int pass = 0; pass < 7; pass++)
                    this.WritePass(stream, pixels, Adam7Passes.StartX[pass], Adam7Passes.StartY[pass], Adam7Passes.StepX[pass], Adam7Passes.StepY[pass]);
            }
            else
                this.WritePass(stream, pixels, 0, 0, 1, 1);
            stream.Finish();
        }

        /// <summary>
        /// Byte overload for palette or grey data with depths up to 8; it shares the stream
        /// handling of the int overload.
        /// </summary>
        internal void WriteImage(byte[] pixels, int level)
        {
            PngWriter.IdatStream stream = new PngWriter.IdatStream(this, 32768, level);
            if (this.interlaced)
            {
                for (int pass = 0; pass < 7; pass++)
                    this.WritePass(stream, pixels, Adam7Passes.StartX[pass], Adam7Passes.StartY[pass], Adam7Passes.StepX[pass], Adam7Passes.StepY[pass]);
            }
            else
                this.WritePass(stream, pixels, 0, 0, 1, 1);
            stream.Finish();
        }

        /// <summary>
        /// Writes every scanline of one pass: the line buffer is sized once from the pass width,
        /// filled per row by colour type and bit depth, then sent to the stream behind a 0 filter
        /// byte.
        /// </summary>
        private void WritePass(PngWriter.IdatStream stream, int[] pixels, int startX, int startY, int stepX, int stepY)
        {
            // A pass whose start lies outside a small image contributes no rows at all, not even
            // filter bytes.
            if (startX >= this.width || startY >= this.height)
                return;
            // Ceiling division gives the pixels this pass takes from each row; for width 10,
            // startX 1 and stepX 2 it is (10-1+2-1)/2 = 5.
            int pixelsPerRow = (this.width - startX + stepX - 1) / stepX;
            int rowBytes = pixelsPerRow;
            if (this.bitDepth < 8)
            {
                // Sub-byte depths pack several pixels per byte, rounding up; depth 2 with 5 pixels
                // gives 4 per byte and 2 row bytes.
                int pixelsPerByte = 8 / this.bitDepth;
                rowBytes = (pixelsPerRow + pixelsPerByte - 1) / pixelsPerByte;
            }
            else
            {
                // At depth 8 or 16 each sample takes bitDepth/8 bytes, then the switch multiplies
                // by the channel count: 3 for type 2, 4 for type 6, 2 for type 4.
                rowBytes = rowBytes * (this.bitDepth >> 3);
                switch (this.colorType)
                {
                    case 2:
                        rowBytes *= 3;
                        break;
                    case 6:
                        rowBytes = rowBytes * 4;
                        break;
                    case 4:
                        rowBytes = rowBytes * 2;
                        break;
                }
            }
            // Reused for every row of the pass; each row rewrites it from index 0.
            byte[] lineBuffer = new byte[rowBytes];
            for (int line = startY; line < this.height; line += stepY)
            {
                // rowEnd is the end of the full image row, so stepping by stepX from rowStart
                // picks exactly the pass's pixels.
                int rowStart = line * this.width + startX;
                int rowEnd = line * this.width + this.width;
                int pos = 0;
                switch (this.colorType)
                {
                    case 2:
                        for (int index = rowStart; index < rowEnd; index += stepX)
                        {
                            // Red, green and blue come from bits 16, 8 and 0; 0x00FF8000 yields
                            // 255, 128, 0.
                            int color = pixels[index];
                            lineBuffer[pos++] = (byte)(color >> 16);
                            lineBuffer[pos++] = (byte)(color >> 8);
                            lineBuffer[pos++] = (byte)color;
                        }
                        break;
                    case 6:
                        for (int index = rowStart; index < rowEnd; index += stepX)
                        {
                            int color = pixels[index];
                            lineBuffer[pos++] = (byte)(color >> 16);
                            lineBuffer[pos++] = (byte)(color >> 8);
                            lineBuffer[pos++] = (byte)color;
                            // The top byte is inverted to make alpha, so a top byte of 0 gives
                            // alpha 255 (opaque) and 0xFF gives 0.
                            lineBuffer[pos++] = (byte)(color >> 24 ^ 255);
                        }
                        break;
                    // Grey plus alpha: at depth 8 the low byte is grey and bits 8 to 15 are
                    // inverted alpha; at depth 16 the low 16 bits are grey and bits 16 to 31 are
                    // inverted alpha.
                    case 4:
                        if (this.bitDepth == 8)
                        {
                            for (int index = rowStart; index < rowEnd; index += stepX)
                            {
                                int value = pixels[index];
                                lineBuffer[pos++] = (byte)value;
                                lineBuffer[pos++] = (byte)(value >> 8 ^ 255);
                            }
                        }
                        else
                        {
                            for (int index = rowStart; index < rowEnd; index += stepX)
                            {
                                int value = pixels[index];
                                lineBuffer[pos++] = (byte)(value >> 8);
                                lineBuffer[pos++] = (byte)value;
                                // Alpha is 65535 minus the stored 16-bit value, so 0 in the upper
                                // half means fully opaque.
                                int alpha = 65535 - (value >> 16 & 65535);
                                lineBuffer[pos++] = (byte)(alpha >> 8);
                                lineBuffer[pos++] = (byte)alpha;
                            }
                        }
                        break;
                    // Grey and palette share the same sample writing; only the bit depth decides
                    // the layout.
                    case 0:
                    case 3:
                        switch (this.bitDepth)
                        {
                            case 8:
                                for (int index = rowStart; index < rowEnd; index += stepX)
                                    lineBuffer[pos++] = (byte)pixels[index];
                                break;
                            case 16:
                                for (int index = rowStart; index < rowEnd; index += stepX)
                                {
                                    int value = pixels[index];
                                    lineBuffer[pos++] = (byte)(value >> 8);
                                    lineBuffer[pos++] = (byte)value;
                                }
                                break;
                            default:
                                // mask keeps only the low bitDepth bits of each value, so a 5 at
                                // depth 2 is written as 1.
                                int mask = (1 << this.bitDepth) - 1;
                                int bits = 0;
                                byte packed = 0;
                                for (int index = rowStart; index < rowEnd; index += stepX)
                                {
                                    // Samples fill each byte from the high bits down; at depth 2
                                    // the values 3, 1, 2 build 54 after three pixels.
                                    packed = (byte)(packed << this.bitDepth);
                                    packed = (byte)(packed | (byte)(pixels[index] & mask));
                                    bits += this.bitDepth;
                                    if (bits >= 8)
                                    {
                                        lineBuffer[pos++] = packed;
                                        packed = 0;
                                        bits = 0;
                                    }
                                }
                                // A row ending mid-byte is shifted to the high end and
                                // zero-padded; 54 with 6 bits used becomes 216.
                                if (bits > 0)
                                {
                                    packed = (byte)(packed << 8 - bits);
                                    lineBuffer[pos++] = packed;
                                }
                                break;
                        }
                        break;
                }
                // Each scanline starts with filter type 0, so the pixel bytes are stored without
                // prediction.
                stream.WriteByte(0);
                stream.Write(lineBuffer);
            }
        }

        /// <summary>
        /// Same pass logic as the int version for byte samples, limited to grey or palette data.
        /// </summary>
        private void WritePass(PngWriter.IdatStream stream, byte[] pixels, int startX, int startY, int stepX, int stepY)
        {
            if (startX >= this.width || startY >= this.height)
                return;
            int pixelsPerRow = (this.width - startX + stepX - 1) / stepX;
            // 8 / bitDepth is the pixels per byte, so this overload handles depths of at most 8.
            int pixelsPerByte = 8 / this.bitDepth;
            byte[] lineBuffer = new byte[(pixelsPerRow + pixelsPerByte - 1) / pixelsPerByte];
            for (int line = startY; line < this.height; line += stepY)
            {
                int rowStart = line * this.width + startX;
                int rowEnd = line * this.width + this.width;
                int pos = 0;
                // At depth 8 bytes are copied straight; lower depths are packed high-bit-first as
                // in the int version.
                if (this.bitDepth == 8)
                {
                    for (int index = rowStart; index < rowEnd; index += stepX)
                        lineBuffer[pos++] = pixels[index];
                }
                else
                {
                    int mask = (1 << this.bitDepth) - 1;
                    int bits = 0;
                    byte packed = 0;
                    for (int index = rowStart; index < rowEnd; index += stepX)
                    {
                        packed = (byte)(packed << this.bitDepth);
                        packed = (byte)(packed | pixels[index] & mask);
                        bits += this.bitDepth;
                        if (bits >= 8)
                        {
                            lineBuffer[pos++] = packed;
                            packed = 0;
                            bits = 0;
                        }
                    }
                    if (bits > 0)
                    {
                        packed = (byte)(packed << 8 - bits);
                        lineBuffer[pos++] = packed;
                    }
                }
                // Like the int version, every row, including a padded final byte, is preceded by a
                // 0 filter byte.
                stream.WriteByte(0);
                stream.Write(lineBuffer);
            }
        }

        /// <summary>
        /// Writes a chunk with no payload; a null array gives length 0 and PutBytes skips it, so
        /// only length, type and checksum are written.
        /// </summary>
        internal void WriteEnd()
        {
            this.WriteChunk(1229278788, (byte[])null);
        }

        /// <summary>
        /// One-byte payload holding the rendering intent unchanged.
        /// </summary>
        internal void WriteSrgb(int renderingIntent)
        {
            this.BeginChunk(1934772034, 1);
            this.PutByte(renderingIntent);
            this.EndChunk();
        }

        /// <summary>
        /// Gamma is stored as an integer scaled by 100000 and rounded; 0.45455 becomes 45455.
        /// </summary>
        internal void WriteGamma(double gamma)
        {
            this.BeginChunk(1732332865, 4);
            // Adding 0.5 before truncating rounds halves up for non-negative values.
            this.PutInt32((int)(gamma * 100000.0 + 0.5));
            this.EndChunk();
        }

        /// <summary>
        /// Eight values, each scaled by 100000 and rounded, fill the 32-byte payload; white point
        /// first, then red, green and blue.
        /// </summary>
        internal void WriteChromaticities(double whiteX, double whiteY, double redX, double redY, double greenX, double greenY, double blueX, double blueY)
        {
            this.BeginChunk(1665684045, 32);
            this.PutInt32((int)(whiteX * 100000.0 + 0.5));
            this.PutInt32((int)(whiteY * 100000.0 + 0.5));
            this.PutInt32((int)(redX * 100000.0 + 0.5));
            this.PutInt32((int)(redY * 100000.0 + 0.5));
            this.PutInt32((int)(greenX * 100000.0 + 0.5));
            this.PutInt32((int)(greenY * 100000.0 + 0.5));
            this.PutInt32((int)(blueX * 100000.0 + 0.5));
            this.PutInt32((int)(blueY * 100000.0 + 0.5));
            this.EndChunk();
        }

        /// <summary>
        /// Writes three chunks in a fixed order with fixed values; 0.3127 is stored as 31270.
        /// </summary>
        internal void WriteColorInfo(int renderingIntent)
        {
            this.WriteSrgb(renderingIntent);
            // The gamma constant is near 1/2.2.
            this.WriteGamma(0.45455);
            this.WriteChromaticities(0.3127, 0.329, 0.64, 0.33, 0.3, 0.6, 0.15, 0.06);
        }

        /// <summary>
        /// The name is written null-terminated, then a 0 method byte, then the deflated bytes; the
        /// declared length is name chars plus compressed size plus those two bytes.
        /// </summary>
        internal void WriteInternationalText(string name, byte[] profile)
        {
            profile = this.Compress(profile);
            // Compressing first is needed because the chunk length must be known before BeginChunk
            // writes it.
            this.BeginChunk(1766015824, (name == null ? 0 : name.Length) + profile.Length + 2);
            this.PutNullTerminated(name);
            this.PutByte(0);
            this.PutBytes(profile);
            this.EndChunk();
        }

        /// <summary>
        /// The four overloads differ only in how many one-byte values they write: 1, 2, 3 or 4.
        /// </summary>
        internal void WriteSignificantBits(int gray)
        {
            this.BeginChunk(1933723988, 1);
            this.PutByte(gray);
            this.EndChunk();
        }

        internal void WriteSignificantBits(int gray, int alpha)
        {
            this.BeginChunk(1933723988, 2);
            this.PutByte(gray);
            this.PutByte(alpha);
            this.EndChunk();
        }

        internal void WriteSignificantBits(int red, int green, int blue)
        {
            this.BeginChunk(1933723988, 3);
            this.PutByte(red);
            this.PutByte(green);
            this.PutByte(blue);
            this.EndChunk();
        }

        internal void WriteSignificantBits(int red, int green, int blue, int alpha)
        {
            this.BeginChunk(1933723988, 4);
            this.PutByte(red);
            this.PutByte(green);
            this.PutByte(blue);
            this.PutByte(alpha);
            this.EndChunk();
        }

        /// <summary>
        /// Writes the alpha array as-is, one byte per palette entry; its length is the chunk
        /// length.
        /// </summary>
        internal void WriteTransparencyData(byte[] alphas)
        {
            this.BeginChunk(1951551059, alphas.Length);
            this.PutBytes(alphas);
            this.EndChunk();
        }

        /// <summary>
        /// Each channel of a packed colour becomes a 16-bit value with a zero high byte; 0x00336699
        /// gives 0x0033, 0x0066, 0x0099.
        /// </summary>
        internal void WriteTransparencyColor(int color)
        {
            this.BeginChunk(1951551059, 6);
            this.PutInt16(color >> 16 & 255);
            this.PutInt16(color >> 8 & 255);
            this.PutInt16(color & 255);
            this.EndChunk();
        }

        /// <summary>
        /// A single 16-bit grey value, so callers pass values in the full 0 to 65535 range.
        /// </summary>
        internal void WriteTransparencyGray(int gray)
        {
            this.BeginChunk(1951551059, 2);
            this.PutInt16(gray);
            this.EndChunk();
        }

        /// <summary>
        /// Two bytes per frequency, big-endian; values above 65535 keep only their low 16 bits.
        /// </summary>
        internal void WriteHistogram(int[] frequencies)
        {
            this.BeginChunk(1749635924, frequencies.Length * 2);
            for (int i = 0; i < frequencies.Length; i++)
                this.PutInt16(frequencies[i]);
            this.EndChunk();
        }

        /// <summary>
        /// Seven bytes: a 16-bit year then one byte each for month, day, hour, minute and second,
        /// taken from time as given with no time zone conversion.
        /// </summary>
        internal void WriteTime(DateTime time)
        {
            this.BeginChunk(1950960965, 7);
            this.PutInt16(time.Year);
            this.PutByte(time.Month);
            this.PutByte(time.Day);
            this.PutByte(time.Hour);
            this.PutByte(time.Minute);
            this.PutByte(time.Second);
            this.EndChunk();
        }

        /// <summary>
        /// The three background forms share one type code and differ only by payload size: 2, 6 or
        /// 1 bytes.
        /// </summary>
        internal void WriteBackgroundGray(int gray)
        {
            this.BeginChunk(1649100612, 2);
            this.PutInt16(gray);
            this.EndChunk();
        }

        internal void WriteBackgroundColor(int red, int green, int blue)
        {
            this.BeginChunk(1649100612, 6);
            this.PutInt16(red);
            this.PutInt16(green);
            this.PutInt16(blue);
            this.EndChunk();
        }

        internal void WriteBackgroundIndex(int index)
        {
            this.BeginChunk(1649100612, 1);
            this.PutByte(index);
            this.EndChunk();
        }

        /// <summary>
        /// Keyword and text are written one byte per char with a 0 separator; each char keeps only
        /// its low 8 bits, so the length counts chars.
        /// </summary>
        internal void WriteText(string keyword, string text)
        {
            // A null keyword or text counts as 0 chars and writes nothing, leaving only the
            // separator.
            this.BeginChunk(1950701684, (keyword == null ? 0 : keyword.Length) + (text == null ? 0 : text.Length) + 1);
            this.PutNullTerminated(keyword);
            this.PutString(text);
            this.EndChunk();
        }

        /// <summary>
        /// Text is cut to one byte per char and deflated; the payload is keyword, 0 terminator, 0
        /// method byte, compressed data.
        /// </summary>
        internal void WriteCompressedText(string keyword, string text)
        {
            byte[] data = this.CompressLatin1(text);
            // +2 covers the keyword terminator and the method byte.
            this.BeginChunk(2052348020, (keyword == null ? 0 : keyword.Length) + (data == null ? 0 : data.Length) + 2);
            this.PutNullTerminated(keyword);
            this.PutByte(0);
            this.PutBytes(data);
            this.EndChunk();
        }

        /// <summary>
        /// Writes keyword, compression flag, method byte, language, translated keyword and text in
        /// that order; translated keyword and text are UTF-8 while keyword and language use one
        /// byte per char.
        /// </summary>
        internal void WriteIccProfile(string keyword, string language, string translatedKeyword, string text, bool compressed)
        {
            // Text is UTF-8 encoded before optional compression, so the flag describes the encoded
            // bytes.
            byte[] textBytes = this.EncodeUtf8(text);
            if (compressed)
                textBytes = this.Compress(textBytes);
            byte[] translatedBytes = this.EncodeUtf8(translatedKeyword);
            // +3 counts the keyword terminator, the flag byte and the method byte; the next two
            // lines add each terminated field.
            int length = (keyword == null ? 0 : keyword.Length) + 3;
            length = length + ((language == null ? 0 : language.Length) + 1);
            length = length + ((translatedBytes == null ? 0 : translatedBytes.Length) + 1);
            length += ((textBytes == null ? 0 : textBytes.Length));
            this.BeginChunk(1767135348, length);
            this.PutNullTerminated(keyword);
            this.PutByte(compressed ? 1 : 0);
            this.PutByte(0);
            this.PutNullTerminated(language);
            this.PutBytes(translatedBytes);
            this.PutByte(0);
            this.PutBytes(textBytes);
            this.EndChunk();
        }

        /// <summary>
        /// Each entry takes 6 bytes: red, green, blue, inverted alpha and a 16-bit frequency;
        /// frequencies must have at least as many entries as colors.
        /// </summary>
        internal void WriteSuggestedPalette(string name, int[] colors, int[] frequencies)
        {
            // +2 covers the name terminator and the sample depth byte written next.
            this.BeginChunk(1934642260, (name == null ? 0 : name.Length) + 2 + colors.Length * 6);
            this.PutNullTerminated(name);
            this.PutByte(8);
            for (int i = 0; i < colors.Length; i++)
            {
                int color = colors[i];
                this.PutByte(color >> 16);
                this.PutByte(color >> 8);
                this.PutByte(color);
                // As in the image data, the top byte is inverted, so 0 there stores alpha 255.
                this.PutByte(color >> 24 ^ 255);
                this.PutInt16(frequencies[i]);
            }
            this.EndChunk();
        }

        /// <summary>
        /// Nine bytes: two 32-bit densities and a one-byte unit code passed through unchanged.
        /// </summary>
        internal void WritePhysicalDimensions(int pixelsPerUnitX, int pixelsPerUnitY, int unit)
        {
            this.BeginChunk(1883789683, 9);
            this.PutInt32(pixelsPerUnitX);
            this.PutInt32(pixelsPerUnitY);
            this.PutByte(unit);
            this.EndChunk();
        }

        /// <summary>
        /// Chunk with a slice of data as payload; offset and length must lie within data.
        /// </summary>
        private void WriteChunk(int type, byte[] data, int offset, int length)
        {
            this.BeginChunk(type, length);
            this.PutBytes(data, offset, length);
            this.EndChunk();
        }

        private void WriteChunk(int type, byte[] data)
        {
            // A null array becomes a zero-length chunk.
            this.WriteChunk(type, data, 0, data == null ? 0 : data.Length);
        }

        /// <summary>
        /// Deflates a whole array in memory and returns the result; null stays null so callers can
        /// treat a missing value as an empty payload.
        /// </summary>
        private byte[] Compress(byte[] data)
        {
            if (data == null)
                return null;
            MemoryStream buffer = new MemoryStream();
            DeflaterOutputStream compressor = new DeflaterOutputStream(buffer);
            compressor.Write(data, 0, data.Length);
            // Close comes before ToArray so anything the compressor emits on closing is in the
            // buffer.
            compressor.Close();
            return buffer.ToArray();
        }

        /// <summary>
        /// Each char keeps only its low 8 bits, so chars above 255 lose their high byte.
        /// </summary>
        private byte[] CompressLatin1(string text)
        {
            if (text == null)
                return null;
            byte[] data = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
                data[i] = (byte)text[i];
            return this.Compress(data);
        }

        /// <summary>
        /// Encodes in two passes: the first counts bytes so the array is sized exactly, the second
        /// fills it with the same branches.
        /// </summary>
        private byte[] EncodeUtf8(string text)
        {
            if (text == null)
                return null;
            int length = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                // Char 0 is not in the one-byte range, so it goes to the two-byte branch and
                // becomes 0xC0 0x80.
                if (ch >= 1 && ch <= 127)
                    length++;
                else if (ch > 2047)
                    length += 3;
                else
                    length += 2;
            }
            // Each UTF-16 code unit is encoded on its own, so a surrogate pair becomes two 3-byte
            // sequences.
            byte[] data = new byte[length];
            length = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch >= 1 && ch <= 127)
                    data[length++] = (byte)ch;
                else if (ch > 2047)
                {
                    // Three-byte form for chars above 2047: 4 high bits, then two groups of 6,
                    // each continuation byte marked with 128.
                    data[length++] = (byte)(224 | ch >> 12 & 15);
                    data[length++] = (byte)(128 | ch >> 6 & 63);
                    data[length++] = (byte)(128 | ch & 63);
                }
                else
                {
                    // Two-byte form: 'é' (233) gives 192|3 = 0xC3 and 128|41 = 0xA9.
                    data[length++] = (byte)(192 | ch >> 6 & 31);
                    data[length++] = (byte)(128 | ch & 63);
                }
            }
            return data;
        }

        /// <summary>
        /// Opens a chunk; length must equal the payload bytes put before EndChunk, and nothing here
        /// checks it.
        /// </summary>
        private void BeginChunk(int type, int length)
        {
            // The length goes out raw, outside the checksum, before the reset so it cannot affect
            // the new chunk's value.
            this.RawInt32(length);
            this.crc.Reset();
            // The type goes through PutInt32, so it is the first input to the fresh checksum.
            this.PutInt32(type);
        }

        /// <summary>
        /// Closes the chunk by writing the checksum over type and payload raw, so the checksum does
        /// not cover itself.
        /// </summary>
        private void EndChunk()
        {
            this.RawInt32((int)this.crc.GetValue());
        }

        /// <summary>
        /// Big-endian: the highest byte first, each fed to the checksum.
        /// </summary>
        private void PutInt32(int value)
        {
            this.PutByte(value >> 24);
            this.PutByte(value >> 16);
            this.PutByte(value >> 8);
            this.PutByte(value);
        }

        private void PutInt16(int value)
        {
            this.PutByte(value >> 8);
            this.PutByte(value);
        }

        /// <summary>
        /// Every payload byte goes to the checksum before the stream, so Put and Raw calls differ
        /// only in checksum coverage.
        /// </summary>
        private void PutByte(int value)
        {
            this.crc.Update(value);
            this.RawByte(value);
        }

        private void PutBytes(byte[] data, int offset, int length)
        {
            // A zero length skips both checksum and stream, so empty or null payloads add nothing.
            if (length == 0)
                return;
            this.crc.Update(data, offset, length);
            this.RawBytes(data, offset, length);
        }

        private void PutBytes(byte[] data)
        {
            if (data == null)
                return;
            this.PutBytes(data, 0, data.Length);
        }

        /// <summary>
        /// Each char is passed as an int; RawByte keeps only its low 8 bits.
        /// </summary>
        private void PutString(string text)
        {
            if (text == null)
                return;
            int i = 0;
            while (i < text.Length)
            {
                this.PutByte(text[i]);
                i++;
            }
        }

        /// <summary>
        /// Writes the string then a 0 byte; a null string writes only the 0.
        /// </summary>
        private void PutNullTerminated(string text)
        {
            this.PutString(text);
            this.PutByte(0);
        }

        /// <summary>
        /// Big-endian like PutInt32 but outside the checksum; used for the signature, chunk lengths
        /// and checksums.
        /// </summary>
        private void RawInt32(int value)
        {
            this.RawByte(value >> 24);
            this.RawByte(value >> 16);
            this.RawByte(value >> 8);
            this.RawByte(value);
        }

        private void RawByte(int value)
        {
            // The cast keeps only the low 8 bits, so callers can pass shifted ints without
            // masking.
            this.output.WriteByte((byte)value);
        }

        private void RawBytes(byte[] data, int offset, int length)
        {
            this.output.Write(data, offset, length);
        }

        /// <summary>
        /// Collects deflated scanline data in a fixed buffer and writes it as chunks: each full
        /// buffer becomes one chunk, and Finish writes whatever remains.
        /// </summary>
        private class IdatStream
        {
            /// <summary>
            /// Gives access to the writer's private WriteChunk and its header fields, which a
            /// nested class may use.
            /// </summary>
            internal PngWriter Owner;
            private DeflateParams deflater;
            private byte[] buffer;
            /// <summary>
            /// Bytes of buffer filled with output not yet written as a chunk.
            /// </summary>
            private int count;
            /// <summary>
            /// Reused one-byte array so WriteByte does not allocate a new array per filter byte.
            /// </summary>
            private byte[] single = new byte[1];

            internal IdatStream(PngWriter owner, int bufferSize, int level)
            {
                this.Owner = owner;
                this.deflater = new DeflateParams();
                this.deflater.SetLevel(level);
                this.buffer = new byte[bufferSize];
                this.count = 0;
                // Palette images and sub-byte depths switch the compressor to a different
                // strategy; this reads header fields, so WriteHeader must have run.
                if (owner.colorType == 3 || owner.bitDepth < 8)
                    this.deflater.SetStrategy(DeflateStrategy.Alternate);
            }

            internal void Write(byte[] data)
            {
                if (data == null)
                    return;
                this.deflater.Deflate(data);
                // Output is drained until the compressor asks for more input, so the data is
                // consumed before the caller reuses its buffer.
                while (!this.deflater.NeedsInput())
                    this.Drain();
            }

            internal void WriteByte(int value)
            {
                this.single[0] = (byte)value;
                this.Write(this.single);
            }

            /// <summary>
            /// Ends compression and drains the remaining output; after this, no more data can be
            /// written.
            /// </summary>
            internal void Finish()
            {
                this.deflater.Finish();
                while (!this.deflater.IsFinished())
                    this.Drain();
                // Only a partly filled buffer is written here, since full buffers were already
                // written by Drain; an empty remainder adds no chunk.
                if (this.count > 0)
                    this.Owner.WriteChunk(1229209940, this.buffer, 0, this.count);
            }

            private void Drain()
            {
                // Reads only into the unused tail of the buffer, so count grows until it reaches
                // the buffer size.
                this.count += this.deflater.ReadOutput(this.buffer, this.count, this.buffer.Length - this.count);
                if (this.count >= this.buffer.Length)
                {
                    // A full buffer is written whole and count returns to 0 for the next chunk.
                    this.Owner.WriteChunk(1229209940, this.buffer);
                    this.count = 0;
                }
            }
        }
    }

    /// <summary>
    /// Writes a bare 1-bit-per-pixel mask: a two-zero-byte prefix, width and height as
    /// variable-length integers, then packed rows.
    /// </summary>
    internal class BitmaskWriter
    {
        /// <summary>
        /// Writes value in 7-bit groups, high group first, setting bit 128 on all but the last
        /// byte; 300 gives 130, 44.
        /// </summary>
        private static void WriteMultiByteInt(Stream stream, int value)
        {
            int byteCount;
            // Each mask tests the next 7-bit group from the top, so byteCount is the fewest bytes
            // that hold every set bit; the top group holds only 4 bits.
            if ((value & -268435456) != 0)
                byteCount = 5;
            else if ((value & 266338304) != 0)
                byteCount = 4;
            else if ((value & 2080768) != 0)
                byteCount = 3;
            else if ((value & 16256) != 0)
                byteCount = 2;
            else
                byteCount = 1;
            if (byteCount >= 5)
                stream.WriteByte((byte)(value >> 28 & 15 | 128));
            if (byteCount >= 4)
                stream.WriteByte((byte)(value >> 21 & 127 | 128));
            if (byteCount >= 3)
                stream.WriteByte((byte)(value >> 14 & 127 | 128));
            if (byteCount >= 2)
                stream.WriteByte((byte)(value >> 7 & 127 | 128));
            // The last byte has bit 128 clear, marking the end of the number.
            stream.WriteByte((byte)(value & 127));
        }

        /// <summary>
        /// Uses only bit 0 of each pixel byte; rows are width pixels in row-major order.
        /// </summary>
        internal static void WriteBitmask(Stream stream, byte[] pixels, int width)
        {
            stream.WriteByte((byte)0);
            stream.WriteByte((byte)0);
            BitmaskWriter.WriteMultiByteInt(stream, width);
            // Height is rounded down, so trailing pixels that do not fill a row are ignored; width
            // 0 gives height 0 and no rows.
            int height = width == 0 ? 0 : pixels.Length / width;
            BitmaskWriter.WriteMultiByteInt(stream, height);
            for (int row = 0; row < height; row++)
            {
                int rowStart = row * width;
                int bits = 0;
                byte packed = 0;
                // Bits fill each byte from the high end, as in PngWriter's packing.
                for (int index = rowStart; index < rowStart + width; index++)
                {
                    packed = (byte)(packed << 1);
                    packed = (byte)(packed | (byte)(pixels[index] & 1));
                    // Eight pixels complete a byte, which is written at once.
                    if ((bits = bits + 1) >= 8)
                    {
                        stream.WriteByte(packed);
                        packed = 0;
                        bits = 0;
                    }
                }
                if (bits > 0)
                {
                    // Rows are padded to whole bytes; width 10 leaves 2 bits, shifted left by 6
                    // into the row's second byte.
                    packed = (byte)(packed << 8 - bits);
                    stream.WriteByte(packed);
                }
            }
        }
    }
}
