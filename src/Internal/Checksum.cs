namespace ChartDirector.Internal
{
    //
    // The running CRC-32 (ISO 3309, as used by PNG chunks and the gzip trailer)
    //
    internal class Checksum
    {
        private static readonly uint[] Table = MakeTable();

        private uint crc;

        private static uint[] MakeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; ++n)
            {
                uint c = n;
                for (int k = 0; k < 8; ++k)
                    c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                table[n] = c;
            }
            return table;
        }

        // Restart the checksum
        internal void Reset()
        {
            crc = 0;
        }

        // Add the low 8 bits of value to the checksum
        internal void Update(int value)
        {
            uint c = ~crc;
            c = Table[(c ^ (uint)value) & 0xFF] ^ (c >> 8);
            crc = ~c;
        }

        // Add count bytes of buffer starting at offset to the checksum
        internal void Update(byte[] buffer, int offset, int count)
        {
            uint c = ~crc;
            for (int i = offset; i < offset + count; ++i)
                c = Table[(c ^ buffer[i]) & 0xFF] ^ (c >> 8);
            crc = ~c;
        }

        // The checksum of the bytes added since the last Reset
        internal long GetValue()
        {
            return crc;
        }
    }
}
