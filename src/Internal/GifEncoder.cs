/*
 * Writes one palettized image as a complete GIF stream. The public Encode emits the header, screen
 * descriptor, global color table, an optional transparency extension and the image descriptor. It
 * then passes the pixel indexes, reordered into interlace passes when requested, to the private
 * LZW Encode. That method packs variable-width codes through WriteCode, buffers the bytes in accum
 * and releases them as length-prefixed sub-blocks through FlushChar. Code width, bit accumulator
 * and hash tables are instance state shared by these helpers, so SendFirstCode has to run before
 * any other code is sent.
 */
using System;
using System.IO;

namespace ChartDirector.Internal
{
    /// <summary>
    /// LZW encoder for GIF Images.
    /// </summary>
    internal class GifEncoder
    {
        private Stream mOut;
        /// <summary>
        /// Current LZW code width in bits. It stays zero until SendFirstCode sets it to the initial
        /// width.
        /// </summary>
        private int n_bits;
        /// <summary>
        /// Largest code that fits in n_bits. When the next code to assign exceeds it, SendCode
        /// widens the codes by one bit.
        /// </summary>
        private int maxcode;

        #region = Constructors =

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="outStream">Output stream</param>
        internal GifEncoder(Stream outStream)
        {
            mOut = outStream;
        }

        #endregion

        #region = Write =

        /// <summary>
        /// Only the low 8 bits are written, which lets callers pass rgb &gt;&gt; 16 or rgb &gt;&gt;
        /// 8 without masking.
        /// </summary>
        private void write(int @int)
        {
            mOut.WriteByte((byte)@int);
        }

        /// <summary>
        /// GIF stores 16-bit fields little-endian, so 300 is written as 0x2C then 0x01.
        /// </summary>
        private void WriteShort( int @int)
        {
            write(@int & 0xff);
            write(@int >> 8);
        }

        private void write( byte[] bytes, int offset, int length )
        {
            mOut.Write(bytes, offset, length);
        }

        #endregion

        #region = Encoding =

        /// <summary>
        /// Encode image using LZW compression.
        /// </summary>
        /// <param name="indexes">Image data</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="colorTab">Color lookup table</param>
        /// <param name="colorTabSize">Number of colors</param>
        /// <param name="interlaced">Make image interlaced</param>
        /// <param name="backgroundIndex">Background color index</param>
        /// <param name="transparentIndex">Transparent color index, negative if not set</param>
        internal void Encode(byte[] indexes, int width, int height, int[] colorTab, int colorTabSize, bool interlaced, int backgroundIndex,
                         int transparentIndex)
        {
            // Finds the bit count i of the smallest power of two that holds colorTabSize entries.
            // For 256, the value 255 stays positive through seven halvings (127 down to 1), so i
            // goes from 1 to 8. For 5 it gives i = 3 and colors = 8, and 1 or 2 give i = 1. The
            // table written below has exactly colors entries, so colorTab must hold at least that
            // many.
            colorTabSize = colorTabSize - 1;
            int i = 1;
            while ((colorTabSize = colorTabSize >> 1) > 0)
                i++;
            int colors = 1 << i;

            // Write GIF header
            write(0x47);	// G
            write(0x49);	// I
            write(0x46);	// F
            write(0x38);	// 8
            // Transparency needs the Graphic Control Extension, which only GIF89a defines;
            // otherwise the header reads GIF87a.
            write(transparentIndex < 0 ? 0x37 : 0x39);	// 7 or 9
            write(0x61);        // a

            WriteShort(width);		// Screen Width
            WriteShort(height);	// Screen Height

            // Packed field: 0x80 announces a global color table, (i - 1) << 4 is the color
            // resolution, and the low bits give a table of 2^i entries. For i = 8 the byte is
            // 0xF7.
            int byteVal = 0x80 | ((i - 1) << 4) | (i - 1);
            write(byteVal);		// Global Color Table
            write(backgroundIndex);                // Background Color
            write(0);		// Aspect Ratio

            for (var j = 0; j < colors; ++j)
            {
                int rgb = colorTab[j];
                write(rgb >> 16);// Red
                write(rgb >> 8);	// Green
                write(rgb);			// Blue
            }

            // Graphic Control Extension: introducer 0x21, label 0xF9, block size 4, then a packed
            // byte with only the transparency flag set, a zero delay, the transparent index and a
            // block terminator.
            if (transparentIndex >= 0)
            {
                // write GIF Graphics Control Extension
                write(0x21);
                write(0xf9);
                write(0x04);
                write(0x01);
                write(0x00);
                write(0x00);
                write(transparentIndex); //transparent color index
                write(0x00);
            }

            // Write GIF data
            write(0x2C);		// Image separator
            WriteShort(0);// Image left
            WriteShort(0);// Image top
            WriteShort(width);		// Image width
            WriteShort(height);	// Image height

            // The first row of each later pass (4, 2, then 1) is copied before j is compared with
            // height. Limiting interlacing to images taller than 8 rows keeps those rows inside
            // the image.
            if (height <= 8)
                interlaced = false;

            write(interlaced ? 0x40 : 0);  // 0x40 = interlaced flag

            // GIF's minimum code size is at least 2, so a two-color table (i = 1) still starts
            // with 2. The LZW codes themselves begin one bit wider than this.
            var initCodeSize = i <= 1 ? 2 : i;
            write(initCodeSize);

            if (interlaced)
            {
                var pixelData = new byte[width * height];
                var pixelDataOffset = 0;
                var j = 0;
                var k = 0;
                // Gathers rows in the four interlace passes: every 8th row from 0, every 8th from
                // 4, every 4th from 2, then every 2nd from 1. When j passes the last row, k moves
                // to the next pass and 8 >> k gives its start row. For height 10 the order is 0,
                // 8, 4, 2, 6, 1, 3, 5, 7, 9.
                while (k < 4)
                {
                    Array.Copy(indexes, j * width, pixelData, pixelDataOffset, width);
                    pixelDataOffset += width;
                    switch (k)
                    {
                        case 0:
                        case 1:
                            j += 8;
                            break;
                        case 2:
                            j += 4;
                            break;
                        case 3:
                            j += 2;
                            break;
                    }
                    if (j >= height)
                    {
                        k++;
                        j = 8 >> k;
                    }
                }
                Encode(initCodeSize + 1, pixelData, width * height);
            }
            else
            {
                Encode(initCodeSize + 1, indexes, width * height);
            }
            
            // A zero-length sub-block ends the image data, and 0x3B is the GIF trailer.
            write(0x00);
            write(0x3B);
        }

        /// <summary>
        /// currPixel holds the code of the longest string matched so far. Each next pixel either
        /// extends that string through a table hit, or causes its code to be sent and a new string
        /// to start at the pixel. With initBits 9 the clear code is 256, end-of-information is 257,
        /// and new strings are numbered from 258. pixels needs at least one entry, since the first
        /// is read before the loop.
        /// </summary>
        private void Encode(int initBits, byte[] pixels, int pixelCount)
        {
            int clearCode = 1 << (initBits - 1);
            int eoiCode = clearCode + 1;
            int freeCode = clearCode + 2;               // first entry beyond special eoi and clear code

            // Doubling 5003 until it reaches 65536 takes four steps, so shift ends at 4. Because
            // outPixel << 4 is at most 4080 and currPixel stays below 4096, every hash index stays
            // under 4096, inside HashSize.
            int shift = 8;
            while (((HashSize << 8 - shift) < 65536))
            {
                shift--;
            }

            ResetCodeTable();
            ResetOutputStream();
            SendFirstCode(clearCode, initBits);

            int offset = 0;
            int currPixel = (pixels[offset++] & 0xff);
            while (offset < pixelCount)
            {
                int outPixel = (pixels[offset++] & 0xff);
                // The key puts the pixel above bit 12 and the prefix code below it. Prefix codes
                // never exceed 4095, so each distinct pair gets its own key.
                int searchCode = ((outPixel << 12) + currPixel);
                int tableIndex = Probe((outPixel << shift) ^ currPixel, searchCode);

                if (hashTable[tableIndex] == searchCode)
                {
                    currPixel = codeTable[tableIndex];
                }
                else
                {
                    SendCode(currPixel, freeCode);
                    currPixel = outPixel;

                    // After code 4095 is assigned, freeCode reaches 4096 and the table is full.
                    // Instead of adding an entry, the table is emptied and a clear code is sent so
                    // decoding restarts with fresh codes.
                    if (freeCode < MaxMaxCode)
                    {
                        hashTable[tableIndex] = searchCode;
                        codeTable[tableIndex] = freeCode++;
                    }
                    else
                    {
                        ResetCodeTable();
                        freeCode = clearCode + 2;
                        SendClearCode(clearCode, initBits);
                    }
                }
            }

            // Sends the pending string and the end-of-information code, then flushes any partial
            // byte and the last sub-block.
            SendCode(currPixel, freeCode);
            SendCode(eoiCode, freeCode);
            FlushOutput();
        }

        /// <summary>
        /// The clear code is sent at initBits here, and n_bits and maxcode are set for every later
        /// SendCode.
        /// </summary>
        private void SendFirstCode( int code, int bits )
        {
            WriteCode( code, bits );
            SetMaxCode( bits );
        }

        /// <summary>
        /// nextCode is the code about to be assigned, and the width grows once it no longer fits.
        /// At 12 bits maxcode is 4096 and freeCode never passes 4096, so the width stops at 12.
        /// </summary>
        private void SendCode( int code, int nextCode )
        {
            WriteCode( code, n_bits );
            if ( nextCode > maxcode )
                SetMaxCode( n_bits + 1 );
        }

        /// <summary>
        /// The clear code is written at the width still in effect, then the width returns to
        /// initBits.
        /// </summary>
        private void SendClearCode( int code, int bits )
        {
            WriteCode( code, n_bits );
            SetMaxCode( bits );
        }

        /// <summary>
        /// -1 marks an empty slot. codeTable is left alone because a slot's code is read only after
        /// its key has matched.
        /// </summary>
        private void ResetCodeTable()
        {
            MathUtil.Fill<int>( hashTable, -1 );
        }

        /// <summary>
        /// Collisions step down by HashSize - hashIndex (or by 1 from slot 0), wrapping at zero,
        /// until the key or an empty slot turns up. 5003 is prime, so this fixed step can reach
        /// every slot. At most 3838 entries (258 to 4095) are stored, so an empty slot always
        /// exists.
        /// </summary>
        private int Probe( int hashIndex, int hashCode )
        {
            int offset = hashIndex == 0 ? 1 : HashSize - hashIndex;
            while ( hashTable[ hashIndex ] >= 0 && hashTable[ hashIndex ] != hashCode )
            {
                hashIndex -= offset;
                if ( hashIndex < 0 )
                    hashIndex += HashSize;
            }
            return hashIndex;
        }

        private void ResetOutputStream()
        {
            currAccumulated = 0;
        }

        /// <summary>
        /// Bits are packed least significant first. With nothing pending, the 9-bit code 256 emits
        /// one 0x00 byte and keeps 1 bit, of value 1, for the next code.
        /// </summary>
        private void WriteCode( int code, int bits )
        {
            curAccum |= ( code << currBits );
            currBits += bits;
            while ( currBits >= 8 )
            {
                Write( ( byte ) ( curAccum & 0xFF ) );
                curAccum >>= 8;
                currBits -= 8;
            }
        }

        /// <summary>
        /// Sub-blocks are released at 254 bytes, below the 255-byte length a GIF sub-block allows.
        /// </summary>
        private void Write( byte @byte )
        {
            accum[ currAccumulated++ ] = @byte;
            if ( currAccumulated >= 254 )
                FlushChar();
        }

        private void FlushChar()
        {
            if ( currAccumulated > 0 )
            {
                write(currAccumulated);
                write(accum, 0, currAccumulated);
                currAccumulated = 0;
            }
        }

        /// <summary>
        /// Pads the remaining bits of a partial code into one last byte.
        /// </summary>
        private void FlushOutput()
        {
            if ( currBits > 0 )
                Write( ( byte ) ( curAccum & 0xFF ) );
            FlushChar();
        }

        /// <summary>
        /// At 12 bits maxcode becomes 4096 rather than 4095, so SendCode never asks for a 13th bit.
        /// </summary>
        private void SetMaxCode( int bits )
        {
            n_bits = bits;
            if ( n_bits == MaxBits )
                maxcode = MaxMaxCode;
            else
                maxcode = ( 1 << n_bits ) - 1;
        }



        #endregion

        #region = Fields =

        private const int MaxBits = 12;
        private const int MaxMaxCode = 4096;

        private const int HashSize = 5003; // buffer size, this is a prime number

        private int curAccum = 0;
        private int currBits = 0;
        private int currAccumulated = 0;

        private int[] hashTable = new int[ HashSize ];
        private int[] codeTable = new int[ HashSize ];
        private byte[] accum = new byte[ 256 ];

        #endregion
    }
}
