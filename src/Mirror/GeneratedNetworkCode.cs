/*
 * Converts network messages, enums, sync structs and object references to and from the byte stream
 * of Mirror's NetworkWriter and NetworkReader, and registers those conversions in the static
 * Writer<T>.write and Reader<T>.read slots so that generic Write<T> and Read<T> calls reach them.
 * The _Write_ and _Read_ pairs here handle their fields in one fixed order, with no names or tags
 * on the wire, so a reader only works while it walks the same fields in the same order as its
 * writer. Enums travel as their numeric value, scene components travel as network references, and
 * a few types are handed to outside helpers. InitReadWriters fills every slot before the first
 * scene loads, and the slots are consulted only later, when a value is actually written or read.
 */
using System;
using System.Collections.Generic;
using Dissonance.Integrations.MirrorIgnorance;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// Holds no state of its own: all data lives in the writer or reader passed in. The only shared
    /// state is the set of Writer&lt;T&gt; and Reader&lt;T&gt; slots that InitReadWriters fills,
    /// which is what links a type to its method here.
    /// </summary>
    public static class GeneratedNetworkCode
    {
        /// <summary>
        /// Reads no bytes because its writer writes none, so the returned message carries meaning
        /// only through its type. A field added to TimeSnapshotMessage needs matching lines in this
        /// reader and in its writer, or it will always arrive at its default value.
        /// </summary>
        public static TimeSnapshotMessage _Read_TimeSnapshotMessage(NetworkReader reader)
        {
            return new TimeSnapshotMessage();
        }

        public static void _Write_TimeSnapshotMessage(NetworkWriter writer, TimeSnapshotMessage value)
        {
        }

        /// <summary>
        /// Follows the same zero-byte pattern. ReadyMessage, NotReadyMessage and AddPlayerMessage
        /// below also carry no payload, so consuming them leaves the reader position unchanged for
        /// whatever is read next.
        /// </summary>
        public static ReadyMessage _Read_ReadyMessage(NetworkReader reader)
        {
            return new ReadyMessage();
        }

        public static void _Write_ReadyMessage(NetworkWriter writer, ReadyMessage value)
        {
        }

        public static NotReadyMessage _Read_NotReadyMessage(NetworkReader reader)
        {
            return new NotReadyMessage();
        }

        public static void _Write_NotReadyMessage(NetworkWriter writer, NotReadyMessage value)
        {
        }

        public static AddPlayerMessage _Read_AddPlayerMessage(NetworkReader reader)
        {
            return new AddPlayerMessage();
        }

        public static void _Write_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value)
        {
        }

        /// <summary>
        /// The fields are read as string, then one-byte operation, then bool, which is exactly the
        /// order of _Write_SceneMessage. Reading them in any other order would shift every later
        /// field, because the string before them has no fixed length.
        /// </summary>
        public static SceneMessage _Read_SceneMessage(NetworkReader reader)
        {
            return new SceneMessage
            {
                sceneName = reader.ReadString(),
                sceneOperation = _Read_SceneOperation(reader),
                customHandling = reader.ReadBool(),
            };
        }

        /// <summary>
        /// The raw byte becomes the enum value as it is, so the numeric value of each
        /// SceneOperation member is part of the wire format. Both ends must number the members the
        /// same way for an operation to mean the same thing on each side.
        /// </summary>
        public static SceneOperation _Read_SceneOperation(NetworkReader reader)
        {
            return (SceneOperation)reader.ReadByte();
        }

        /// <summary>
        /// Writes the length-prefixed scene name, then a single byte for the operation, then the
        /// customHandling flag. The reader can only find the operation after it has fully read the
        /// name.
        /// </summary>
        public static void _Write_SceneMessage(NetworkWriter writer, SceneMessage value)
        {
            writer.WriteString(value.sceneName);
            // Calling the shared enum writer instead of inlining the cast means SceneMessage and
            // CustomSceneChange encode SceneOperation identically.
            _Write_SceneOperation(writer, value.sceneOperation);
            writer.WriteBool(value.customHandling);
        }

        public static void _Write_SceneOperation(NetworkWriter writer, SceneOperation value)
        {
            // The cast keeps only the low 8 bits, so SceneOperation member values must stay within
            // 0 to 255 to round-trip. For example, a member value of 256 would go out as 0.
            writer.WriteByte((byte)value);
        }

        /// <summary>
        /// Reads a 7-byte header (a 4-byte netId, a 1-byte componentIndex and a 2-byte
        /// functionHash), then a length-prefixed payload. Because componentIndex is one byte, only
        /// components 0 to 255 on an object can be addressed. The payload segment points into the
        /// reader's buffer, so it is valid only until that buffer is reused.
        /// </summary>
        public static CommandMessage _Read_CommandMessage(NetworkReader reader)
        {
            return new CommandMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadByte(),
                functionHash = reader.ReadUShort(),
                payload = reader.ReadArraySegmentAndSize()
            };
        }

        /// <summary>
        /// The order here must match _Read_CommandMessage. The payload size is written before its
        /// bytes, so the reader can take exactly the payload and no more, even though the header in
        /// front of it has a fixed length.
        /// </summary>
        public static void _Write_CommandMessage(NetworkWriter writer, CommandMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            writer.WriteArraySegmentAndSize(value.payload);
        }

        /// <summary>
        /// Uses the same layout as CommandMessage, byte for byte: a 7-byte header and then a sized
        /// payload. Nothing read here tells the two apart; only the message type does, so a change
        /// to one header layout does not automatically change the other.
        /// </summary>
        public static RpcMessage _Read_RpcMessage(NetworkReader reader)
        {
            return new RpcMessage
            {
                netId = reader.ReadUInt(),
                componentIndex = reader.ReadByte(),
                functionHash = reader.ReadUShort(),
                payload = reader.ReadArraySegmentAndSize()
            };
        }

        public static void _Write_RpcMessage(NetworkWriter writer, RpcMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteByte(value.componentIndex);
            writer.WriteUShort(value.functionHash);
            writer.WriteArraySegmentAndSize(value.payload);
        }

        /// <summary>
        /// Reads 58 fixed bytes before the payload: netId 4, two flags 2, sceneId 8, assetId 4,
        /// position 12, rotation 16 and scale 12. Both sceneId and assetId are read whatever their
        /// values, so a zero in either one still takes its full width.
        /// </summary>
        public static SpawnMessage _Read_SpawnMessage(NetworkReader reader)
        {
            return new SpawnMessage
            {
                netId = reader.ReadUInt(),
                isLocalPlayer = reader.ReadBool(),
                isOwner = reader.ReadBool(),
                sceneId = reader.ReadULong(),
                assetId = reader.ReadUInt(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                scale = reader.ReadVector3(),
                payload = reader.ReadArraySegmentAndSize()
            };
        }

        /// <summary>
        /// Must keep the exact sequence of _Read_SpawnMessage, including isLocalPlayer before
        /// isOwner. ChangeOwnerMessage writes the same two flags in the opposite order, so the flag
        /// lines cannot be copied between the two pairs by position.
        /// </summary>
        public static void _Write_SpawnMessage(NetworkWriter writer, SpawnMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBool(value.isLocalPlayer);
            writer.WriteBool(value.isOwner);
            writer.WriteULong(value.sceneId);
            writer.WriteUInt(value.assetId);
            writer.WriteVector3(value.position);
            // Rotation goes out as a full quaternion of four floats, which accounts for 16 of the
            // 58 header bytes.
            writer.WriteQuaternion(value.rotation);
            writer.WriteVector3(value.scale);
            // The payload comes last, so its variable length never moves the offsets of the
            // transform fields in front of it.
            writer.WriteArraySegmentAndSize(value.payload);
        }

        /// <summary>
        /// Reads 6 bytes: the 4-byte netId, then isOwner, then isLocalPlayer. This is the reverse
        /// of the flag order in SpawnMessage.
        /// </summary>
        public static ChangeOwnerMessage _Read_ChangeOwnerMessage(NetworkReader reader)
        {
            return new ChangeOwnerMessage
            {
                netId = reader.ReadUInt(),
                isOwner = reader.ReadBool(),
                isLocalPlayer = reader.ReadBool(),
            };
        }

        public static void _Write_ChangeOwnerMessage(NetworkWriter writer, ChangeOwnerMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteBool(value.isOwner);
            writer.WriteBool(value.isLocalPlayer);
        }

        /// <summary>
        /// This is another empty pair, like ObjectSpawnFinishedMessage below: only the type matters
        /// and no bytes are consumed.
        /// </summary>
        public static ObjectSpawnStartedMessage _Read_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            return new ObjectSpawnStartedMessage();
        }

        public static void _Write_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value)
        {
        }

        public static ObjectSpawnFinishedMessage _Read_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            return new ObjectSpawnFinishedMessage();
        }

        public static void _Write_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value)
        {
        }

        /// <summary>
        /// Reads only the 4-byte netId. That id is the sole thing identifying the object, so the
        /// receiver has to look the object up by it.
        /// </summary>
        public static ObjectDestroyMessage _Read_ObjectDestroyMessage(NetworkReader reader)
        {
            return new ObjectDestroyMessage
            {
                netId = reader.ReadUInt()
            };
        }

        public static void _Write_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        /// <summary>
        /// Has the same 4-byte layout as ObjectDestroyMessage. Only the message type distinguishes
        /// hiding an object from destroying it.
        /// </summary>
        public static ObjectHideMessage _Read_ObjectHideMessage(NetworkReader reader)
        {
            return new ObjectHideMessage
            {
                netId = reader.ReadUInt()
            };
        }

        public static void _Write_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value)
        {
            writer.WriteUInt(value.netId);
        }

        /// <summary>
        /// Reads the netId and then a length-prefixed payload. The payload's inner layout is not
        /// parsed here, and, as with the command payload, the segment points into the reader's
        /// buffer rather than being copied.
        /// </summary>
        public static EntityStateMessage _Read_EntityStateMessage(NetworkReader reader)
        {
            return new EntityStateMessage
            {
                netId = reader.ReadUInt(),
                payload = reader.ReadArraySegmentAndSize()
            };
        }

        public static void _Write_EntityStateMessage(NetworkWriter writer, EntityStateMessage value)
        {
            writer.WriteUInt(value.netId);
            writer.WriteArraySegmentAndSize(value.payload);
        }

        /// <summary>
        /// Reads two doubles, 16 bytes in all: localTime first, then predictedTimeAdjusted.
        /// </summary>
        public static NetworkPingMessage _Read_NetworkPingMessage(NetworkReader reader)
        {
            return new NetworkPingMessage
            {
                localTime = reader.ReadDouble(),
                predictedTimeAdjusted = reader.ReadDouble()
            };
        }

        public static void _Write_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value)
        {
            writer.WriteDouble(value.localTime);
            writer.WriteDouble(value.predictedTimeAdjusted);
        }

        /// <summary>
        /// Reads three doubles, 24 bytes in all. localTime comes first as in the ping, followed by
        /// the unadjusted and then the adjusted prediction error, so these three must keep their
        /// order in both methods.
        /// </summary>
        public static NetworkPongMessage _Read_NetworkPongMessage(NetworkReader reader)
        {
            return new NetworkPongMessage
            {
                localTime = reader.ReadDouble(),
                predictionErrorUnadjusted = reader.ReadDouble(),
                predictionErrorAdjusted = reader.ReadDouble()
            };
        }

        public static void _Write_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value)
        {
            writer.WriteDouble(value.localTime);
            writer.WriteDouble(value.predictionErrorUnadjusted);
            writer.WriteDouble(value.predictionErrorAdjusted);
        }

        /// <summary>
        /// Reads 28 bytes: a 12-byte position, a 4-byte int index, then volume, pitch and
        /// maxDistance as 4-byte floats.
        /// </summary>
        public static global::Audio3DMessage _Read_Audio3DMessage(NetworkReader reader)
        {
            return new global::Audio3DMessage
            {
                pos = reader.ReadVector3(),
                index = reader.ReadInt(),
                volume = reader.ReadFloat(),
                pitch = reader.ReadFloat(),
                maxDistance = reader.ReadFloat(),
            };
        }

        /// <summary>
        /// index goes out as a full int, so negative values round-trip unchanged. The three floats
        /// are sent as they are, without any clamping to a range.
        /// </summary>
        public static void _Write_Audio3DMessage(NetworkWriter writer, global::Audio3DMessage value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteInt(value.index);
            writer.WriteFloat(value.volume);
            writer.WriteFloat(value.pitch);
            writer.WriteFloat(value.maxDistance);
        }

        /// <summary>
        /// The request has no fields, so reading it consumes nothing, and any bytes after it belong
        /// to whatever the caller reads next.
        /// </summary>
        public static Discovery.ServerRequest _Read_Discovery_002EServerRequest(NetworkReader reader)
        {
            return new Discovery.ServerRequest();
        }

        public static void _Write_Discovery_002EServerRequest(NetworkWriter writer, Discovery.ServerRequest value)
        {
        }

        /// <summary>
        /// Reads the uri first and then the 8-byte serverId. Because the uri has a variable length,
        /// serverId can only be located after the uri has been read completely.
        /// </summary>
        public static Discovery.ServerResponse _Read_Discovery_002EServerResponse(NetworkReader reader)
        {
            return new Discovery.ServerResponse
            {
                uri = reader.ReadUri(),
                serverId = reader.ReadLong()
            };
        }

        public static void _Write_Discovery_002EServerResponse(NetworkWriter writer, Discovery.ServerResponse value)
        {
            // The uri goes out through WriteUri, and the reader must use ReadUri in the same
            // position.
            writer.WriteUri(value.uri);
            writer.WriteLong(value.serverId);
        }

        /// <summary>
        /// The whole message is a single length-prefixed string, so its size depends entirely on
        /// the length of sceneToUnload.
        /// </summary>
        public static global::EveryoneIsReady _Read_EveryoneIsReady(NetworkReader reader)
        {
            return new global::EveryoneIsReady
            {
                sceneToUnload = reader.ReadString(),
            };
        }

        public static void _Write_EveryoneIsReady(NetworkWriter writer, global::EveryoneIsReady value)
        {
            writer.WriteString(value.sceneToUnload);
        }

        /// <summary>
        /// Returns the default value and reads nothing. If KickMessage gains fields, they must be
        /// added here and in the writer, because this pair moves no data.
        /// </summary>
        public static global::KickMessage _Read_KickMessage(NetworkReader reader)
        {
            return default(global::KickMessage);
        }

        public static void _Write_KickMessage(NetworkWriter writer, global::KickMessage value)
        {
        }

        /// <summary>
        /// Reuses _Read_SceneOperation, so the operation is one byte here just as in SceneMessage.
        /// Unlike SceneMessage, no flag follows it.
        /// </summary>
        public static global::CustomSceneChange _Read_CustomSceneChange(NetworkReader reader)
        {
            return new global::CustomSceneChange
            {
                sceneName = reader.ReadString(),
                operation = _Read_SceneOperation(reader),
            };
        }

        public static void _Write_CustomSceneChange(NetworkWriter writer, global::CustomSceneChange value)
        {
            writer.WriteString(value.sceneName);
            _Write_SceneOperation(writer, value.operation);
        }

        /// <summary>
        /// Builds the value from its default and reads no bytes, matching the empty writer.
        /// ReturnToLobbyMessage below works the same way.
        /// </summary>
        public static global::MapLoaded _Read_MapLoaded(NetworkReader reader)
        {
            return default(global::MapLoaded);
        }

        public static void _Write_MapLoaded(NetworkWriter writer, global::MapLoaded value)
        {
        }

        public static global::ReturnToLobbyMessage _Read_ReturnToLobbyMessage(NetworkReader reader)
        {
            return default(global::ReturnToLobbyMessage);
        }

        public static void _Write_ReturnToLobbyMessage(NetworkWriter writer, global::ReturnToLobbyMessage value)
        {
        }

        /// <summary>
        /// Only the message text travels in this message; no sender field is read.
        /// </summary>
        public static global::ChatMessageToServer _Read_ChatMessageToServer(NetworkReader reader)
        {
            return new global::ChatMessageToServer
            {
                message = reader.ReadString(),
            };
        }

        public static void _Write_ChatMessageToServer(NetworkWriter writer, global::ChatMessageToServer value)
        {
            writer.WriteString(value.message);
        }

        /// <summary>
        /// Reads the 1-byte isSenderDead first, then the username and the message. The two strings
        /// have the same wire shape, so swapping them in only one of the two methods would silently
        /// exchange the texts rather than fail.
        /// </summary>
        public static global::ChatMessageToClient _Read_ChatMessageToClient(NetworkReader reader)
        {
            return new global::ChatMessageToClient
            {
                isSenderDead = reader.ReadBool(),
                username = reader.ReadString(),
                message = reader.ReadString(),
            };
        }

        public static void _Write_ChatMessageToClient(NetworkWriter writer, global::ChatMessageToClient value)
        {
            writer.WriteBool(value.isSenderDead);
            writer.WriteString(value.username);
            writer.WriteString(value.message);
        }

        /// <summary>
        /// Reads an 8-byte steamId followed by two strings, username and then version. The order is
        /// the only thing that tells the two strings apart on the wire.
        /// </summary>
        public static global::MultiplayerAuthenticator.AuthRequestMessage _Read_MultiplayerAuthenticator_002EAuthRequestMessage(NetworkReader reader)
        {
            return new global::MultiplayerAuthenticator.AuthRequestMessage
            {
                steamId = reader.ReadULong(),
                username = reader.ReadString(),
                version = reader.ReadString(),
            };
        }

        public static void _Write_MultiplayerAuthenticator_002EAuthRequestMessage(NetworkWriter writer, global::MultiplayerAuthenticator.AuthRequestMessage value)
        {
            writer.WriteULong(value.steamId);
            writer.WriteString(value.username);
            writer.WriteString(value.version);
        }

        /// <summary>
        /// The whole response is one byte, so rejection can take 256 distinct values, and 0 is as
        /// valid on the wire as any other value.
        /// </summary>
        public static global::MultiplayerAuthenticator.AuthResponseMessage _Read_MultiplayerAuthenticator_002EAuthResponseMessage(NetworkReader reader)
        {
            return new global::MultiplayerAuthenticator.AuthResponseMessage
            {
                rejection = reader.ReadByte(),
            };
        }

        public static void _Write_MultiplayerAuthenticator_002EAuthResponseMessage(NetworkWriter writer, global::MultiplayerAuthenticator.AuthResponseMessage value)
        {
            writer.WriteByte(value.rejection);
        }

        /// <summary>
        /// Reads a length-prefixed name and then a 1-byte completion flag. The flag can only be
        /// found after the variable-length name has been read.
        /// </summary>
        public static global::ObjectiveMessage _Read_ObjectiveMessage(NetworkReader reader)
        {
            return new global::ObjectiveMessage
            {
                objectiveName = reader.ReadString(),
                complete = reader.ReadBool(),
            };
        }

        public static void _Write_ObjectiveMessage(NetworkWriter writer, global::ObjectiveMessage value)
        {
            writer.WriteString(value.objectiveName);
            writer.WriteBool(value.complete);
        }

        /// <summary>
        /// Reads 16 bytes: a 12-byte position and a 4-byte explosion type. The type goes through
        /// _Read_ExplosionType, so the enum's width is defined in one place.
        /// </summary>
        public static global::ExplosionMessage _Read_ExplosionMessage(NetworkReader reader)
        {
            return new global::ExplosionMessage
            {
                position = reader.ReadVector3(),
                explosionType = _Read_ExplosionType(reader),
            };
        }

        /// <summary>
        /// Unlike SceneOperation, this enum travels as a 4-byte int, so any member value within int
        /// range round-trips.
        /// </summary>
        public static global::ExplosionType _Read_ExplosionType(NetworkReader reader)
        {
            return (global::ExplosionType)reader.ReadInt();
        }

        public static void _Write_ExplosionMessage(NetworkWriter writer, global::ExplosionMessage value)
        {
            writer.WriteVector3(value.position);
            _Write_ExplosionType(writer, value.explosionType);
        }

        public static void _Write_ExplosionType(NetworkWriter writer, global::ExplosionType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Writes 35 fixed bytes: four floats (16), four flags (4), two ints (8) and seven flags
        /// (7). It then writes the nullable forceItem, whose size is set by
        /// CustomWriteReadsForDroppedItemData. Putting the item last means its variable size never
        /// shifts the offsets of the other fields.
        /// </summary>
        public static void _Write_PlayerInput(NetworkWriter writer, global::PlayerInput value)
        {
            writer.WriteFloat(value.camX);
            writer.WriteFloat(value.camY);
            writer.WriteFloat(value.x);
            writer.WriteFloat(value.z);
            writer.WriteBool(value.jump);
            writer.WriteBool(value.fart);
            writer.WriteBool(value.crouch);
            writer.WriteBool(value.interact);
            writer.WriteInt(value.toolSwitchIndexScroll);
            writer.WriteInt(value.toolSwitchIndex);
            writer.WriteBool(value.emote);
            writer.WriteBool(value.drop);
            writer.WriteBool(value.run);
            writer.WriteBool(value.useItem);
            writer.WriteBool(value.lockYaw);
            writer.WriteBool(value.noXZVelocityChange);
            writer.WriteBool(value.noEmotes);
            // Calls the nullable item helper directly instead of going through
            // Writer<ItemData?>.write. Both paths reach the same method, as the registration in
            // InitReadWriters shows.
            global::CustomWriteReadsForDroppedItemData.WriteItemDataNullable(writer, value.forceItem);
        }

        /// <summary>
        /// Field order must match _Write_PlayerInput exactly. With eleven bool fields in two runs,
        /// swapping two of them in only one method would not change the byte count, and inputs such
        /// as jump and crouch would arrive crossed without any error.
        /// </summary>
        public static global::PlayerInput _Read_PlayerInput(NetworkReader reader)
        {
            return new global::PlayerInput
            {
                camX = reader.ReadFloat(),
                camY = reader.ReadFloat(),
                x = reader.ReadFloat(),
                z = reader.ReadFloat(),
                jump = reader.ReadBool(),
                fart = reader.ReadBool(),
                crouch = reader.ReadBool(),
                interact = reader.ReadBool(),
                toolSwitchIndexScroll = reader.ReadInt(),
                toolSwitchIndex = reader.ReadInt(),
                emote = reader.ReadBool(),
                drop = reader.ReadBool(),
                run = reader.ReadBool(),
                useItem = reader.ReadBool(),
                lockYaw = reader.ReadBool(),
                noXZVelocityChange = reader.ReadBool(),
                noEmotes = reader.ReadBool(),
                forceItem = global::CustomWriteReadsForDroppedItemData.ReadItemDataNullable(reader),
            };
        }

        /// <summary>
        /// This enum travels as a 4-byte int. Its reader below must also stay at int width, or
        /// every field after it would be read from the wrong bytes.
        /// </summary>
        public static void _Write_ArcadeBase_002EArcadeState(NetworkWriter writer, global::ArcadeBase.ArcadeState value)
        {
            writer.WriteInt((int)value);
        }

        public static global::ArcadeBase.ArcadeState _Read_ArcadeBase_002EArcadeState(NetworkReader reader)
        {
            return (global::ArcadeBase.ArcadeState)reader.ReadInt();
        }

        /// <summary>
        /// WriteList writes the element count and then calls the Writer&lt;Vector2&gt; slot for
        /// each element, so this method depends on the Vector2 registration in InitReadWriters.
        /// </summary>
        public static void _Write_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector2_003E(NetworkWriter writer, List<Vector2> value)
        {
            writer.WriteList(value);
        }

        /// <summary>
        /// ReadList reads the count and then calls Reader&lt;Vector2&gt; once per element. For
        /// example, three points take the count prefix plus 3 × 8 = 24 bytes.
        /// </summary>
        public static List<Vector2> _Read_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector2_003E(NetworkReader reader)
        {
            return reader.ReadList<Vector2>();
        }

        /// <summary>
        /// WriteArray sends each element through Writer&lt;PlayerController&gt;, which writes a
        /// network reference rather than the controller's state. Registration order in
        /// InitReadWriters does not matter, because the slot is looked up only when the array is
        /// written.
        /// </summary>
        public static void _Write_PlayerController_005B_005D(NetworkWriter writer, global::PlayerController[] value)
        {
            writer.WriteArray(value);
        }

        /// <summary>
        /// Each element goes through Writer&lt;ulong&gt; at 8 bytes apiece, so n entries take the
        /// count prefix plus 8n bytes.
        /// </summary>
        public static void _Write_System_002EUInt64_005B_005D(NetworkWriter writer, ulong[] value)
        {
            writer.WriteArray(value);
        }

        /// <summary>
        /// Each element is read through the Reader&lt;PlayerController&gt; slot, which resolves the
        /// reference on the receiving side, so each entry refers to that side's own instance of the
        /// object.
        /// </summary>
        public static global::PlayerController[] _Read_PlayerController_005B_005D(NetworkReader reader)
        {
            return reader.ReadArray<global::PlayerController>();
        }

        public static ulong[] _Read_System_002EUInt64_005B_005D(NetworkReader reader)
        {
            return reader.ReadArray<ulong>();
        }

        /// <summary>
        /// This enum travels as a 4-byte int. The cast in the reader below turns the int back into
        /// the enum without any mapping table, so the numeric values are the format.
        /// </summary>
        public static void _Write_BulletHitSurface(NetworkWriter writer, global::BulletHitSurface value)
        {
            writer.WriteInt((int)value);
        }

        public static global::BulletHitSurface _Read_BulletHitSurface(NetworkReader reader)
        {
            return (global::BulletHitSurface)reader.ReadInt();
        }

        /// <summary>
        /// Uses the same scheme as the Vector2 list but with 12 bytes per element. For example, a
        /// 10-point list takes the count prefix plus 120 bytes.
        /// </summary>
        public static void _Write_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector3_003E(NetworkWriter writer, List<Vector3> value)
        {
            writer.WriteList(value);
        }

        public static List<Vector3> _Read_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector3_003E(NetworkReader reader)
        {
            return reader.ReadList<Vector3>();
        }

        /// <summary>
        /// Actions travel as their int value. If several flags were combined into one value, they
        /// would also cross intact, since the full 32 bits are written.
        /// </summary>
        public static void _Write_PlayerInputListener_002EPlayerActions(NetworkWriter writer, global::PlayerInputListener.PlayerActions value)
        {
            writer.WriteInt((int)value);
        }

        public static global::PlayerInputListener.PlayerActions _Read_PlayerInputListener_002EPlayerActions(NetworkReader reader)
        {
            return (global::PlayerInputListener.PlayerActions)reader.ReadInt();
        }

        /// <summary>
        /// Used inside both PlayerSyncData and Osmis.OsmisSyncData, so changing this width changes
        /// both layouts at once.
        /// </summary>
        public static void _Write_SurfaceType(NetworkWriter writer, global::SurfaceType value)
        {
            writer.WriteInt((int)value);
        }

        public static global::SurfaceType _Read_SurfaceType(NetworkReader reader)
        {
            return (global::SurfaceType)reader.ReadInt();
        }

        /// <summary>
        /// Field order must match _Read_PlayerSyncData. currentGround goes out as a network
        /// reference and itemInHand as a nullable item, and both have variable size. Every field
        /// after currentGround therefore sits at an offset that depends on it, so the reader must
        /// walk the fields in order and cannot seek to one.
        /// </summary>
        public static void _Write_PlayerSyncData(NetworkWriter writer, global::PlayerSyncData value)
        {
            writer.WriteFloat(value.xInput);
            writer.WriteFloat(value.zInput);
            writer.WriteBool(value.useItemInput);
            _Write_SurfaceType(writer, value.surface);
            writer.WriteVector3(value.pos);
            writer.WriteVector3(value.groundPos);
            // Written through the base NetworkBehaviour reference writer. The reader asks for a
            // MoveWithGround, so the object must resolve to that component type on the other side
            // for the round trip to return it.
            writer.WriteNetworkBehaviour(value.currentGround);
            writer.WriteVector3(value.lastSafePos);
            writer.WriteFloat(value.pitch);
            writer.WriteFloat(value.yaw);
            writer.WriteFloat(value.normalizedSpeed);
            writer.WriteBool(value.isGrounded);
            writer.WriteBool(value.isConstrained);
            writer.WriteVector3(value.velocityXZ);
            writer.WriteFloat(value.velocityY);
            writer.WriteBool(value.isRunning);
            writer.WriteBool(value.isCrouching);
            writer.WriteBool(value.isSmall);
            global::CustomWriteReadsForDroppedItemData.WriteItemDataNullable(writer, value.itemInHand);
        }

        /// <summary>
        /// The fixed parts add up to 82 bytes: 8 for the two inputs, 1 flag, 4 for surface and 24
        /// for pos and groundPos before the reference, then 12 for lastSafePos, 12 for pitch, yaw
        /// and speed, 2 flags, 16 for velocity and 3 flags. The reference and the item add their
        /// own variable sizes.
        /// </summary>
        public static global::PlayerSyncData _Read_PlayerSyncData(NetworkReader reader)
        {
            return new global::PlayerSyncData
            {
                xInput = reader.ReadFloat(),
                zInput = reader.ReadFloat(),
                useItemInput = reader.ReadBool(),
                surface = _Read_SurfaceType(reader),
                pos = reader.ReadVector3(),
                groundPos = reader.ReadVector3(),
                currentGround = reader.ReadNetworkBehaviour<global::MoveWithGround>(),
                lastSafePos = reader.ReadVector3(),
                pitch = reader.ReadFloat(),
                yaw = reader.ReadFloat(),
                normalizedSpeed = reader.ReadFloat(),
                isGrounded = reader.ReadBool(),
                isConstrained = reader.ReadBool(),
                velocityXZ = reader.ReadVector3(),
                velocityY = reader.ReadFloat(),
                isRunning = reader.ReadBool(),
                isCrouching = reader.ReadBool(),
                isSmall = reader.ReadBool(),
                itemInHand = global::CustomWriteReadsForDroppedItemData.ReadItemDataNullable(reader),
            };
        }

        /// <summary>
        /// playerIndex is a nullable byte, written as a has-value flag followed by the byte only
        /// when a value is present. A context with no player is therefore one byte shorter than one
        /// with a player.
        /// </summary>
        public static void _Write_DamageContext(NetworkWriter writer, global::DamageContext value)
        {
            writer.WriteByteNullable(value.playerIndex);
            writer.WriteVector3(value.position);
            writer.WriteVector3(value.normal);
            writer.WriteInt(value.damage);
            writer.WriteFloat(value.force);
            // DamageType and DeathType each take 4 bytes through their own enum writers, and the
            // reader below calls the matching readers in the same order.
            _Write_DamageType(writer, value.damageType);
            _Write_DeathType(writer, value.deathType);
            writer.WriteFloat(value.backroomsDeMultiplier);
        }

        public static void _Write_DamageType(NetworkWriter writer, global::DamageType value)
        {
            writer.WriteInt((int)value);
        }

        public static void _Write_DeathType(NetworkWriter writer, global::DeathType value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// Apart from playerIndex, the fields take 44 bytes (12 + 12 + 4 + 4 + 4 + 4 + 4). The
        /// whole context is 46 bytes when playerIndex is present and 45 when it is null.
        /// </summary>
        public static global::DamageContext _Read_DamageContext(NetworkReader reader)
        {
            return new global::DamageContext
            {
                playerIndex = reader.ReadByteNullable(),
                position = reader.ReadVector3(),
                normal = reader.ReadVector3(),
                damage = reader.ReadInt(),
                force = reader.ReadFloat(),
                damageType = _Read_DamageType(reader),
                deathType = _Read_DeathType(reader),
                backroomsDeMultiplier = reader.ReadFloat(),
            };
        }

        public static global::DamageType _Read_DamageType(NetworkReader reader)
        {
            return (global::DamageType)reader.ReadInt();
        }

        public static global::DeathType _Read_DeathType(NetworkReader reader)
        {
            return (global::DeathType)reader.ReadInt();
        }

        /// <summary>
        /// Like SceneOperation, this enum uses a single byte, so member values must fit within 0 to
        /// 255 to round-trip.
        /// </summary>
        public static void _Write_YozgatTelerick_002ETelerickDialogEvents(NetworkWriter writer, global::YozgatTelerick.TelerickDialogEvents value)
        {
            writer.WriteByte((byte)value);
        }

        public static global::YozgatTelerick.TelerickDialogEvents _Read_YozgatTelerick_002ETelerickDialogEvents(NetworkReader reader)
        {
            return (global::YozgatTelerick.TelerickDialogEvents)reader.ReadByte();
        }

        /// <summary>
        /// This enum travels as a 4-byte int. The reader below must read exactly four bytes back
        /// for the stream to stay aligned.
        /// </summary>
        public static void _Write_ProjectileType(NetworkWriter writer, global::ProjectileType value)
        {
            writer.WriteInt((int)value);
        }

        public static global::ProjectileType _Read_ProjectileType(NetworkReader reader)
        {
            return (global::ProjectileType)reader.ReadInt();
        }

        /// <summary>
        /// Writes 28 bytes: a 12-byte position and then a 16-byte rotation. The reader below takes
        /// them back in the same order.
        /// </summary>
        public static void _Write_VentManager_002EVentPosition(NetworkWriter writer, global::VentManager.VentPosition value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteQuaternion(value.rot);
        }

        public static global::VentManager.VentPosition _Read_VentManager_002EVentPosition(NetworkReader reader)
        {
            return new global::VentManager.VentPosition
            {
                pos = reader.ReadVector3(),
                rot = reader.ReadQuaternion(),
            };
        }

        /// <summary>
        /// Writes 20 bytes: the position, then yaw and normalizedSpeed as floats. Both floats are
        /// sent as they are, so any range on normalizedSpeed is kept only by whatever sets it.
        /// </summary>
        public static void _Write_CeilingwalkerSyncData(NetworkWriter writer, global::CeilingwalkerSyncData value)
        {
            writer.WriteVector3(value.pos);
            writer.WriteFloat(value.yaw);
            writer.WriteFloat(value.normalizedSpeed);
        }

        public static global::CeilingwalkerSyncData _Read_CeilingwalkerSyncData(NetworkReader reader)
        {
            return new global::CeilingwalkerSyncData
            {
                pos = reader.ReadVector3(),
                yaw = reader.ReadFloat(),
                normalizedSpeed = reader.ReadFloat(),
            };
        }

        /// <summary>
        /// Writes 24 bytes: origin 12, yRot 4 and intimidated 4, with the state written last as a
        /// 4-byte int.
        /// </summary>
        public static void _Write_Dexter_002EDexterSyncData(NetworkWriter writer, global::Dexter.DexterSyncData value)
        {
            writer.WriteVector3(value.origin);
            writer.WriteFloat(value.yRot);
            writer.WriteFloat(value.intimidated);
            _Write_Dexter_002EDexterState(writer, value.state);
        }

        public static void _Write_Dexter_002EDexterState(NetworkWriter writer, global::Dexter.DexterState value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// state is read last to mirror the writer. Reading it first would interpret the first 4
        /// bytes of origin, the float x, as the state.
        /// </summary>
        public static global::Dexter.DexterSyncData _Read_Dexter_002EDexterSyncData(NetworkReader reader)
        {
            return new global::Dexter.DexterSyncData
            {
                origin = reader.ReadVector3(),
                yRot = reader.ReadFloat(),
                intimidated = reader.ReadFloat(),
                state = _Read_Dexter_002EDexterState(reader),
            };
        }

        public static global::Dexter.DexterState _Read_Dexter_002EDexterState(NetworkReader reader)
        {
            return (global::Dexter.DexterState)reader.ReadInt();
        }

        /// <summary>
        /// Writes 24 fixed bytes (origin 12, then yRot, state and surface at 4 each), followed by a
        /// variable-size reference to the target. Putting the reference last keeps its size from
        /// moving the other fields.
        /// </summary>
        public static void _Write_Osmis_002EOsmisSyncData(NetworkWriter writer, global::Osmis.OsmisSyncData value)
        {
            writer.WriteVector3(value.origin);
            writer.WriteFloat(value.yRot);
            _Write_Osmis_002EOsmisState(writer, value.state);
            _Write_SurfaceType(writer, value.surface);
            // The target goes out as a generic NetworkBehaviour reference, and the reader resolves
            // it as a PlayerController.
            writer.WriteNetworkBehaviour(value.target);
        }

        public static void _Write_Osmis_002EOsmisState(NetworkWriter writer, global::Osmis.OsmisState value)
        {
            writer.WriteInt((int)value);
        }

        /// <summary>
        /// The reader resolves the target reference through
        /// ReadNetworkBehaviour&lt;PlayerController&gt; directly, not through the registered slot,
        /// so replacing the PlayerController slot does not affect this field.
        /// </summary>
        public static global::Osmis.OsmisSyncData _Read_Osmis_002EOsmisSyncData(NetworkReader reader)
        {
            return new global::Osmis.OsmisSyncData
            {
                origin = reader.ReadVector3(),
                yRot = reader.ReadFloat(),
                state = _Read_Osmis_002EOsmisState(reader),
                surface = _Read_SurfaceType(reader),
                target = reader.ReadNetworkBehaviour<global::PlayerController>(),
            };
        }

        public static global::Osmis.OsmisState _Read_Osmis_002EOsmisState(NetworkReader reader)
        {
            return (global::Osmis.OsmisState)reader.ReadInt();
        }

        /// <summary>
        /// This enum travels as a 4-byte int. The reader below must read the same width, or the
        /// fields after it would shift.
        /// </summary>
        public static void _Write_InstrumentItem_002EInstrumentMusic(NetworkWriter writer, global::InstrumentItem.InstrumentMusic value)
        {
            writer.WriteInt((int)value);
        }

        public static global::InstrumentItem.InstrumentMusic _Read_InstrumentItem_002EInstrumentMusic(NetworkReader reader)
        {
            return (global::InstrumentItem.InstrumentMusic)reader.ReadInt();
        }

        /// <summary>
        /// Unity calls this method before the first scene loads, so the slots are in place before
        /// scene objects start serializing. Each assignment replaces whatever delegate the slot
        /// held, so if another initializer assigns the same type afterwards, the later assignment
        /// wins. Writers are set before readers, but the order has no effect, since a slot is
        /// looked up only when a value is written or read.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Plain built-in types come first. These are the slots that WriteList and WriteArray
            // use for their elements and that every Write<T> call on a plain value uses.
            Writer<byte>.write = delegate(NetworkWriter writer, byte value)
            {
                writer.WriteByte(value);
            };
            // Nullable slots are separate from the plain ones. Writer<byte?> is a different static
            // class from Writer<byte>, so each one must be filled on its own; a nullable value is
            // written as a has-value flag and then the value only when present.
            Writer<byte?>.write = delegate(NetworkWriter writer, byte? value)
            {
                writer.WriteByteNullable(value);
            };
            Writer<sbyte>.write = delegate(NetworkWriter writer, sbyte value)
            {
                writer.WriteSByte(value);
            };
            Writer<sbyte?>.write = delegate(NetworkWriter writer, sbyte? value)
            {
                writer.WriteSByteNullable(value);
            };
            Writer<char>.write = delegate(NetworkWriter writer, char value)
            {
                writer.WriteChar(value);
            };
            Writer<char?>.write = delegate(NetworkWriter writer, char? value)
            {
                writer.WriteCharNullable(value);
            };
            Writer<bool>.write = delegate(NetworkWriter writer, bool value)
            {
                writer.WriteBool(value);
            };
            Writer<bool?>.write = delegate(NetworkWriter writer, bool? value)
            {
                writer.WriteBoolNullable(value);
            };
            Writer<short>.write = delegate(NetworkWriter writer, short value)
            {
                writer.WriteShort(value);
            };
            Writer<short?>.write = delegate(NetworkWriter writer, short? value)
            {
                writer.WriteShortNullable(value);
            };
            Writer<ushort>.write = delegate(NetworkWriter writer, ushort value)
            {
                writer.WriteUShort(value);
            };
            Writer<ushort?>.write = delegate(NetworkWriter writer, ushort? value)
            {
                writer.WriteUShortNullable(value);
            };
            Writer<int>.write = delegate(NetworkWriter writer, int value)
            {
                writer.WriteInt(value);
            };
            Writer<int?>.write = delegate(NetworkWriter writer, int? value)
            {
                writer.WriteIntNullable(value);
            };
            Writer<uint>.write = delegate(NetworkWriter writer, uint value)
            {
                writer.WriteUInt(value);
            };
            Writer<uint?>.write = delegate(NetworkWriter writer, uint? value)
            {
                writer.WriteUIntNullable(value);
            };
            Writer<long>.write = delegate(NetworkWriter writer, long value)
            {
                writer.WriteLong(value);
            };
            Writer<long?>.write = delegate(NetworkWriter writer, long? value)
            {
                writer.WriteLongNullable(value);
            };
            Writer<ulong>.write = delegate(NetworkWriter writer, ulong value)
            {
                writer.WriteULong(value);
            };
            Writer<ulong?>.write = delegate(NetworkWriter writer, ulong? value)
            {
                writer.WriteULongNullable(value);
            };
            Writer<float>.write = delegate(NetworkWriter writer, float value)
            {
                writer.WriteFloat(value);
            };
            Writer<float?>.write = delegate(NetworkWriter writer, float? value)
            {
                writer.WriteFloatNullable(value);
            };
            Writer<double>.write = delegate(NetworkWriter writer, double value)
            {
                writer.WriteDouble(value);
            };
            Writer<double?>.write = delegate(NetworkWriter writer, double? value)
            {
                writer.WriteDoubleNullable(value);
            };
            Writer<decimal>.write = delegate(NetworkWriter writer, decimal value)
            {
                writer.WriteDecimal(value);
            };
            Writer<decimal?>.write = delegate(NetworkWriter writer, decimal? value)
            {
                writer.WriteDecimalNullable(value);
            };
            // This slot feeds WriteString, the same method the message writers above call directly
            // for their string fields.
            Writer<string>.write = delegate(NetworkWriter writer, string value)
            {
                writer.WriteString(value);
            };
            // Both byte[] and ArraySegment<byte> are sent with their size written before the
            // bytes, so the receiver knows how many bytes belong to the value.
            Writer<byte[]>.write = delegate(NetworkWriter writer, byte[] value)
            {
                writer.WriteBytesAndSize(value);
            };
            // The segment form sends just the counted range of a larger buffer, without first
            // copying it into an array of its own.
            Writer<ArraySegment<byte>>.write = delegate(NetworkWriter writer, ArraySegment<byte> value)
            {
                writer.WriteArraySegmentAndSize(value);
            };
            Writer<Vector2>.write = delegate(NetworkWriter writer, Vector2 value)
            {
                writer.WriteVector2(value);
            };
            Writer<Vector2?>.write = delegate(NetworkWriter writer, Vector2? value)
            {
                writer.WriteVector2Nullable(value);
            };
            Writer<Vector3>.write = delegate(NetworkWriter writer, Vector3 value)
            {
                writer.WriteVector3(value);
            };
            Writer<Vector3?>.write = delegate(NetworkWriter writer, Vector3? value)
            {
                writer.WriteVector3Nullable(value);
            };
            Writer<Vector4>.write = delegate(NetworkWriter writer, Vector4 value)
            {
                writer.WriteVector4(value);
            };
            Writer<Vector4?>.write = delegate(NetworkWriter writer, Vector4? value)
            {
                writer.WriteVector4Nullable(value);
            };
            Writer<Vector2Int>.write = delegate(NetworkWriter writer, Vector2Int value)
            {
                writer.WriteVector2Int(value);
            };
            Writer<Vector2Int?>.write = delegate(NetworkWriter writer, Vector2Int? value)
            {
                writer.WriteVector2IntNullable(value);
            };
            Writer<Vector3Int>.write = delegate(NetworkWriter writer, Vector3Int value)
            {
                writer.WriteVector3Int(value);
            };
            Writer<Vector3Int?>.write = delegate(NetworkWriter writer, Vector3Int? value)
            {
                writer.WriteVector3IntNullable(value);
            };
            Writer<Color>.write = delegate(NetworkWriter writer, Color value)
            {
                writer.WriteColor(value);
            };
            Writer<Color?>.write = delegate(NetworkWriter writer, Color? value)
            {
                writer.WriteColorNullable(value);
            };
            Writer<Color32>.write = delegate(NetworkWriter writer, Color32 value)
            {
                writer.WriteColor32(value);
            };
            Writer<Color32?>.write = delegate(NetworkWriter writer, Color32? value)
            {
                writer.WriteColor32Nullable(value);
            };
            Writer<Quaternion>.write = delegate(NetworkWriter writer, Quaternion value)
            {
                writer.WriteQuaternion(value);
            };
            Writer<Quaternion?>.write = delegate(NetworkWriter writer, Quaternion? value)
            {
                writer.WriteQuaternionNullable(value);
            };
            Writer<Rect>.write = delegate(NetworkWriter writer, Rect value)
            {
                writer.WriteRect(value);
            };
            Writer<Rect?>.write = delegate(NetworkWriter writer, Rect? value)
            {
                writer.WriteRectNullable(value);
            };
            Writer<Plane>.write = delegate(NetworkWriter writer, Plane value)
            {
                writer.WritePlane(value);
            };
            Writer<Plane?>.write = delegate(NetworkWriter writer, Plane? value)
            {
                writer.WritePlaneNullable(value);
            };
            Writer<Ray>.write = delegate(NetworkWriter writer, Ray value)
            {
                writer.WriteRay(value);
            };
            Writer<Ray?>.write = delegate(NetworkWriter writer, Ray? value)
            {
                writer.WriteRayNullable(value);
            };
            Writer<LayerMask>.write = delegate(NetworkWriter writer, LayerMask value)
            {
                writer.WriteLayerMask(value);
            };
            Writer<LayerMask?>.write = delegate(NetworkWriter writer, LayerMask? value)
            {
                writer.WriteLayerMaskNullable(value);
            };
            Writer<Matrix4x4>.write = delegate(NetworkWriter writer, Matrix4x4 value)
            {
                writer.WriteMatrix4x4(value);
            };
            Writer<Matrix4x4?>.write = delegate(NetworkWriter writer, Matrix4x4? value)
            {
                writer.WriteMatrix4x4Nullable(value);
            };
            Writer<Guid>.write = delegate(NetworkWriter writer, Guid value)
            {
                writer.WriteGuid(value);
            };
            Writer<Guid?>.write = delegate(NetworkWriter writer, Guid? value)
            {
                writer.WriteGuidNullable(value);
            };
            // References to networked objects are written as references rather than as their
            // contents. The receiving side resolves them against the objects it knows.
            Writer<NetworkIdentity>.write = delegate(NetworkWriter writer, NetworkIdentity value)
            {
                writer.WriteNetworkIdentity(value);
            };
            Writer<NetworkBehaviour>.write = delegate(NetworkWriter writer, NetworkBehaviour value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<Transform>.write = delegate(NetworkWriter writer, Transform value)
            {
                writer.WriteTransform(value);
            };
            Writer<GameObject>.write = delegate(NetworkWriter writer, GameObject value)
            {
                writer.WriteGameObject(value);
            };
            Writer<Uri>.write = delegate(NetworkWriter writer, Uri value)
            {
                writer.WriteUri(value);
            };
            Writer<Texture2D>.write = delegate(NetworkWriter writer, Texture2D value)
            {
                writer.WriteTexture2D(value);
            };
            Writer<Sprite>.write = delegate(NetworkWriter writer, Sprite value)
            {
                writer.WriteSprite(value);
            };
            Writer<DateTime>.write = delegate(NetworkWriter writer, DateTime value)
            {
                writer.WriteDateTime(value);
            };
            Writer<DateTime?>.write = delegate(NetworkWriter writer, DateTime? value)
            {
                writer.WriteDateTimeNullable(value);
            };
            // From here on, message and custom types point at the _Write_ methods above, so each
            // of those methods is the single place where that type's layout is defined.
            Writer<TimeSnapshotMessage>.write = delegate(NetworkWriter writer, TimeSnapshotMessage value)
            {
                _Write_TimeSnapshotMessage(writer, value);
            };
            Writer<ReadyMessage>.write = delegate(NetworkWriter writer, ReadyMessage value)
            {
                _Write_ReadyMessage(writer, value);
            };
            Writer<NotReadyMessage>.write = delegate(NetworkWriter writer, NotReadyMessage value)
            {
                _Write_NotReadyMessage(writer, value);
            };
            Writer<AddPlayerMessage>.write = delegate(NetworkWriter writer, AddPlayerMessage value)
            {
                _Write_AddPlayerMessage(writer, value);
            };
            Writer<SceneMessage>.write = delegate(NetworkWriter writer, SceneMessage value)
            {
                _Write_SceneMessage(writer, value);
            };
            Writer<SceneOperation>.write = delegate(NetworkWriter writer, SceneOperation value)
            {
                _Write_SceneOperation(writer, value);
            };
            Writer<CommandMessage>.write = delegate(NetworkWriter writer, CommandMessage value)
            {
                _Write_CommandMessage(writer, value);
            };
            Writer<RpcMessage>.write = delegate(NetworkWriter writer, RpcMessage value)
            {
                _Write_RpcMessage(writer, value);
            };
            Writer<SpawnMessage>.write = delegate(NetworkWriter writer, SpawnMessage value)
            {
                _Write_SpawnMessage(writer, value);
            };
            Writer<ChangeOwnerMessage>.write = delegate(NetworkWriter writer, ChangeOwnerMessage value)
            {
                _Write_ChangeOwnerMessage(writer, value);
            };
            Writer<ObjectSpawnStartedMessage>.write = delegate(NetworkWriter writer, ObjectSpawnStartedMessage value)
            {
                _Write_ObjectSpawnStartedMessage(writer, value);
            };
            Writer<ObjectSpawnFinishedMessage>.write = delegate(NetworkWriter writer, ObjectSpawnFinishedMessage value)
            {
                _Write_ObjectSpawnFinishedMessage(writer, value);
            };
            Writer<ObjectDestroyMessage>.write = delegate(NetworkWriter writer, ObjectDestroyMessage value)
            {
                _Write_ObjectDestroyMessage(writer, value);
            };
            Writer<ObjectHideMessage>.write = delegate(NetworkWriter writer, ObjectHideMessage value)
            {
                _Write_ObjectHideMessage(writer, value);
            };
            Writer<EntityStateMessage>.write = delegate(NetworkWriter writer, EntityStateMessage value)
            {
                _Write_EntityStateMessage(writer, value);
            };
            Writer<NetworkPingMessage>.write = delegate(NetworkWriter writer, NetworkPingMessage value)
            {
                _Write_NetworkPingMessage(writer, value);
            };
            Writer<NetworkPongMessage>.write = delegate(NetworkWriter writer, NetworkPongMessage value)
            {
                _Write_NetworkPongMessage(writer, value);
            };
            Writer<global::Audio3DMessage>.write = delegate(NetworkWriter writer, global::Audio3DMessage value)
            {
                _Write_Audio3DMessage(writer, value);
            };
            // SyncData and PredictedSyncData are serialized by their own helpers rather than by a
            // method in this class, so their layout is changed there. The matching readers are
            // registered further down.
            Writer<SyncData>.write = delegate(NetworkWriter writer, SyncData value)
            {
                SyncDataReaderWriter.WriteSyncData(writer, value);
            };
            Writer<PredictedSyncData>.write = delegate(NetworkWriter writer, PredictedSyncData value)
            {
                PredictedSyncDataReadWrite.WritePredictedSyncData(writer, value);
            };
            Writer<Discovery.ServerRequest>.write = delegate(NetworkWriter writer, Discovery.ServerRequest value)
            {
                _Write_Discovery_002EServerRequest(writer, value);
            };
            Writer<Discovery.ServerResponse>.write = delegate(NetworkWriter writer, Discovery.ServerResponse value)
            {
                _Write_Discovery_002EServerResponse(writer, value);
            };
            // All three item slots go to CustomWriteReadsForDroppedItemData, the same helper that
            // PlayerInput and PlayerSyncData call directly, so item encoding is shared between
            // messages and sync data.
            Writer<global::DroppedItemData>.write = delegate(NetworkWriter writer, global::DroppedItemData value)
            {
                global::CustomWriteReadsForDroppedItemData.WriteDroppedItemData(writer, value);
            };
            Writer<global::ItemData>.write = delegate(NetworkWriter writer, global::ItemData value)
            {
                global::CustomWriteReadsForDroppedItemData.WriteItemData(writer, value);
            };
            // The nullable slot is separate from the plain ItemData one. A field declared as
            // ItemData? goes through this path and must be read back through ReadItemDataNullable.
            Writer<global::ItemData?>.write = delegate(NetworkWriter writer, global::ItemData? value)
            {
                global::CustomWriteReadsForDroppedItemData.WriteItemDataNullable(writer, value);
            };
            // Registered against the interface type. It applies where the declared type is
            // ITelvivanCharacter. A field declared as a concrete class looks up that class's own slot
            // instead.
            Writer<global::ITelvivanCharacter>.write = delegate(NetworkWriter writer, global::ITelvivanCharacter value)
            {
                global::Zorrrt.WriteITelvivanCharacter(writer, value);
            };
            // Dissonance messages are passed to its Serialize extension. The slot here only
            // connects the type to it, and Deserialize is registered as the matching reader.
            Writer<DissonanceNetworkMessage>.write = delegate(NetworkWriter writer, DissonanceNetworkMessage value)
            {
                DissonanceNetworkMessageExtensions.Serialize(writer, value);
            };
            Writer<global::EveryoneIsReady>.write = delegate(NetworkWriter writer, global::EveryoneIsReady value)
            {
                _Write_EveryoneIsReady(writer, value);
            };
            Writer<global::KickMessage>.write = delegate(NetworkWriter writer, global::KickMessage value)
            {
                _Write_KickMessage(writer, value);
            };
            Writer<global::CustomSceneChange>.write = delegate(NetworkWriter writer, global::CustomSceneChange value)
            {
                _Write_CustomSceneChange(writer, value);
            };
            Writer<global::MapLoaded>.write = delegate(NetworkWriter writer, global::MapLoaded value)
            {
                _Write_MapLoaded(writer, value);
            };
            Writer<global::ReturnToLobbyMessage>.write = delegate(NetworkWriter writer, global::ReturnToLobbyMessage value)
            {
                _Write_ReturnToLobbyMessage(writer, value);
            };
            Writer<global::ChatMessageToServer>.write = delegate(NetworkWriter writer, global::ChatMessageToServer value)
            {
                _Write_ChatMessageToServer(writer, value);
            };
            Writer<global::ChatMessageToClient>.write = delegate(NetworkWriter writer, global::ChatMessageToClient value)
            {
                _Write_ChatMessageToClient(writer, value);
            };
            Writer<global::MultiplayerAuthenticator.AuthRequestMessage>.write = delegate(NetworkWriter writer, global::MultiplayerAuthenticator.AuthRequestMessage value)
            {
                _Write_MultiplayerAuthenticator_002EAuthRequestMessage(writer, value);
            };
            Writer<global::MultiplayerAuthenticator.AuthResponseMessage>.write = delegate(NetworkWriter writer, global::MultiplayerAuthenticator.AuthResponseMessage value)
            {
                _Write_MultiplayerAuthenticator_002EAuthResponseMessage(writer, value);
            };
            Writer<global::ObjectiveMessage>.write = delegate(NetworkWriter writer, global::ObjectiveMessage value)
            {
                _Write_ObjectiveMessage(writer, value);
            };
            Writer<global::ExplosionMessage>.write = delegate(NetworkWriter writer, global::ExplosionMessage value)
            {
                _Write_ExplosionMessage(writer, value);
            };
            Writer<global::ExplosionType>.write = delegate(NetworkWriter writer, global::ExplosionType value)
            {
                _Write_ExplosionType(writer, value);
            };
            Writer<global::PlayerInput>.write = delegate(NetworkWriter writer, global::PlayerInput value)
            {
                _Write_PlayerInput(writer, value);
            };
            Writer<global::ArcadeBase.ArcadeState>.write = delegate(NetworkWriter writer, global::ArcadeBase.ArcadeState value)
            {
                _Write_ArcadeBase_002EArcadeState(writer, value);
            };
            Writer<List<Vector2>>.write = delegate(NetworkWriter writer, List<Vector2> value)
            {
                _Write_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector2_003E(writer, value);
            };
            Writer<global::PlayerController[]>.write = delegate(NetworkWriter writer, global::PlayerController[] value)
            {
                _Write_PlayerController_005B_005D(writer, value);
            };
            // This slot is what the PlayerController array writer above uses for each element, so
            // the array and single-value forms encode a controller the same way.
            Writer<global::PlayerController>.write = delegate(NetworkWriter writer, global::PlayerController value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<ulong[]>.write = delegate(NetworkWriter writer, ulong[] value)
            {
                _Write_System_002EUInt64_005B_005D(writer, value);
            };
            Writer<global::BulletHitSurface>.write = delegate(NetworkWriter writer, global::BulletHitSurface value)
            {
                _Write_BulletHitSurface(writer, value);
            };
            // Component types from here on are sent as references through WriteNetworkBehaviour.
            // Only the object's identity crosses the wire, so any state the component holds has to
            // be synced by some other path.
            Writer<global::SkinwalkerBase>.write = delegate(NetworkWriter writer, global::SkinwalkerBase value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<List<Vector3>>.write = delegate(NetworkWriter writer, List<Vector3> value)
            {
                _Write_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector3_003E(writer, value);
            };
            Writer<global::PlayerInputListener.PlayerActions>.write = delegate(NetworkWriter writer, global::PlayerInputListener.PlayerActions value)
            {
                _Write_PlayerInputListener_002EPlayerActions(writer, value);
            };
            Writer<global::ForceLook>.write = delegate(NetworkWriter writer, global::ForceLook value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<global::SurfaceType>.write = delegate(NetworkWriter writer, global::SurfaceType value)
            {
                _Write_SurfaceType(writer, value);
            };
            Writer<global::PlayerSyncData>.write = delegate(NetworkWriter writer, global::PlayerSyncData value)
            {
                _Write_PlayerSyncData(writer, value);
            };
            // PlayerSyncData.currentGround calls the reference writer directly. This slot serves
            // other fields typed MoveWithGround that go through generic Write<T>.
            Writer<global::MoveWithGround>.write = delegate(NetworkWriter writer, global::MoveWithGround value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<global::DamageContext>.write = delegate(NetworkWriter writer, global::DamageContext value)
            {
                _Write_DamageContext(writer, value);
            };
            Writer<global::DamageType>.write = delegate(NetworkWriter writer, global::DamageType value)
            {
                _Write_DamageType(writer, value);
            };
            Writer<global::DeathType>.write = delegate(NetworkWriter writer, global::DeathType value)
            {
                _Write_DeathType(writer, value);
            };
            Writer<global::Zoomie>.write = delegate(NetworkWriter writer, global::Zoomie value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<global::YozgatTelerick.TelerickDialogEvents>.write = delegate(NetworkWriter writer, global::YozgatTelerick.TelerickDialogEvents value)
            {
                _Write_YozgatTelerick_002ETelerickDialogEvents(writer, value);
            };
            Writer<global::ProjectileType>.write = delegate(NetworkWriter writer, global::ProjectileType value)
            {
                _Write_ProjectileType(writer, value);
            };
            Writer<global::VentManager.VentPosition>.write = delegate(NetworkWriter writer, global::VentManager.VentPosition value)
            {
                _Write_VentManager_002EVentPosition(writer, value);
            };
            Writer<global::CeilingwalkerSyncData>.write = delegate(NetworkWriter writer, global::CeilingwalkerSyncData value)
            {
                _Write_CeilingwalkerSyncData(writer, value);
            };
            Writer<global::Dexter.DexterSyncData>.write = delegate(NetworkWriter writer, global::Dexter.DexterSyncData value)
            {
                _Write_Dexter_002EDexterSyncData(writer, value);
            };
            Writer<global::Dexter.DexterState>.write = delegate(NetworkWriter writer, global::Dexter.DexterState value)
            {
                _Write_Dexter_002EDexterState(writer, value);
            };
            Writer<global::Osmis.OsmisSyncData>.write = delegate(NetworkWriter writer, global::Osmis.OsmisSyncData value)
            {
                _Write_Osmis_002EOsmisSyncData(writer, value);
            };
            Writer<global::Osmis.OsmisState>.write = delegate(NetworkWriter writer, global::Osmis.OsmisState value)
            {
                _Write_Osmis_002EOsmisState(writer, value);
            };
            Writer<global::InstrumentItem.InstrumentMusic>.write = delegate(NetworkWriter writer, global::InstrumentItem.InstrumentMusic value)
            {
                _Write_InstrumentItem_002EInstrumentMusic(writer, value);
            };
            Writer<global::Interior>.write = delegate(NetworkWriter writer, global::Interior value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<global::Osmis>.write = delegate(NetworkWriter writer, global::Osmis value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            Writer<global::JumpscareKiller>.write = delegate(NetworkWriter writer, global::JumpscareKiller value)
            {
                writer.WriteNetworkBehaviour(value);
            };
            // Reader slots mirror the writer slots above. A type written through one encoding must
            // be read through the matching one; for example, byte? is read as a has-value flag and
            // then a byte only when the flag is set.
            Reader<byte>.read = (NetworkReader reader) => reader.ReadByte();
            Reader<byte?>.read = (NetworkReader reader) => reader.ReadByteNullable();
            Reader<sbyte>.read = (NetworkReader reader) => reader.ReadSByte();
            Reader<sbyte?>.read = (NetworkReader reader) => reader.ReadSByteNullable();
            Reader<char>.read = (NetworkReader reader) => reader.ReadChar();
            Reader<char?>.read = (NetworkReader reader) => reader.ReadCharNullable();
            Reader<bool>.read = (NetworkReader reader) => reader.ReadBool();
            Reader<bool?>.read = (NetworkReader reader) => reader.ReadBoolNullable();
            Reader<short>.read = (NetworkReader reader) => reader.ReadShort();
            Reader<short?>.read = (NetworkReader reader) => reader.ReadShortNullable();
            Reader<ushort>.read = (NetworkReader reader) => reader.ReadUShort();
            Reader<ushort?>.read = (NetworkReader reader) => reader.ReadUShortNullable();
            Reader<int>.read = (NetworkReader reader) => reader.ReadInt();
            Reader<int?>.read = (NetworkReader reader) => reader.ReadIntNullable();
            Reader<uint>.read = (NetworkReader reader) => reader.ReadUInt();
            Reader<uint?>.read = (NetworkReader reader) => reader.ReadUIntNullable();
            Reader<long>.read = (NetworkReader reader) => reader.ReadLong();
            Reader<long?>.read = (NetworkReader reader) => reader.ReadLongNullable();
            Reader<ulong>.read = (NetworkReader reader) => reader.ReadULong();
            Reader<ulong?>.read = (NetworkReader reader) => reader.ReadULongNullable();
            Reader<float>.read = (NetworkReader reader) => reader.ReadFloat();
            Reader<float?>.read = (NetworkReader reader) => reader.ReadFloatNullable();
            Reader<double>.read = (NetworkReader reader) => reader.ReadDouble();
            Reader<double?>.read = (NetworkReader reader) => reader.ReadDoubleNullable();
            Reader<decimal>.read = (NetworkReader reader) => reader.ReadDecimal();
            Reader<decimal?>.read = (NetworkReader reader) => reader.ReadDecimalNullable();
            Reader<string>.read = (NetworkReader reader) => reader.ReadString();
            // ReadBytesAndSize returns a new array. The segment reader on the next line instead
            // returns a view into the reader's buffer, which is valid only until that buffer is
            // reused.
            Reader<byte[]>.read = (NetworkReader reader) => reader.ReadBytesAndSize();
            Reader<ArraySegment<byte>>.read = (NetworkReader reader) => reader.ReadArraySegmentAndSize();
            Reader<Vector2>.read = (NetworkReader reader) => reader.ReadVector2();
            Reader<Vector2?>.read = (NetworkReader reader) => reader.ReadVector2Nullable();
            Reader<Vector3>.read = (NetworkReader reader) => reader.ReadVector3();
            Reader<Vector3?>.read = (NetworkReader reader) => reader.ReadVector3Nullable();
            Reader<Vector4>.read = (NetworkReader reader) => reader.ReadVector4();
            Reader<Vector4?>.read = (NetworkReader reader) => reader.ReadVector4Nullable();
            Reader<Vector2Int>.read = (NetworkReader reader) => reader.ReadVector2Int();
            Reader<Vector2Int?>.read = (NetworkReader reader) => reader.ReadVector2IntNullable();
            Reader<Vector3Int>.read = (NetworkReader reader) => reader.ReadVector3Int();
            Reader<Vector3Int?>.read = (NetworkReader reader) => reader.ReadVector3IntNullable();
            Reader<Color>.read = (NetworkReader reader) => reader.ReadColor();
            Reader<Color?>.read = (NetworkReader reader) => reader.ReadColorNullable();
            Reader<Color32>.read = (NetworkReader reader) => reader.ReadColor32();
            Reader<Color32?>.read = (NetworkReader reader) => reader.ReadColor32Nullable();
            Reader<Quaternion>.read = (NetworkReader reader) => reader.ReadQuaternion();
            Reader<Quaternion?>.read = (NetworkReader reader) => reader.ReadQuaternionNullable();
            Reader<Rect>.read = (NetworkReader reader) => reader.ReadRect();
            Reader<Rect?>.read = (NetworkReader reader) => reader.ReadRectNullable();
            Reader<Plane>.read = (NetworkReader reader) => reader.ReadPlane();
            Reader<Plane?>.read = (NetworkReader reader) => reader.ReadPlaneNullable();
            Reader<Ray>.read = (NetworkReader reader) => reader.ReadRay();
            Reader<Ray?>.read = (NetworkReader reader) => reader.ReadRayNullable();
            Reader<LayerMask>.read = (NetworkReader reader) => reader.ReadLayerMask();
            Reader<LayerMask?>.read = (NetworkReader reader) => reader.ReadLayerMaskNullable();
            Reader<Matrix4x4>.read = (NetworkReader reader) => reader.ReadMatrix4x4();
            Reader<Matrix4x4?>.read = (NetworkReader reader) => reader.ReadMatrix4x4Nullable();
            Reader<Guid>.read = (NetworkReader reader) => reader.ReadGuid();
            Reader<Guid?>.read = (NetworkReader reader) => reader.ReadGuidNullable();
            // A reference is resolved on the receiving side, so it points at an object only if the
            // receiver already has that object.
            Reader<NetworkIdentity>.read = (NetworkReader reader) => reader.ReadNetworkIdentity();
            Reader<NetworkBehaviour>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour();
            Reader<NetworkBehaviourSyncVar>.read = (NetworkReader reader) => reader.ReadNetworkBehaviourSyncVar();
            Reader<Transform>.read = (NetworkReader reader) => reader.ReadTransform();
            Reader<GameObject>.read = (NetworkReader reader) => reader.ReadGameObject();
            Reader<Uri>.read = (NetworkReader reader) => reader.ReadUri();
            Reader<Texture2D>.read = (NetworkReader reader) => reader.ReadTexture2D();
            Reader<Sprite>.read = (NetworkReader reader) => reader.ReadSprite();
            Reader<DateTime>.read = (NetworkReader reader) => reader.ReadDateTime();
            Reader<DateTime?>.read = (NetworkReader reader) => reader.ReadDateTimeNullable();
            // Message readers point at the _Read_ methods above, one per message type, which keeps
            // each layout defined next to its writer.
            Reader<TimeSnapshotMessage>.read = (NetworkReader reader) => _Read_TimeSnapshotMessage(reader);
            Reader<ReadyMessage>.read = (NetworkReader reader) => _Read_ReadyMessage(reader);
            Reader<NotReadyMessage>.read = (NetworkReader reader) => _Read_NotReadyMessage(reader);
            Reader<AddPlayerMessage>.read = (NetworkReader reader) => _Read_AddPlayerMessage(reader);
            Reader<SceneMessage>.read = (NetworkReader reader) => _Read_SceneMessage(reader);
            Reader<SceneOperation>.read = (NetworkReader reader) => _Read_SceneOperation(reader);
            Reader<CommandMessage>.read = (NetworkReader reader) => _Read_CommandMessage(reader);
            Reader<RpcMessage>.read = (NetworkReader reader) => _Read_RpcMessage(reader);
            Reader<SpawnMessage>.read = (NetworkReader reader) => _Read_SpawnMessage(reader);
            Reader<ChangeOwnerMessage>.read = (NetworkReader reader) => _Read_ChangeOwnerMessage(reader);
            Reader<ObjectSpawnStartedMessage>.read = (NetworkReader reader) => _Read_ObjectSpawnStartedMessage(reader);
            Reader<ObjectSpawnFinishedMessage>.read = (NetworkReader reader) => _Read_ObjectSpawnFinishedMessage(reader);
            Reader<ObjectDestroyMessage>.read = (NetworkReader reader) => _Read_ObjectDestroyMessage(reader);
            Reader<ObjectHideMessage>.read = (NetworkReader reader) => _Read_ObjectHideMessage(reader);
            Reader<EntityStateMessage>.read = (NetworkReader reader) => _Read_EntityStateMessage(reader);
            Reader<NetworkPingMessage>.read = (NetworkReader reader) => _Read_NetworkPingMessage(reader);
            Reader<NetworkPongMessage>.read = (NetworkReader reader) => _Read_NetworkPongMessage(reader);
            Reader<global::Audio3DMessage>.read = (NetworkReader reader) => _Read_Audio3DMessage(reader);
            // These readers are the counterparts of the helper-based writers, so the two helper
            // classes define both directions of these formats.
            Reader<SyncData>.read = (NetworkReader reader) => SyncDataReaderWriter.ReadSyncData(reader);
            Reader<PredictedSyncData>.read = (NetworkReader reader) => PredictedSyncDataReadWrite.ReadPredictedSyncData(reader);
            Reader<Discovery.ServerRequest>.read = (NetworkReader reader) => _Read_Discovery_002EServerRequest(reader);
            Reader<Discovery.ServerResponse>.read = (NetworkReader reader) => _Read_Discovery_002EServerResponse(reader);
            // Item readers go back through the same helper class as the writers. The plain and
            // nullable forms are not interchangeable, because the nullable one expects its
            // presence marker first.
            Reader<global::DroppedItemData>.read = (NetworkReader reader) => global::CustomWriteReadsForDroppedItemData.ReadDroppedItemData(reader);
            Reader<global::ItemData>.read = (NetworkReader reader) => global::CustomWriteReadsForDroppedItemData.ReadItemData(reader);
            Reader<global::ItemData?>.read = (NetworkReader reader) => global::CustomWriteReadsForDroppedItemData.ReadItemDataNullable(reader);
            // Must pair with Zorrrt.WriteITelvivanCharacter at 1166.
            Reader<global::ITelvivanCharacter>.read = (NetworkReader reader) => global::Zorrrt.ReadITelvivanCharacter(reader);
            // Deserialize is the counterpart of the Serialize call registered among the writers.
            Reader<DissonanceNetworkMessage>.read = (NetworkReader reader) => DissonanceNetworkMessageExtensions.Deserialize(reader);
            Reader<global::EveryoneIsReady>.read = (NetworkReader reader) => _Read_EveryoneIsReady(reader);
            Reader<global::KickMessage>.read = (NetworkReader reader) => _Read_KickMessage(reader);
            Reader<global::CustomSceneChange>.read = (NetworkReader reader) => _Read_CustomSceneChange(reader);
            Reader<global::MapLoaded>.read = (NetworkReader reader) => _Read_MapLoaded(reader);
            Reader<global::ReturnToLobbyMessage>.read = (NetworkReader reader) => _Read_ReturnToLobbyMessage(reader);
            Reader<global::ChatMessageToServer>.read = (NetworkReader reader) => _Read_ChatMessageToServer(reader);
            Reader<global::ChatMessageToClient>.read = (NetworkReader reader) => _Read_ChatMessageToClient(reader);
            Reader<global::MultiplayerAuthenticator.AuthRequestMessage>.read = (NetworkReader reader) => _Read_MultiplayerAuthenticator_002EAuthRequestMessage(reader);
            Reader<global::MultiplayerAuthenticator.AuthResponseMessage>.read = (NetworkReader reader) => _Read_MultiplayerAuthenticator_002EAuthResponseMessage(reader);
            Reader<global::ObjectiveMessage>.read = (NetworkReader reader) => _Read_ObjectiveMessage(reader);
            Reader<global::ExplosionMessage>.read = (NetworkReader reader) => _Read_ExplosionMessage(reader);
            Reader<global::ExplosionType>.read = (NetworkReader reader) => _Read_ExplosionType(reader);
            Reader<global::PlayerInput>.read = (NetworkReader reader) => _Read_PlayerInput(reader);
            Reader<global::ArcadeBase.ArcadeState>.read = (NetworkReader reader) => _Read_ArcadeBase_002EArcadeState(reader);
            Reader<List<Vector2>>.read = (NetworkReader reader) => _Read_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector2_003E(reader);
            Reader<global::PlayerController[]>.read = (NetworkReader reader) => _Read_PlayerController_005B_005D(reader);
            // This slot is what the PlayerController array reader calls for each element, so
            // changing it changes how array entries are resolved too.
            Reader<global::PlayerController>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::PlayerController>();
            Reader<ulong[]>.read = (NetworkReader reader) => _Read_System_002EUInt64_005B_005D(reader);
            Reader<global::BulletHitSurface>.read = (NetworkReader reader) => _Read_BulletHitSurface(reader);
            // Typed reference readers resolve the object and return it as the requested component
            // type. Each one mirrors the generic reference writer registered for the same type
            // above.
            Reader<global::SkinwalkerBase>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::SkinwalkerBase>();
            Reader<List<Vector3>>.read = (NetworkReader reader) => _Read_System_002ECollections_002EGeneric_002EList_003CUnityEngine_002EVector3_003E(reader);
            Reader<global::PlayerInputListener.PlayerActions>.read = (NetworkReader reader) => _Read_PlayerInputListener_002EPlayerActions(reader);
            Reader<global::ForceLook>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::ForceLook>();
            Reader<global::SurfaceType>.read = (NetworkReader reader) => _Read_SurfaceType(reader);
            Reader<global::PlayerSyncData>.read = (NetworkReader reader) => _Read_PlayerSyncData(reader);
            Reader<global::MoveWithGround>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::MoveWithGround>();
            Reader<global::DamageContext>.read = (NetworkReader reader) => _Read_DamageContext(reader);
            Reader<global::DamageType>.read = (NetworkReader reader) => _Read_DamageType(reader);
            Reader<global::DeathType>.read = (NetworkReader reader) => _Read_DeathType(reader);
            Reader<global::Zoomie>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::Zoomie>();
            Reader<global::YozgatTelerick.TelerickDialogEvents>.read = (NetworkReader reader) => _Read_YozgatTelerick_002ETelerickDialogEvents(reader);
            Reader<global::ProjectileType>.read = (NetworkReader reader) => _Read_ProjectileType(reader);
            Reader<global::VentManager.VentPosition>.read = (NetworkReader reader) => _Read_VentManager_002EVentPosition(reader);
            Reader<global::CeilingwalkerSyncData>.read = (NetworkReader reader) => _Read_CeilingwalkerSyncData(reader);
            Reader<global::Dexter.DexterSyncData>.read = (NetworkReader reader) => _Read_Dexter_002EDexterSyncData(reader);
            Reader<global::Dexter.DexterState>.read = (NetworkReader reader) => _Read_Dexter_002EDexterState(reader);
            Reader<global::Osmis.OsmisSyncData>.read = (NetworkReader reader) => _Read_Osmis_002EOsmisSyncData(reader);
            Reader<global::Osmis.OsmisState>.read = (NetworkReader reader) => _Read_Osmis_002EOsmisState(reader);
            Reader<global::InstrumentItem.InstrumentMusic>.read = (NetworkReader reader) => _Read_InstrumentItem_002EInstrumentMusic(reader);
            Reader<global::Interior>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::Interior>();
            Reader<global::Osmis>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::Osmis>();
            // A type with no filled reader slot leaves generic Read<T> with nothing to call, so a
            // new custom type needs both a writer and a reader registered in this method.
            Reader<global::JumpscareKiller>.read = (NetworkReader reader) => reader.ReadNetworkBehaviour<global::JumpscareKiller>();
        }
    }
}
