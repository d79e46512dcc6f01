using System;
using System.IO;
using System.IO.Compression;

namespace ChartDirector.Internal
{
    internal static class ZlibConstants
    {
        // The two magic bytes that start a gzip file
        internal static readonly int GzipMagic = 0x1F8B;
    }

    //
    // A deflate compressor. Input is handed in with a(byte[]) and the compressed bytes are taken out
    // with c(). The data is compressed by the framework's DeflateStream; unless the compressor is made
    // without header, the output is in zlib format (RFC 1950): a 2-byte header, the deflate data and
    // the Adler-32 checksum of the input.
    //
    internal class DeflateParams
    {
        internal const int DefaultCompression = -1;
        internal const int MinLevel = 0;

        // The compression method "deflate" of the zlib and gzip formats
        internal const int Deflated = 8;

        private int level;
        private bool noHeader;

        private MemoryStream pending = new MemoryStream();
        private int pendingPos;
        private DeflateStream compressor;
        private bool finished;

        private uint adler = 1;
        private int totalIn;

        internal DeflateParams() : this(DefaultCompression, false)
        {
        }

        // A compressor with the given level (0 - 9, or DefaultCompression). If noHeader is true, the
        // output is raw deflate data without the zlib header and checksum.
        internal DeflateParams(int level, bool noHeader)
        {
            this.level = level;
            this.noHeader = noHeader;
        }

        // Sets the compression level. It applies to a compressor that has not received input yet.
        internal void SetLevel(int level)
        {
            this.level = level;
        }

        // Sets the strategy (Standard, or Alternate for filtered data such as palette images). The
        // framework's DeflateStream chooses its strategy itself, so the setting has no effect.
        internal void SetStrategy(DeflateStrategy strategy)
        {
        }

        // Compresses the data
        internal void Deflate(byte[] data)
        {
            Deflate(data, 0, data.Length);
        }

        internal void Deflate(byte[] data, int offset, int count)
        {
            if (count <= 0)
                return;
            Start();
            compressor.Write(data, offset, count);
            adler = Adler32(adler, data, offset, count);
            totalIn += count;
        }

        // Copies up to length compressed bytes into output, and returns the number of bytes copied
        internal int ReadOutput(byte[] output, int offset, int length)
        {
            int count = Math.Min(length, (int)pending.Length - pendingPos);
            if (count <= 0)
                return 0;
            Array.Copy(pending.GetBuffer(), pendingPos, output, offset, count);
            pendingPos += count;
            if (pendingPos >= pending.Length)
            {
                pending.SetLength(0);
                pendingPos = 0;
            }
            return count;
        }

        // Ends the input: the rest of the compressed data (and the zlib checksum) becomes available
        internal void Finish()
        {
            if (finished)
                return;
            if (compressor != null)
            {
                compressor.Close();
                compressor = null;
            }
            else
            {
                // No input: the deflate data is a single empty block with fixed codes
                WriteHeader();
                pending.WriteByte(3);
                pending.WriteByte(0);
            }
            if (!noHeader)
            {
                pending.WriteByte((byte)(adler >> 24));
                pending.WriteByte((byte)(adler >> 16));
                pending.WriteByte((byte)(adler >> 8));
                pending.WriteByte((byte)adler);
            }
            finished = true;
        }

        // True if the input is ended and all the compressed bytes have been taken
        internal bool IsFinished()
        {
            return finished && (pendingPos >= pending.Length);
        }

        // True if all the compressed bytes have been taken, so more input can be given
        internal bool NeedsInput()
        {
            return pendingPos >= pending.Length;
        }

        // The number of uncompressed bytes received
        internal int GetTotalIn()
        {
            return totalIn;
        }

        private void Start()
        {
            if ((compressor != null) || finished)
                return;
            WriteHeader();
            CompressionLevel compression;
            if (level == 0)
                compression = CompressionLevel.NoCompression;
            else if ((level > 0) && (level <= 3))
                compression = CompressionLevel.Fastest;
            else
                compression = CompressionLevel.Optimal;
            compressor = new DeflateStream(pending, compression, true);
        }

        private void WriteHeader()
        {
            if (!noHeader)
            {
                // CMF: deflate with a 32K window. FLG: the level class, and the check bits that make
                // CMF * 256 + FLG a multiple of 31.
                int levelClass;
                if ((level < 0) || (level == 6))
                    levelClass = 2;
                else if (level <= 1)
                    levelClass = 0;
                else if (level <= 5)
                    levelClass = 1;
                else
                    levelClass = 3;
                int cmf = 0x78;
                int flg = levelClass << 6;
                flg += 31 - ((cmf * 256 + flg) % 31);
                pending.WriteByte((byte)cmf);
                pending.WriteByte((byte)flg);
            }
        }

        private static uint Adler32(uint adler, byte[] data, int offset, int count)
        {
            uint s1 = adler & 0xFFFF;
            uint s2 = adler >> 16;
            while (count > 0)
            {
                // 5552 is the most bytes that can be added before the sums must be reduced
                int n = Math.Min(count, 5552);
                count -= n;
                while (n-- > 0)
                {
                    s1 += data[offset++];
                    s2 += s1;
                }
                s1 %= 65521;
                s2 %= 65521;
            }
            return (s2 << 16) | s1;
        }
    }

    //
    // A stream that compresses what is written to it into another stream. By default the output is in
    // zlib format (as used by PNG and the PDF FlateDecode filter).
    //
    internal class DeflaterOutputStream : Stream
    {
        protected Stream baseOutputStream;
        protected DeflateParams deflater;
        private byte[] buffer;

        internal DeflaterOutputStream(Stream output) : this(output, new DeflateParams(), 4096)
        {
        }

        internal DeflaterOutputStream(Stream output, DeflateParams deflater, int bufferSize)
        {
            this.baseOutputStream = output;
            this.deflater = deflater;
            this.buffer = new byte[Math.Max(bufferSize, 512)];
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return baseOutputStream.CanWrite; }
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

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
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
            deflater.Deflate(buffer, offset, count);
            WritePending();
        }

        public override void Flush()
        {
            WritePending();
            baseOutputStream.Flush();
        }

        // Ends the compressed data and writes all of it to the underlying stream, which stays open
        public virtual void Finish()
        {
            deflater.Finish();
            WritePending();
            baseOutputStream.Flush();
        }

        // Finishes the compressed data and closes the underlying stream
        public override void Close()
        {
            Finish();
            baseOutputStream.Close();
        }

        private void WritePending()
        {
            int count;
            while ((count = deflater.ReadOutput(buffer, 0, buffer.Length)) > 0)
                baseOutputStream.Write(buffer, 0, count);
        }
    }
}
