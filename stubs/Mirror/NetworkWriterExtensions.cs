// Stand-in for Mirror.NetworkWriterExtensions: the typed writes, little-endian, in Mirror's layouts.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Strings are UTF-8 after a ushort (0 for null, else byte count + 1); byte arrays after a uint (0 for null, else
    /// count + 1); arrays and lists after an int count (-1 for null); a nullable is a bool, then the value if present;
    /// a networked object is its netId (0 for none), and a NetworkBehaviour adds its component index.
    /// </summary>
    public static class NetworkWriterExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        public static void WriteByte(this NetworkWriter writer, byte value) => writer.Take(1)[0] = value;

        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.WriteByte((byte)value);

        public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteUShort(value);

        public static void WriteBool(this NetworkWriter writer, bool value) => writer.WriteByte((byte)(value ? 1 : 0));

        public static void WriteShort(this NetworkWriter writer, short value) => BinaryPrimitives.WriteInt16LittleEndian(writer.Take(2), value);

        public static void WriteUShort(this NetworkWriter writer, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(writer.Take(2), value);

        public static void WriteInt(this NetworkWriter writer, int value) => BinaryPrimitives.WriteInt32LittleEndian(writer.Take(4), value);

        public static void WriteUInt(this NetworkWriter writer, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(writer.Take(4), value);

        public static void WriteLong(this NetworkWriter writer, long value) => BinaryPrimitives.WriteInt64LittleEndian(writer.Take(8), value);

        public static void WriteULong(this NetworkWriter writer, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(writer.Take(8), value);

        public static void WriteFloat(this NetworkWriter writer, float value) => BinaryPrimitives.WriteSingleLittleEndian(writer.Take(4), value);

        public static void WriteDouble(this NetworkWriter writer, double value) => BinaryPrimitives.WriteDoubleLittleEndian(writer.Take(8), value);

        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            // The four ints go out in decimal.GetBits order (low, middle, high, flags), while
            // Mirror copies the decimal's memory as it lies, which is not the same order, so these
            // 16 bytes need not match Mirror's.
            foreach (int part in decimal.GetBits(value))
            {
                writer.WriteInt(part);
            }
        }

        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null)
            {
                writer.WriteUShort(0);
                return;
            }
            byte[] bytes = encoding.GetBytes(value);
            writer.WriteUShort(checked((ushort)(bytes.Length + 1)));
            bytes.CopyTo(writer.Take(bytes.Length));
        }

        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] value)
        {
            writer.WriteArraySegmentAndSize(value == null ? default : new ArraySegment<byte>(value));
        }

        public static void WriteArraySegmentAndSize(this NetworkWriter writer, ArraySegment<byte> value)
        {
            if (value.Array == null)
            {
                writer.WriteUInt(0);
                return;
            }
            writer.WriteUInt(checked((uint)value.Count + 1));
            value.AsSpan().CopyTo(writer.Take(value.Count));
        }

        public static void WriteVector2(this NetworkWriter writer, Vector2 value) => Floats(writer, value.x, value.y);

        public static void WriteVector3(this NetworkWriter writer, Vector3 value) => Floats(writer, value.x, value.y, value.z);

        public static void WriteVector4(this NetworkWriter writer, Vector4 value) => Floats(writer, value.x, value.y, value.z, value.w);

        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value)
        {
            writer.WriteInt(value.x);
            writer.WriteInt(value.y);
        }

        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value)
        {
            writer.WriteInt(value.x);
            writer.WriteInt(value.y);
            writer.WriteInt(value.z);
        }

        public static void WriteColor(this NetworkWriter writer, Color value) => Floats(writer, value.r, value.g, value.b, value.a);

        public static void WriteColor32(this NetworkWriter writer, Color32 value)
        {
            writer.WriteByte(value.r);
            writer.WriteByte(value.g);
            writer.WriteByte(value.b);
            writer.WriteByte(value.a);
        }

        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) => Floats(writer, value.x, value.y, value.z, value.w);

        public static void WriteRect(this NetworkWriter writer, Rect value) => Floats(writer, value.x, value.y, value.width, value.height);

        public static void WritePlane(this NetworkWriter writer, Plane value)
        {
            writer.WriteVector3(value.normal);
            writer.WriteFloat(value.distance);
        }

        public static void WriteRay(this NetworkWriter writer, Ray value)
        {
            writer.WriteVector3(value.origin);
            writer.WriteVector3(value.direction);
        }

        public static void WriteLayerMask(this NetworkWriter writer, LayerMask value) => writer.WriteInt(value.value);

        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            Floats(writer, value.m00, value.m10, value.m20, value.m30, value.m01, value.m11, value.m21, value.m31,
                value.m02, value.m12, value.m22, value.m32, value.m03, value.m13, value.m23, value.m33);
        }

        public static void WriteGuid(this NetworkWriter writer, Guid value) => value.TryWriteBytes(writer.Take(16));

        public static void WriteDateTime(this NetworkWriter writer, DateTime value) => writer.WriteDouble(value.ToOADate());

        public static void WriteUri(this NetworkWriter writer, Uri value) => writer.WriteString(value?.ToString());

        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value)
        {
            if (value == null)
            {
                writer.WriteUInt(0);
                return;
            }
            if (value.netId == 0)
            {
                Debug.LogWarning($"Attempted to serialize unspawned GameObject: {value.name}. Prefabs and unspawned GameObjects would always be null on the other side. Please spawn it before using it in [SyncVar]s/Rpcs/Cmds/NetworkMessages etc.");
            }
            writer.WriteUInt(value.netId);
        }

        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            if (value == null || value.netId == 0)
            {
                writer.WriteNetworkIdentity(value == null ? null : value.netIdentity);
                return;
            }
            writer.WriteUInt(value.netId);
            writer.WriteByte(value.ComponentIndex);
        }

        public static void WriteTransform(this NetworkWriter writer, Transform value)
        {
            // A Transform without a NetworkIdentity writes 0 here with no warning, while Mirror
            // logs a warning that the Transform is not networked before writing 0.
            writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
        }

        public static void WriteGameObject(this NetworkWriter writer, GameObject value)
        {
            // A GameObject without a NetworkIdentity writes 0 here with no warning, while Mirror
            // logs a warning that the GameObject is not networked before writing it.
            writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
        }

        /// <summary>The size as two shorts (width -1 for null), then the pixels.</summary>
        public static void WriteTexture2D(this NetworkWriter writer, Texture2D value)
        {
            if (value == null)
            {
                writer.WriteShort(-1);
                return;
            }
            writer.WriteShort((short)value.width);
            writer.WriteShort((short)value.height);
            writer.WriteArray(value.GetPixels32());
        }

        /// <summary>The stand-in sprite holds no image, so its name is all it has to send (null for no sprite).</summary>
        public static void WriteSprite(this NetworkWriter writer, Sprite value)
        {
            // Mirror instead writes the sprite's texture, rect and pivot, so these bytes do not
            // follow Mirror's layout for a sprite.
            writer.WriteString(value == null ? null : value.name ?? "");
        }

        public static void WriteArray<T>(this NetworkWriter writer, T[] array)
        {
            writer.WriteInt(array == null ? -1 : array.Length);
            foreach (T item in array ?? Array.Empty<T>())
            {
                writer.Write(item);
            }
        }

        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            writer.WriteInt(list == null ? -1 : list.Count);
            foreach (T item in list ?? new List<T>())
            {
                writer.Write(item);
            }
        }

        public static void WriteByteNullable(this NetworkWriter writer, byte? value) => Nullable(writer, value, WriteByte);

        public static void WriteSByteNullable(this NetworkWriter writer, sbyte? value) => Nullable(writer, value, WriteSByte);

        public static void WriteCharNullable(this NetworkWriter writer, char? value) => Nullable(writer, value, WriteChar);

        public static void WriteBoolNullable(this NetworkWriter writer, bool? value) => Nullable(writer, value, WriteBool);

        public static void WriteShortNullable(this NetworkWriter writer, short? value) => Nullable(writer, value, WriteShort);

        public static void WriteUShortNullable(this NetworkWriter writer, ushort? value) => Nullable(writer, value, WriteUShort);

        public static void WriteIntNullable(this NetworkWriter writer, int? value) => Nullable(writer, value, WriteInt);

        public static void WriteUIntNullable(this NetworkWriter writer, uint? value) => Nullable(writer, value, WriteUInt);

        public static void WriteLongNullable(this NetworkWriter writer, long? value) => Nullable(writer, value, WriteLong);

        public static void WriteULongNullable(this NetworkWriter writer, ulong? value) => Nullable(writer, value, WriteULong);

        public static void WriteFloatNullable(this NetworkWriter writer, float? value) => Nullable(writer, value, WriteFloat);

        public static void WriteDoubleNullable(this NetworkWriter writer, double? value) => Nullable(writer, value, WriteDouble);

        public static void WriteDecimalNullable(this NetworkWriter writer, decimal? value) => Nullable(writer, value, WriteDecimal);

        public static void WriteVector2Nullable(this NetworkWriter writer, Vector2? value) => Nullable(writer, value, WriteVector2);

        public static void WriteVector3Nullable(this NetworkWriter writer, Vector3? value) => Nullable(writer, value, WriteVector3);

        public static void WriteVector4Nullable(this NetworkWriter writer, Vector4? value) => Nullable(writer, value, WriteVector4);

        public static void WriteVector2IntNullable(this NetworkWriter writer, Vector2Int? value) => Nullable(writer, value, WriteVector2Int);

        public static void WriteVector3IntNullable(this NetworkWriter writer, Vector3Int? value) => Nullable(writer, value, WriteVector3Int);

        public static void WriteColorNullable(this NetworkWriter writer, Color? value) => Nullable(writer, value, WriteColor);

        public static void WriteColor32Nullable(this NetworkWriter writer, Color32? value) => Nullable(writer, value, WriteColor32);

        public static void WriteQuaternionNullable(this NetworkWriter writer, Quaternion? value) => Nullable(writer, value, WriteQuaternion);

        public static void WriteRectNullable(this NetworkWriter writer, Rect? value) => Nullable(writer, value, WriteRect);

        public static void WritePlaneNullable(this NetworkWriter writer, Plane? value) => Nullable(writer, value, WritePlane);

        public static void WriteRayNullable(this NetworkWriter writer, Ray? value) => Nullable(writer, value, WriteRay);

        public static void WriteLayerMaskNullable(this NetworkWriter writer, LayerMask? value) => Nullable(writer, value, WriteLayerMask);

        public static void WriteMatrix4x4Nullable(this NetworkWriter writer, Matrix4x4? value) => Nullable(writer, value, WriteMatrix4x4);

        public static void WriteGuidNullable(this NetworkWriter writer, Guid? value) => Nullable(writer, value, WriteGuid);

        public static void WriteDateTimeNullable(this NetworkWriter writer, DateTime? value) => Nullable(writer, value, WriteDateTime);

        static void Floats(NetworkWriter writer, params float[] values)
        {
            foreach (float value in values)
            {
                writer.WriteFloat(value);
            }
        }

        static void Nullable<T>(NetworkWriter writer, T? value, Action<NetworkWriter, T> write) where T : struct
        {
            writer.WriteBool(value.HasValue);
            if (value.HasValue)
            {
                write(writer, value.Value);
            }
        }
    }
}
