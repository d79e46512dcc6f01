/*
 * Compresses written bytes through DeflaterOutputStream, framed with a 10-byte gzip-style header
 * and an 8-byte trailer. Each write updates a running checksum before compression. Finish then
 * appends that checksum and the input byte count, both little-endian.
 */
using System;
using System.IO;

namespace ChartDirector.Internal
{
	internal class ZlibWriter : DeflaterOutputStream
	{
		public ZlibWriter(Stream output) : this(output, 4096)
		{
		}

		protected Checksum RunningChecksum = new Checksum();

		private bool trailerWritten;

		public ZlibWriter(Stream output, int bufferSize)
			: base(output, new DeflateParams(DeflateParams.DefaultCompression, true), bufferSize)
		{
			WriteHeader();
		}

		private void WriteHeader()
		{
			int modTime = (int)(DateTime.Now.Ticks / 10000L);
			// Magic, method and flags 0, a 4-byte modification field, extra flags 0 and an OS byte
			// of 255.
			byte[] header = new byte[] {
				(byte)(ZlibConstants.GzipMagic >> 8), (byte)ZlibConstants.GzipMagic, (byte)DeflateParams.Deflated, 0,
				(byte)modTime, (byte)(modTime >> 8), (byte)(modTime >> 16), (byte)(modTime >> 24), 0, 255
			};
			baseOutputStream.Write(header, 0, header.Length);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			RunningChecksum.Update(buffer, offset, count);
			base.Write(buffer, offset, count);
		}

		public override void Close()
		{
			Finish();
			baseOutputStream.Close();
		}

		public void SetLevel(int level)
		{
			if (level < DeflateParams.MinLevel)
				throw new ArgumentOutOfRangeException("level");
			deflater.SetLevel(level);
		}

		public int GetInputCount()
		{
			return deflater.GetTotalIn();
		}

		public override void Finish()
		{
			// The flag keeps a second Finish, such as from Close, from writing the trailer twice.
			if (trailerWritten)
				return;
			trailerWritten = true;
			base.Finish();
			int totalIn = deflater.GetTotalIn();
			int crc = (int)(RunningChecksum.GetValue() & 0xFFFFFFFFL);
			byte[] trailer = new byte[] {
				(byte)crc, (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24),
				(byte)totalIn, (byte)(totalIn >> 8), (byte)(totalIn >> 16), (byte)(totalIn >> 24)
			};
			baseOutputStream.Write(trailer, 0, trailer.Length);
		}
	}
}
