// Stand-in for Mapbox vector-tile-cs (Mapbox.VectorTile): the protobuf wire reading under its decoder.
using System;
using System.Collections.Generic;
using System.Text;

namespace Mapbox.VectorTile
{
    /// <summary>Reads protobuf wire format fields (varint, 64-bit, length-delimited, 32-bit) from a byte range.</summary>
    internal class PbfReader
    {
        public const int WIRE_VARINT = 0;
        public const int WIRE_FIXED64 = 1;
        public const int WIRE_BYTES = 2;
        public const int WIRE_FIXED32 = 5;

        private readonly byte[] buffer;
        private int pos;
        private readonly int end;

        public int Tag { get; private set; }
        public int WireType { get; private set; }

        public PbfReader(byte[] buffer) : this(buffer, 0, buffer.Length) { }

        public PbfReader(byte[] buffer, int start, int length)
        {
            if (buffer == null) { throw new ArgumentNullException("buffer"); }
            if (start < 0 || length < 0 || start + length > buffer.Length) { throw new ArgumentOutOfRangeException("length"); }
            this.buffer = buffer;
            pos = start;
            end = start + length;
        }

        /// <summary>Moves to the next field; false at the end of the message.</summary>
        public bool NextField()
        {
            if (pos >= end) { return false; }
            ulong key = ReadVarint();
            Tag = (int)(key >> 3);
            WireType = (int)(key & 0x7);
            if (Tag == 0) { throw new FormatException("protobuf field with tag 0"); }
            return true;
        }

        public ulong ReadVarint()
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (pos >= end) { throw new FormatException("truncated varint"); }
                byte b = buffer[pos++];
                result |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) { return result; }
            }
            throw new FormatException("varint too long");
        }

        public long ReadSVarint()
        {
            ulong v = ReadVarint();
            return (long)(v >> 1) ^ -(long)(v & 1);
        }

        public double ReadDouble()
        {
            Need(8);
            double d = BitConverter.ToDouble(LittleEndian(8), 0);
            return d;
        }

        public float ReadFloat()
        {
            Need(4);
            return BitConverter.ToSingle(LittleEndian(4), 0);
        }

        /// <summary>Returns (start, length) of a length-delimited field.</summary>
        public void ReadBytesRange(out int start, out int length)
        {
            ulong len = ReadVarint();
            if (len > (ulong)(end - pos)) { throw new FormatException("length-delimited field runs past its message"); }
            start = pos;
            length = (int)len;
            pos += length;
        }

        public string ReadString()
        {
            int start, length;
            ReadBytesRange(out start, out length);
            return Encoding.UTF8.GetString(buffer, start, length);
        }

        /// <summary>Reads a packed repeated varint field (also accepts one unpacked varint).</summary>
        public List<uint> ReadPackedUInt32()
        {
            var list = new List<uint>();
            if (WireType == WIRE_VARINT)
            {
                list.Add((uint)ReadVarint());
                return list;
            }
            int start, length;
            ReadBytesRange(out start, out length);
            var inner = new PbfReader(buffer, start, length);
            while (inner.pos < inner.end)
            {
                list.Add((uint)inner.ReadVarint());
            }
            return list;
        }

        public byte[] Buffer { get { return buffer; } }

        public void Skip()
        {
            switch (WireType)
            {
                case WIRE_VARINT: ReadVarint(); break;
                case WIRE_FIXED64: Need(8); pos += 8; break;
                case WIRE_BYTES: int s, l; ReadBytesRange(out s, out l); break;
                case WIRE_FIXED32: Need(4); pos += 4; break;
                default: throw new FormatException("unsupported protobuf wire type " + WireType);
            }
        }

        private void Need(int n)
        {
            if (end - pos < n) { throw new FormatException("truncated fixed-size field"); }
        }

        private byte[] LittleEndian(int n)
        {
            var bytes = new byte[n];
            Array.Copy(buffer, pos, bytes, 0, n);
            pos += n;
            if (!BitConverter.IsLittleEndian) { Array.Reverse(bytes); }
            return bytes;
        }
    }
}
