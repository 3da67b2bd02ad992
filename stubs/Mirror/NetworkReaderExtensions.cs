// Stand-in for Mirror.NetworkReaderExtensions: the typed reads, each the mirror of its write in NetworkWriterExtensions.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>A networked object is looked up by netId among the spawned objects (the server's when it runs), or null.</summary>
    public static class NetworkReaderExtensions
    {
        static readonly UTF8Encoding encoding = new UTF8Encoding(false, true);

        public static byte ReadByte(this NetworkReader reader) => reader.Take(1)[0];

        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.ReadByte();

        public static char ReadChar(this NetworkReader reader) => (char)reader.ReadUShort();

        public static bool ReadBool(this NetworkReader reader) => reader.ReadByte() != 0;

        public static short ReadShort(this NetworkReader reader) => BinaryPrimitives.ReadInt16LittleEndian(reader.Take(2));

        public static ushort ReadUShort(this NetworkReader reader) => BinaryPrimitives.ReadUInt16LittleEndian(reader.Take(2));

        public static int ReadInt(this NetworkReader reader) => BinaryPrimitives.ReadInt32LittleEndian(reader.Take(4));

        public static uint ReadUInt(this NetworkReader reader) => BinaryPrimitives.ReadUInt32LittleEndian(reader.Take(4));

        public static long ReadLong(this NetworkReader reader) => BinaryPrimitives.ReadInt64LittleEndian(reader.Take(8));

        public static ulong ReadULong(this NetworkReader reader) => BinaryPrimitives.ReadUInt64LittleEndian(reader.Take(8));

        public static float ReadFloat(this NetworkReader reader) => BinaryPrimitives.ReadSingleLittleEndian(reader.Take(4));

        public static double ReadDouble(this NetworkReader reader) => BinaryPrimitives.ReadDoubleLittleEndian(reader.Take(8));

        public static decimal ReadDecimal(this NetworkReader reader)
        {
            return new decimal(new[] { reader.ReadInt(), reader.ReadInt(), reader.ReadInt(), reader.ReadInt() });
        }

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = reader.ReadUShort();
            // This stub checks no upper bound on size. Mirror throws an EndOfStreamException for a
            // string longer than its maximum string length.
            return size == 0 ? null : encoding.GetString(reader.Take(size - 1));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            ArraySegment<byte> segment = reader.ReadArraySegmentAndSize();
            return segment.Array == null ? null : segment.ToArray();
        }

        public static ArraySegment<byte> ReadArraySegmentAndSize(this NetworkReader reader)
        {
            uint size = reader.ReadUInt();
            return size == 0 ? default : reader.Take(checked((int)(size - 1)));
        }

        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadFloat(), reader.ReadFloat());

        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());

        public static Vector4 ReadVector4(this NetworkReader reader)
        {
            return new Vector4(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }

        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(reader.ReadInt(), reader.ReadInt());

        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(reader.ReadInt(), reader.ReadInt(), reader.ReadInt());

        public static Color ReadColor(this NetworkReader reader)
        {
            return new Color(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }

        public static Color32 ReadColor32(this NetworkReader reader)
        {
            return new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        }

        public static Quaternion ReadQuaternion(this NetworkReader reader)
        {
            return new Quaternion(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }

        public static Rect ReadRect(this NetworkReader reader)
        {
            return new Rect(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat());
        }

        public static Plane ReadPlane(this NetworkReader reader) => new Plane { normal = reader.ReadVector3(), distance = reader.ReadFloat() };

        public static Ray ReadRay(this NetworkReader reader) => new Ray(reader.ReadVector3(), reader.ReadVector3());

        public static LayerMask ReadLayerMask(this NetworkReader reader) => reader.ReadInt();

        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            return new Matrix4x4
            {
                m00 = reader.ReadFloat(), m10 = reader.ReadFloat(), m20 = reader.ReadFloat(), m30 = reader.ReadFloat(),
                m01 = reader.ReadFloat(), m11 = reader.ReadFloat(), m21 = reader.ReadFloat(), m31 = reader.ReadFloat(),
                m02 = reader.ReadFloat(), m12 = reader.ReadFloat(), m22 = reader.ReadFloat(), m32 = reader.ReadFloat(),
                m03 = reader.ReadFloat(), m13 = reader.ReadFloat(), m23 = reader.ReadFloat(), m33 = reader.ReadFloat(),
            };
        }

        public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.Take(16));

        public static DateTime ReadDateTime(this NetworkReader reader) => DateTime.FromOADate(reader.ReadDouble());

        public static Uri ReadUri(this NetworkReader reader)
        {
            string uri = reader.ReadString();
            return uri == null ? null : new Uri(uri);
        }

        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader) => Spawned(reader.ReadUInt());

        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            uint netId = reader.ReadUInt();
            if (netId == 0)
            {
                return null;
            }
            byte componentIndex = reader.ReadByte();
            NetworkIdentity identity = Spawned(netId);
            return identity != null ? identity.NetworkBehaviours[componentIndex] : null;
        }

        public static T ReadNetworkBehaviour<T>(this NetworkReader reader) where T : NetworkBehaviour => reader.ReadNetworkBehaviour() as T;

        public static NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = reader.ReadUInt();
            return new NetworkBehaviourSyncVar(netId, netId == 0 ? 0 : reader.ReadByte());
        }

        public static Transform ReadTransform(this NetworkReader reader)
        {
            NetworkIdentity identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.transform : null;
        }

        public static GameObject ReadGameObject(this NetworkReader reader)
        {
            NetworkIdentity identity = reader.ReadNetworkIdentity();
            return identity != null ? identity.gameObject : null;
        }

        public static Texture2D ReadTexture2D(this NetworkReader reader)
        {
            short width = reader.ReadShort();
            if (width == -1)
            {
                return null;
            }
            var texture = new Texture2D(width, reader.ReadShort());
            texture.SetPixels32(reader.ReadArray<Color32>());
            texture.Apply();
            return texture;
        }

        public static Sprite ReadSprite(this NetworkReader reader)
        {
            string name = reader.ReadString();
            // In this stub only a name crosses the wire, and the result is a Sprite with no
            // texture. Mirror reads a Texture2D, a Rect and a pivot, and builds the sprite with
            // Sprite.Create.
            return name == null ? null : new Sprite { name = name };
        }

        public static T[] ReadArray<T>(this NetworkReader reader)
        {
            int length = Length(reader);
            if (length < 0)
            {
                return null;
            }
            var array = new T[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = reader.Read<T>();
            }
            return array;
        }

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int length = Length(reader);
            if (length < 0)
            {
                return null;
            }
            var list = new List<T>(length);
            for (int i = 0; i < length; i++)
            {
                list.Add(reader.Read<T>());
            }
            return list;
        }

        public static byte? ReadByteNullable(this NetworkReader reader) => Nullable(reader, ReadByte);

        public static sbyte? ReadSByteNullable(this NetworkReader reader) => Nullable(reader, ReadSByte);

        public static char? ReadCharNullable(this NetworkReader reader) => Nullable(reader, ReadChar);

        public static bool? ReadBoolNullable(this NetworkReader reader) => Nullable(reader, ReadBool);

        public static short? ReadShortNullable(this NetworkReader reader) => Nullable(reader, ReadShort);

        public static ushort? ReadUShortNullable(this NetworkReader reader) => Nullable(reader, ReadUShort);

        public static int? ReadIntNullable(this NetworkReader reader) => Nullable(reader, ReadInt);

        public static uint? ReadUIntNullable(this NetworkReader reader) => Nullable(reader, ReadUInt);

        public static long? ReadLongNullable(this NetworkReader reader) => Nullable(reader, ReadLong);

        public static ulong? ReadULongNullable(this NetworkReader reader) => Nullable(reader, ReadULong);

        public static float? ReadFloatNullable(this NetworkReader reader) => Nullable(reader, ReadFloat);

        public static double? ReadDoubleNullable(this NetworkReader reader) => Nullable(reader, ReadDouble);

        public static decimal? ReadDecimalNullable(this NetworkReader reader) => Nullable(reader, ReadDecimal);

        public static Vector2? ReadVector2Nullable(this NetworkReader reader) => Nullable(reader, ReadVector2);

        public static Vector3? ReadVector3Nullable(this NetworkReader reader) => Nullable(reader, ReadVector3);

        public static Vector4? ReadVector4Nullable(this NetworkReader reader) => Nullable(reader, ReadVector4);

        public static Vector2Int? ReadVector2IntNullable(this NetworkReader reader) => Nullable(reader, ReadVector2Int);

        public static Vector3Int? ReadVector3IntNullable(this NetworkReader reader) => Nullable(reader, ReadVector3Int);

        public static Color? ReadColorNullable(this NetworkReader reader) => Nullable(reader, ReadColor);

        public static Color32? ReadColor32Nullable(this NetworkReader reader) => Nullable(reader, ReadColor32);

        public static Quaternion? ReadQuaternionNullable(this NetworkReader reader) => Nullable(reader, ReadQuaternion);

        public static Rect? ReadRectNullable(this NetworkReader reader) => Nullable(reader, ReadRect);

        public static Plane? ReadPlaneNullable(this NetworkReader reader) => Nullable(reader, ReadPlane);

        public static Ray? ReadRayNullable(this NetworkReader reader) => Nullable(reader, ReadRay);

        public static LayerMask? ReadLayerMaskNullable(this NetworkReader reader) => Nullable(reader, ReadLayerMask);

        public static Matrix4x4? ReadMatrix4x4Nullable(this NetworkReader reader) => Nullable(reader, ReadMatrix4x4);

        public static Guid? ReadGuidNullable(this NetworkReader reader) => Nullable(reader, ReadGuid);

        public static DateTime? ReadDateTimeNullable(this NetworkReader reader) => Nullable(reader, ReadDateTime);

        static T? Nullable<T>(NetworkReader reader, Func<NetworkReader, T> read) where T : struct
        {
            return reader.ReadBool() ? read(reader) : null;
        }

        /// <summary>An array or list length; one longer than the bytes left cannot be real, so it throws as Mirror does.</summary>
        static int Length(NetworkReader reader)
        {
            int length = reader.ReadInt();
            if (length > reader.Remaining)
            {
                throw new EndOfStreamException($"NetworkReader: a length of {length} is more than the {reader.Remaining} bytes left");
            }
            return length;
        }

        static NetworkIdentity Spawned(uint netId)
        {
            NetworkIdentity identity = null;
            if (netId != 0)
            {
                (NetworkServer.active ? NetworkServer.spawned : NetworkClient.spawned).TryGetValue(netId, out identity);
            }
            return identity;
        }
    }
}
