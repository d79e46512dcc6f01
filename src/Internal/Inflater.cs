using System;
using System.IO;
using System.IO.Compression;

namespace ChartDirector.Internal
{
    //
    // Thrown when compressed data cannot be decompressed
    //
    internal class InflateException : Exception
    {
        internal InflateException(string message) : base(message)
        {
        }
    }

    //
    // A decompressor for zlib format data (RFC 1950), fed piece by piece with SetInput. The 2-byte zlib
    // header is checked and skipped, and the deflate data is decompressed by the framework's
    // DeflateStream.
    //
    internal class Inflater
    {
        private InputFeed input = new InputFeed();
        private DeflateStream decompressor;
        private byte[] header = new byte[2];
        private int headerCount;

        // Sets the next piece of compressed data. The previous piece must have been used up, that is
        // Inflate must have returned 0.
        internal void SetInput(byte[] buffer, int offset, int count)
        {
            input.Set(buffer, offset, count);
        }

        // Decompresses up to count bytes into buffer and returns the number of bytes written. Returns 0
        // if more input is needed (or the compressed data has ended).
        internal int Inflate(byte[] buffer, int offset, int count)
        {
            while (headerCount < 2)
            {
                if (input.Read(header, headerCount, 1) <= 0)
                    return 0;
                if (++headerCount == 2)
                {
                    int cmf = header[0];
                    int flg = header[1];
                    if (((cmf & 15) != 8) || (((cmf << 8) | flg) % 31 != 0) || ((flg & 0x20) != 0))
                        throw new InflateException("Invalid zlib header");
                }
            }
            if (decompressor == null)
                decompressor = new DeflateStream(input, CompressionMode.Decompress, true);
            try
            {
                return decompressor.Read(buffer, offset, count);
            }
            catch (InvalidDataException e)
            {
                throw new InflateException(e.Message);
            }
            catch (IOException e)
            {
                // Mono reports corrupt data with an IOException
                throw new InflateException(e.Message);
            }
        }

        //
        // The compressed data given with SetInput, read by the DeflateStream
        //
        private class InputFeed : Stream
        {
            private byte[] data;
            private int position;
            private int end;

            internal void Set(byte[] buffer, int offset, int count)
            {
                data = buffer;
                position = offset;
                end = offset + count;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = Math.Min(count, end - position);
                if (n <= 0)
                    return 0;
                Array.Copy(data, position, buffer, offset, n);
                position += n;
                return n;
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}
