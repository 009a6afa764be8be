// Stand-in for Mirror's NetworkWriter, Writer<T> and NetworkWriterExtensions: a real binary encoding.
// Wire rules (NetworkReader.cs reads the same): fixed-size numbers little-endian; VarUInt/VarULong are LEB128
// (7 bits a byte, high bit = more); VarInt/VarLong are zigzag-mapped then LEB128; bool one byte; string = ushort
// (UTF-8 byte count + 1, 0 = null) then the bytes; byte arrays and segments = VarUInt (count + 1, 0 = null) then
// the bytes; arrays = VarUInt (count + 1, 0 = null) then each element; nullable = bool hasValue then the value;
// Unity value types = their float/int fields in order; Guid 16 bytes; DateTime its ToBinary() long;
// NetworkIdentity / GameObject / Transform = VarUInt netId (0 = null); NetworkBehaviour = netId then component byte.
using System;
using System.Buffers.Binary;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
    }

    public class NetworkWriter
    {
        byte[] m_Buffer = new byte[256];
        public int Position;

        internal Span<byte> Take(int count)
        {
            if (Position + count > m_Buffer.Length) Array.Resize(ref m_Buffer, Math.Max(m_Buffer.Length * 2, Position + count));
            var span = new Span<byte>(m_Buffer, Position, count);
            Position += count;
            return span;
        }

        public void Write<T>(T value)
        {
            var w = Writer<T>.write;
            // With no writer registered for T this stub throws, whereas Mirror's Write logs an
            // error and writes nothing.
            if (w == null) throw new InvalidOperationException("No writer registered for " + typeof(T));
            w(this, value);
        }

        public ArraySegment<byte> ToArraySegment() { return new ArraySegment<byte>(m_Buffer, 0, Position); }
    }

    public static class NetworkWriterExtensions
    {
        static void Nullable<T>(NetworkWriter w, T? v, Action<NetworkWriter, T> write) where T : struct
        {
            WriteBool(w, v.HasValue);
            if (v.HasValue) write(w, v.Value);
        }

        public static void WriteByte(this NetworkWriter w, byte v) { w.Take(1)[0] = v; }
        public static void WriteByteNullable(this NetworkWriter w, byte? v) { Nullable(w, v, WriteByte); }
        public static void WriteSByte(this NetworkWriter w, sbyte v) { w.Take(1)[0] = (byte)v; }
        public static void WriteSByteNullable(this NetworkWriter w, sbyte? v) { Nullable(w, v, WriteSByte); }
        public static void WriteChar(this NetworkWriter w, char v) { WriteUShort(w, v); }
        public static void WriteCharNullable(this NetworkWriter w, char? v) { Nullable(w, v, WriteChar); }
        public static void WriteBool(this NetworkWriter w, bool v) { WriteByte(w, (byte)(v ? 1 : 0)); }
        public static void WriteBoolNullable(this NetworkWriter w, bool? v) { Nullable(w, v, WriteBool); }
        public static void WriteShort(this NetworkWriter w, short v) { BinaryPrimitives.WriteInt16LittleEndian(w.Take(2), v); }
        public static void WriteShortNullable(this NetworkWriter w, short? v) { Nullable(w, v, WriteShort); }
        public static void WriteUShort(this NetworkWriter w, ushort v) { BinaryPrimitives.WriteUInt16LittleEndian(w.Take(2), v); }
        public static void WriteUShortNullable(this NetworkWriter w, ushort? v) { Nullable(w, v, WriteUShort); }
        public static void WriteFloat(this NetworkWriter w, float v) { BinaryPrimitives.WriteSingleLittleEndian(w.Take(4), v); }
        public static void WriteFloatNullable(this NetworkWriter w, float? v) { Nullable(w, v, WriteFloat); }
        public static void WriteDouble(this NetworkWriter w, double v) { BinaryPrimitives.WriteDoubleLittleEndian(w.Take(8), v); }
        public static void WriteDoubleNullable(this NetworkWriter w, double? v) { Nullable(w, v, WriteDouble); }
        public static void WriteHalf(this NetworkWriter w, Half v) { BinaryPrimitives.WriteHalfLittleEndian(w.Take(2), v); }

        public static void WriteDecimal(this NetworkWriter w, decimal v)
        {
            foreach (int part in decimal.GetBits(v)) BinaryPrimitives.WriteInt32LittleEndian(w.Take(4), part);
        }
        public static void WriteDecimalNullable(this NetworkWriter w, decimal? v) { Nullable(w, v, WriteDecimal); }

        // ---- variable-length integers ----
        public static void WriteVarULong(this NetworkWriter w, ulong v)
        {
            while (v >= 0x80)
            {
                WriteByte(w, (byte)(v | 0x80));
                v >>= 7;
            }
            WriteByte(w, (byte)v);
        }
        public static void WriteVarUInt(this NetworkWriter w, uint v) { WriteVarULong(w, v); }
        public static void WriteVarLong(this NetworkWriter w, long v) { WriteVarULong(w, (ulong)((v << 1) ^ (v >> 63))); }
        public static void WriteVarInt(this NetworkWriter w, int v) { WriteVarLong(w, v); }
        public static void WriteIntNullable(this NetworkWriter w, int? v) { Nullable(w, v, WriteVarInt); }
        public static void WriteUIntNullable(this NetworkWriter w, uint? v) { Nullable(w, v, WriteVarUInt); }
        public static void WriteLongNullable(this NetworkWriter w, long? v) { Nullable(w, v, WriteVarLong); }
        public static void WriteULongNullable(this NetworkWriter w, ulong? v) { Nullable(w, v, WriteVarULong); }

        // ---- strings and bytes ----
        public static void WriteString(this NetworkWriter w, string v)
        {
            if (v == null) { WriteUShort(w, 0); return; }
            int n = Encoding.UTF8.GetByteCount(v);
            if (n >= ushort.MaxValue) throw new ArgumentException("string too long for the network: " + n + " bytes");
            WriteUShort(w, (ushort)(n + 1));
            Encoding.UTF8.GetBytes(v, w.Take(n));
        }

        public static void WriteBytesAndSize(this NetworkWriter w, byte[] v)
        {
            if (v == null) { WriteVarUInt(w, 0); return; }
            WriteArraySegmentAndSize(w, new ArraySegment<byte>(v));
        }

        public static void WriteArraySegmentAndSize(this NetworkWriter w, ArraySegment<byte> v)
        {
            if (v.Array == null) { WriteVarUInt(w, 0); return; }
            WriteVarUInt(w, (uint)v.Count + 1);
            v.AsSpan().CopyTo(w.Take(v.Count));
        }

        public static void WriteArray<T>(this NetworkWriter w, T[] v)
        {
            if (v == null) { WriteVarUInt(w, 0); return; }
            WriteVarUInt(w, (uint)v.Length + 1);
            foreach (var item in v) w.Write(item);
        }

        // ---- Unity and .NET value types ----
        public static void WriteVector2(this NetworkWriter w, Vector2 v) { WriteFloat(w, v.x); WriteFloat(w, v.y); }
        public static void WriteVector2Nullable(this NetworkWriter w, Vector2? v) { Nullable(w, v, WriteVector2); }
        public static void WriteVector3(this NetworkWriter w, Vector3 v) { WriteFloat(w, v.x); WriteFloat(w, v.y); WriteFloat(w, v.z); }
        public static void WriteVector3Nullable(this NetworkWriter w, Vector3? v) { Nullable(w, v, WriteVector3); }
        public static void WriteVector4(this NetworkWriter w, Vector4 v) { WriteFloat(w, v.x); WriteFloat(w, v.y); WriteFloat(w, v.z); WriteFloat(w, v.w); }
        public static void WriteVector4Nullable(this NetworkWriter w, Vector4? v) { Nullable(w, v, WriteVector4); }
        public static void WriteVector2Int(this NetworkWriter w, Vector2Int v) { WriteVarInt(w, v.x); WriteVarInt(w, v.y); }
        public static void WriteVector2IntNullable(this NetworkWriter w, Vector2Int? v) { Nullable(w, v, WriteVector2Int); }
        public static void WriteVector3Int(this NetworkWriter w, Vector3Int v) { WriteVarInt(w, v.x); WriteVarInt(w, v.y); WriteVarInt(w, v.z); }
        public static void WriteVector3IntNullable(this NetworkWriter w, Vector3Int? v) { Nullable(w, v, WriteVector3Int); }
        public static void WriteColor(this NetworkWriter w, Color v) { WriteFloat(w, v.r); WriteFloat(w, v.g); WriteFloat(w, v.b); WriteFloat(w, v.a); }
        public static void WriteColorNullable(this NetworkWriter w, Color? v) { Nullable(w, v, WriteColor); }
        public static void WriteColor32(this NetworkWriter w, Color32 v) { WriteByte(w, v.r); WriteByte(w, v.g); WriteByte(w, v.b); WriteByte(w, v.a); }
        public static void WriteColor32Nullable(this NetworkWriter w, Color32? v) { Nullable(w, v, WriteColor32); }
        public static void WriteQuaternion(this NetworkWriter w, Quaternion v) { WriteFloat(w, v.x); WriteFloat(w, v.y); WriteFloat(w, v.z); WriteFloat(w, v.w); }
        public static void WriteQuaternionNullable(this NetworkWriter w, Quaternion? v) { Nullable(w, v, WriteQuaternion); }
        public static void WriteRect(this NetworkWriter w, Rect v) { WriteFloat(w, v.x); WriteFloat(w, v.y); WriteFloat(w, v.width); WriteFloat(w, v.height); }
        public static void WriteRectNullable(this NetworkWriter w, Rect? v) { Nullable(w, v, WriteRect); }
        public static void WritePlane(this NetworkWriter w, Plane v) { WriteVector3(w, v.normal); WriteFloat(w, v.distance); }
        public static void WritePlaneNullable(this NetworkWriter w, Plane? v) { Nullable(w, v, WritePlane); }
        public static void WriteRay(this NetworkWriter w, Ray v) { WriteVector3(w, v.origin); WriteVector3(w, v.direction); }
        public static void WriteRayNullable(this NetworkWriter w, Ray? v) { Nullable(w, v, WriteRay); }
        public static void WriteLayerMask(this NetworkWriter w, LayerMask v) { WriteVarInt(w, v.value); }
        public static void WriteLayerMaskNullable(this NetworkWriter w, LayerMask? v) { Nullable(w, v, WriteLayerMask); }

        public static void WriteMatrix4x4(this NetworkWriter w, Matrix4x4 v)
        {
            foreach (float f in new[] { v.m00, v.m10, v.m20, v.m30, v.m01, v.m11, v.m21, v.m31, v.m02, v.m12, v.m22, v.m32, v.m03, v.m13, v.m23, v.m33 })
                WriteFloat(w, f);
        }
        public static void WriteMatrix4x4Nullable(this NetworkWriter w, Matrix4x4? v) { Nullable(w, v, WriteMatrix4x4); }

        public static void WriteGuid(this NetworkWriter w, Guid v) { v.TryWriteBytes(w.Take(16)); }
        public static void WriteGuidNullable(this NetworkWriter w, Guid? v) { Nullable(w, v, WriteGuid); }
        public static void WriteDateTime(this NetworkWriter w, DateTime v) { BinaryPrimitives.WriteInt64LittleEndian(w.Take(8), v.ToBinary()); }
        public static void WriteDateTimeNullable(this NetworkWriter w, DateTime? v) { Nullable(w, v, WriteDateTime); }
        public static void WriteUri(this NetworkWriter w, Uri v) { WriteString(w, v?.ToString()); }

        // ---- objects ----
        public static void WriteNetworkIdentity(this NetworkWriter w, NetworkIdentity v) { WriteVarUInt(w, v == null ? 0 : v.netId); }
        /// <summary>
        /// A Transform or a GameObject that has no NetworkIdentity is written as netId 0 with no
        /// message in this stub, whereas Mirror logs a warning in that case before writing 0.
        /// </summary>
        public static void WriteTransform(this NetworkWriter w, Transform v) { WriteNetworkIdentity(w, v == null ? null : v.GetComponent<NetworkIdentity>()); }
        public static void WriteGameObject(this NetworkWriter w, GameObject v) { WriteNetworkIdentity(w, v == null ? null : v.GetComponent<NetworkIdentity>()); }

        public static void WriteNetworkBehaviour(this NetworkWriter w, NetworkBehaviour v)
        {
            if (v == null || v.netId == 0) { WriteVarUInt(w, 0); return; }
            WriteVarUInt(w, v.netId);
            WriteByte(w, v.ComponentIndex);
        }

        /// <summary>Art assets carry no pixels here: the name travels and the reader makes a blank asset of that name.</summary>
        public static void WriteTexture2D(this NetworkWriter w, Texture2D v) { WriteString(w, v == null ? null : v.name); }
        /// <summary>
        /// A sprite also travels only as its name, whereas Mirror writes the sprite's texture
        /// followed by its rect and pivot.
        /// </summary>
        public static void WriteSprite(this NetworkWriter w, Sprite v) { WriteString(w, v == null ? null : v.name); }
    }
}
