// Stand-in tile server (for the MapTiler/OpenMapTiles vector tile service): protobuf wire writing for the tiles it encodes.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TileServer
{
    /// <summary>Writes protobuf wire format: varint, length-delimited, packed varints.</summary>
    public class PbfWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray()
        {
            return stream.ToArray();
        }

        public void WriteVarint(ulong value)
        {
            while (value >= 0x80)
            {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }

        public void WriteKey(int tag, int wireType)
        {
            WriteVarint((ulong)((tag << 3) | wireType));
        }

        public void WriteVarintField(int tag, ulong value)
        {
            WriteKey(tag, 0);
            WriteVarint(value);
        }

        public void WriteSVarintField(int tag, long value)
        {
            WriteKey(tag, 0);
            WriteVarint((ulong)((value << 1) ^ (value >> 63)));
        }

        public void WriteDoubleField(int tag, double value)
        {
            WriteKey(tag, 1);
            stream.Write(System.BitConverter.GetBytes(value), 0, 8);
        }

        public void WriteBytesField(int tag, byte[] bytes)
        {
            WriteKey(tag, 2);
            WriteVarint((ulong)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void WriteStringField(int tag, string value)
        {
            WriteBytesField(tag, Encoding.UTF8.GetBytes(value));
        }

        public void WritePackedField(int tag, List<uint> values)
        {
            var inner = new PbfWriter();
            foreach (uint v in values)
            {
                inner.WriteVarint(v);
            }
            WriteBytesField(tag, inner.ToArray());
        }
    }
}
