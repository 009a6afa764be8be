// Stand-in for Mirror's NetworkReader, Reader<T> and NetworkReaderExtensions: reads what NetworkWriter writes
// (the wire rules are listed at the top of NetworkWriter.cs). Reading past the end throws EndOfStreamException.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
    }

    public class NetworkReader
    {
        readonly ArraySegment<byte> m_Buffer;
        public int Position;

        public NetworkReader(ArraySegment<byte> segment) { m_Buffer = segment; }
        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes)) { }

        public int Remaining { get { return m_Buffer.Count - Position; } }

        internal ArraySegment<byte> Take(int count)
        {
            if (count < 0 || count > Remaining) throw new EndOfStreamException("NetworkReader: " + count + " bytes asked, " + Remaining + " left");
            var seg = new ArraySegment<byte>(m_Buffer.Array, m_Buffer.Offset + Position, count);
            Position += count;
            return seg;
        }

        /// <summary>
        /// Unlike Mirror, which logs an error and returns default(T) when no reader is registered
        /// for T, this stub throws InvalidOperationException, so a missing reader stops the whole
        /// message.
        /// </summary>
        public T Read<T>()
        {
            var r = Reader<T>.read;
            if (r == null) throw new InvalidOperationException("No reader registered for " + typeof(T));
            return r(this);
        }
    }

    public static class NetworkReaderExtensions
    {
        static T? Nullable<T>(NetworkReader r, Func<NetworkReader, T> read) where T : struct
        {
            return ReadBool(r) ? read(r) : (T?)null;
        }

        public static byte ReadByte(this NetworkReader r) { return r.Take(1)[0]; }
        public static byte? ReadByteNullable(this NetworkReader r) { return Nullable(r, ReadByte); }
        public static sbyte ReadSByte(this NetworkReader r) { return (sbyte)r.Take(1)[0]; }
        public static sbyte? ReadSByteNullable(this NetworkReader r) { return Nullable(r, ReadSByte); }
        public static char ReadChar(this NetworkReader r) { return (char)ReadUShort(r); }
        public static char? ReadCharNullable(this NetworkReader r) { return Nullable(r, ReadChar); }
        public static bool ReadBool(this NetworkReader r) { return ReadByte(r) != 0; }
        public static bool? ReadBoolNullable(this NetworkReader r) { return Nullable(r, ReadBool); }
        public static short ReadShort(this NetworkReader r) { return BinaryPrimitives.ReadInt16LittleEndian(r.Take(2)); }
        public static short? ReadShortNullable(this NetworkReader r) { return Nullable(r, ReadShort); }
        public static ushort ReadUShort(this NetworkReader r) { return BinaryPrimitives.ReadUInt16LittleEndian(r.Take(2)); }
        public static ushort? ReadUShortNullable(this NetworkReader r) { return Nullable(r, ReadUShort); }
        public static float ReadFloat(this NetworkReader r) { return BinaryPrimitives.ReadSingleLittleEndian(r.Take(4)); }
        public static float? ReadFloatNullable(this NetworkReader r) { return Nullable(r, ReadFloat); }
        public static double ReadDouble(this NetworkReader r) { return BinaryPrimitives.ReadDoubleLittleEndian(r.Take(8)); }
        public static double? ReadDoubleNullable(this NetworkReader r) { return Nullable(r, ReadDouble); }
        public static Half ReadHalf(this NetworkReader r) { return BinaryPrimitives.ReadHalfLittleEndian(r.Take(2)); }

        public static decimal ReadDecimal(this NetworkReader r)
        {
            var bits = new int[4];
            for (int i = 0; i < 4; i++) bits[i] = BinaryPrimitives.ReadInt32LittleEndian(r.Take(4));
            return new decimal(bits);
        }
        public static decimal? ReadDecimalNullable(this NetworkReader r) { return Nullable(r, ReadDecimal); }

        // ---- variable-length integers ----
        public static ulong ReadVarULong(this NetworkReader r)
        {
            ulong v = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                byte b = ReadByte(r);
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return v;
            }
            throw new InvalidDataException("NetworkReader: variable-length integer too long");
        }
        public static uint ReadVarUInt(this NetworkReader r) { return checked((uint)ReadVarULong(r)); }
        public static long ReadVarLong(this NetworkReader r)
        {
            ulong z = ReadVarULong(r);
            return (long)(z >> 1) ^ -(long)(z & 1);
        }
        public static int ReadVarInt(this NetworkReader r) { return checked((int)ReadVarLong(r)); }
        public static int? ReadIntNullable(this NetworkReader r) { return Nullable(r, ReadVarInt); }
        public static uint? ReadUIntNullable(this NetworkReader r) { return Nullable(r, ReadVarUInt); }
        public static long? ReadLongNullable(this NetworkReader r) { return Nullable(r, ReadVarLong); }
        public static ulong? ReadULongNullable(this NetworkReader r) { return Nullable(r, ReadVarULong); }

        // ---- strings and bytes ----
        public static string ReadString(this NetworkReader r)
        {
            ushort n = ReadUShort(r);
            return n == 0 ? null : Encoding.UTF8.GetString(r.Take(n - 1));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader r)
        {
            var seg = ReadArraySegmentAndSize(r);
            return seg.Array == null ? null : seg.ToArray();
        }

        public static ArraySegment<byte> ReadArraySegmentAndSize(this NetworkReader r)
        {
            uint n = ReadVarUInt(r);
            return n == 0 ? default : r.Take(checked((int)(n - 1)));
        }

        public static T[] ReadArray<T>(this NetworkReader r)
        {
            uint n = ReadVarUInt(r);
            if (n == 0) return null;
            if (n - 1 > r.Remaining) throw new EndOfStreamException("NetworkReader: array of " + (n - 1) + " items, " + r.Remaining + " bytes left");
            var a = new T[n - 1];
            for (int i = 0; i < a.Length; i++) a[i] = r.Read<T>();
            return a;
        }

        // ---- Unity and .NET value types ----
        public static Vector2 ReadVector2(this NetworkReader r) { return new Vector2(ReadFloat(r), ReadFloat(r)); }
        public static Vector2? ReadVector2Nullable(this NetworkReader r) { return Nullable(r, ReadVector2); }
        public static Vector3 ReadVector3(this NetworkReader r) { return new Vector3(ReadFloat(r), ReadFloat(r), ReadFloat(r)); }
        public static Vector3? ReadVector3Nullable(this NetworkReader r) { return Nullable(r, ReadVector3); }
        public static Vector4 ReadVector4(this NetworkReader r) { return new Vector4 { x = ReadFloat(r), y = ReadFloat(r), z = ReadFloat(r), w = ReadFloat(r) }; }
        public static Vector4? ReadVector4Nullable(this NetworkReader r) { return Nullable(r, ReadVector4); }
        public static Vector2Int ReadVector2Int(this NetworkReader r) { return new Vector2Int(ReadVarInt(r), ReadVarInt(r)); }
        public static Vector2Int? ReadVector2IntNullable(this NetworkReader r) { return Nullable(r, ReadVector2Int); }
        public static Vector3Int ReadVector3Int(this NetworkReader r) { return new Vector3Int(ReadVarInt(r), ReadVarInt(r), ReadVarInt(r)); }
        public static Vector3Int? ReadVector3IntNullable(this NetworkReader r) { return Nullable(r, ReadVector3Int); }
        public static Color ReadColor(this NetworkReader r) { return new Color(ReadFloat(r), ReadFloat(r), ReadFloat(r), ReadFloat(r)); }
        public static Color? ReadColorNullable(this NetworkReader r) { return Nullable(r, ReadColor); }
        public static Color32 ReadColor32(this NetworkReader r) { return new Color32(ReadByte(r), ReadByte(r), ReadByte(r), ReadByte(r)); }
        public static Color32? ReadColor32Nullable(this NetworkReader r) { return Nullable(r, ReadColor32); }
        public static Quaternion ReadQuaternion(this NetworkReader r) { return new Quaternion { x = ReadFloat(r), y = ReadFloat(r), z = ReadFloat(r), w = ReadFloat(r) }; }
        public static Quaternion? ReadQuaternionNullable(this NetworkReader r) { return Nullable(r, ReadQuaternion); }
        public static Rect ReadRect(this NetworkReader r) { return new Rect(ReadFloat(r), ReadFloat(r), ReadFloat(r), ReadFloat(r)); }
        public static Rect? ReadRectNullable(this NetworkReader r) { return Nullable(r, ReadRect); }
        public static Plane ReadPlane(this NetworkReader r) { return new Plane { normal = ReadVector3(r), distance = ReadFloat(r) }; }
        public static Plane? ReadPlaneNullable(this NetworkReader r) { return Nullable(r, ReadPlane); }
        public static Ray ReadRay(this NetworkReader r) { return new Ray { origin = ReadVector3(r), direction = ReadVector3(r) }; }
        public static Ray? ReadRayNullable(this NetworkReader r) { return Nullable(r, ReadRay); }
        public static LayerMask ReadLayerMask(this NetworkReader r) { return new LayerMask { value = ReadVarInt(r) }; }
        public static LayerMask? ReadLayerMaskNullable(this NetworkReader r) { return Nullable(r, ReadLayerMask); }

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader r)
        {
            return new Matrix4x4
            {
                m00 = ReadFloat(r), m10 = ReadFloat(r), m20 = ReadFloat(r), m30 = ReadFloat(r),
                m01 = ReadFloat(r), m11 = ReadFloat(r), m21 = ReadFloat(r), m31 = ReadFloat(r),
                m02 = ReadFloat(r), m12 = ReadFloat(r), m22 = ReadFloat(r), m32 = ReadFloat(r),
                m03 = ReadFloat(r), m13 = ReadFloat(r), m23 = ReadFloat(r), m33 = ReadFloat(r)
            };
        }
        public static Matrix4x4? ReadMatrix4x4Nullable(this NetworkReader r) { return Nullable(r, ReadMatrix4x4); }

        public static Guid ReadGuid(this NetworkReader r) { return new Guid(r.Take(16)); }
        public static Guid? ReadGuidNullable(this NetworkReader r) { return Nullable(r, ReadGuid); }
        public static DateTime ReadDateTime(this NetworkReader r) { return DateTime.FromBinary(BinaryPrimitives.ReadInt64LittleEndian(r.Take(8))); }
        public static DateTime? ReadDateTimeNullable(this NetworkReader r) { return Nullable(r, ReadDateTime); }

        public static Uri ReadUri(this NetworkReader r)
        {
            string s = ReadString(r);
            return string.IsNullOrEmpty(s) ? null : new Uri(s, UriKind.RelativeOrAbsolute);
        }

        // ---- objects (looked up among the client's spawned identities) ----
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader r) { return NetworkIdentity.Find(ReadVarUInt(r)); }
        public static Transform ReadTransform(this NetworkReader r) { var id = ReadNetworkIdentity(r); return id == null ? null : id.transform; }
        public static GameObject ReadGameObject(this NetworkReader r) { var id = ReadNetworkIdentity(r); return id == null ? null : id.gameObject; }

        public static NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader r)
        {
            uint netId = ReadVarUInt(r);
            return netId == 0 ? new NetworkBehaviourSyncVar(0, 0) : new NetworkBehaviourSyncVar(netId, ReadByte(r));
        }

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader r)
        {
            var sv = ReadNetworkBehaviourSyncVar(r);
            var id = NetworkIdentity.Find(sv.netId);
            if (id == null) return null;
            var all = id.GetComponents<NetworkBehaviour>();
            return sv.componentIndex < all.Length ? all[sv.componentIndex] : null;
        }

        /// <summary>
        /// In this stub a Texture2D is read as a name only and comes back as a blank object
        /// carrying that name, or null on a null string; Mirror reads the width and height and a
        /// Color32 pixel array, builds the texture from them, and gives null when the width is -1.
        /// </summary>
        public static Texture2D ReadTexture2D(this NetworkReader r) { return Blank<Texture2D>(ReadString(r)); }
        /// <summary>
        /// A Sprite here is likewise only a blank object carrying the read name; Mirror reads a
        /// texture, a Rect and a pivot Vector2, calls Sprite.Create with them, and gives null when
        /// the texture is null.
        /// </summary>
        public static Sprite ReadSprite(this NetworkReader r) { return Blank<Sprite>(ReadString(r)); }

        static T Blank<T>(string name) where T : UnityEngine.Object
        {
            if (name == null) return null;
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = name;
            return o;
        }
    }
}
