// Replacement for Mirror's NetworkWriter/NetworkReader: a real binary format with packed varints.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        public int Position => (int)stream.Position;
        public byte[] ToArray() => stream.ToArray();
        public void Write(byte value) => stream.WriteByte(value);
        public void Write(bool value) => stream.WriteByte(value ? (byte)1 : (byte)0);
        public void Write(float value) => stream.Write(BitConverter.GetBytes(value), 0, 4);
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(string value)
        {
            // Strings carry a packed varint length here, with no size limit, unlike Mirror, which
            // writes a two-byte length and rejects strings that are too long.
            if (value == null) { WritePackedUInt32(0); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)bytes.Length + 1);
            stream.Write(bytes, 0, bytes.Length);
        }
        public void WritePackedUInt64(ulong value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                stream.WriteByte(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }
        public void WritePackedUInt32(uint value) => WritePackedUInt64(value);
        public void WritePackedInt32(int value) => WritePackedUInt64((uint)((value << 1) ^ (value >> 31)));
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        public int Position;
        public NetworkReader(byte[] bytes) { buffer = bytes; }
        public int Length => buffer.Length;
        public byte ReadByte()
        {
            if (Position >= buffer.Length) throw new EndOfStreamException("ReadByte out of range: " + Position);
            return buffer[Position++];
        }
        public bool ReadBoolean() => ReadByte() != 0;
        public float ReadSingle()
        {
            if (Position + 4 > buffer.Length) throw new EndOfStreamException("ReadSingle out of range: " + Position);
            float v = BitConverter.ToSingle(buffer, Position);
            Position += 4;
            return v;
        }
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public string ReadString()
        {
            uint length = ReadPackedUInt32();
            if (length == 0) return null;
            int size = (int)length - 1;
            if (Position + size > buffer.Length) throw new EndOfStreamException("ReadString out of range: " + size);
            string s = Encoding.UTF8.GetString(buffer, Position, size);
            Position += size;
            return s;
        }
        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
            throw new InvalidDataException("Packed integer is too long");
        }
        public uint ReadPackedUInt32() => checked((uint)ReadPackedUInt64());
        public int ReadPackedInt32()
        {
            uint v = ReadPackedUInt32();
            return (int)(v >> 1) ^ -(int)(v & 1);
        }
    }

    public static class NetworkWriterPool
    {
        /// <summary>
        /// Each call returns a new writer, with nothing to return it to, unlike Mirror, whose pool
        /// hands out reused writers that go back to the pool after use.
        /// </summary>
        public static NetworkWriter GetWriter() => new NetworkWriter();
    }
}
