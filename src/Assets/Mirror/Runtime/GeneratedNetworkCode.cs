/*
 * Turns each network message and helper type into bytes and back, with one static write and one
 * static read method per type. Each method handles the type's fields in a single fixed order
 * through NetworkWriterExtensions and NetworkReaderExtensions, or through the enum and array
 * helpers here, and several helpers are shared by more than one message. InitReadWriters runs
 * before the first scene loads. It stores these methods, together with the library's primitive
 * codecs, in the static Writer<T>.write and Reader<T>.read slots, which are the shared state that
 * generic reads and writes, array elements included, use to find a codec. A read method rebuilds a
 * value only if it reads exactly the fields, types and order its paired write produced, so any
 * change must be made to both sides together.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Mirror;
using HunterMirrorBattle;
namespace Mirror
{
    /// <summary>
    /// The class has no fields of its own, and every method works only on the reader or writer it
    /// is handed. Each call moves that reader's or writer's position forward, so within one message
    /// the calls must run in the order shown. Moving a single line shifts every field after it.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    static public class GeneratedNetworkCode
    {
        // ReadTimeSnapshotMessage
        public static TimeSnapshotMessage _ReadTimeSnapshotMessage_TimeSnapshotMessage(NetworkReader reader)
        {
            // The read creates a default instance and consumes no bytes, so the reader's position
            // is left exactly where it was. The matching write emits nothing, so these messages
            // carry no data of their own.
            TimeSnapshotMessage message = new TimeSnapshotMessage();
            return message;
        }
        
        // WriteTimeSnapshotMessage
        public static void _WriteTimeSnapshotMessage_TimeSnapshotMessage(NetworkWriter writer, TimeSnapshotMessage value)
        {
        }
        
        // ReadReadyMessage
        public static ReadyMessage _ReadReadyMessage_ReadyMessage(NetworkReader reader)
        {
            // Like the other empty messages, this returns a default ReadyMessage without touching
            // the stream. Nothing in the pair writes a type marker, so the bytes alone cannot tell
            // one empty message from another.
            ReadyMessage message = new ReadyMessage();
            return message;
        }
        
        // WriteReadyMessage
        public static void _WriteReadyMessage_ReadyMessage(NetworkWriter writer, ReadyMessage value)
        {
        }
        
        // ReadNotReadyMessage
        public static NotReadyMessage _ReadNotReadyMessage_NotReadyMessage(NetworkReader reader)
        {
            // This is an empty read with no fields. Its write method below is likewise empty, so
            // the pair stays symmetric at zero bytes.
            NotReadyMessage message = new NotReadyMessage();
            return message;
        }
        
        // WriteNotReadyMessage
        public static void _WriteNotReadyMessage_NotReadyMessage(NetworkWriter writer, NotReadyMessage value)
        {
        }
        
        // ReadAddPlayerMessage
        public static AddPlayerMessage _ReadAddPlayerMessage_AddPlayerMessage(NetworkReader reader)
        {
            // This is an empty read with no fields, so any content added to AddPlayerMessage later
            // must be handled in both this method and its writer.
            AddPlayerMessage message = new AddPlayerMessage();
            return message;
        }
        
        // WriteAddPlayerMessage
        public static void _WriteAddPlayerMessage_AddPlayerMessage(NetworkWriter writer, AddPlayerMessage value)
        {
        }
        
        // ReadSceneMessage
        public static SceneMessage _ReadSceneMessage_SceneMessage(NetworkReader reader)
        {
            SceneMessage message = new SceneMessage();
            // A SceneMessage is laid out as a string, then one byte for the operation, then a
            // bool. If the bool were read before the operation, the reader would take the
            // operation byte as the bool and the next byte as the operation, and every value after
            // that would be wrong.
            message.sceneName = NetworkReaderExtensions.ReadString(reader);
            // The operation is read through the shared enum helper below.
            // Reader<SceneOperation>.read is registered to the same helper, so a generic read of a
            // SceneOperation uses the same one-byte format.
            message.sceneOperation = _ReadSceneMessage_SceneOperation(reader);
            message.customHandling = NetworkReaderExtensions.ReadBool(reader);
            return message;
        }
        
        // ReadSceneMessage_SceneOperation
        public static SceneOperation _ReadSceneMessage_SceneOperation(NetworkReader reader)
        {
            // One byte is read and cast straight to the enum. A C# enum cast does not check the
            // value against the named members, so any byte from 0 to 255 comes out as some
            // SceneOperation value.
            return (SceneOperation)NetworkReaderExtensions.ReadByte(reader);
        }
        
        // WriteSceneMessage
        public static void _WriteSceneMessage_SceneMessage(NetworkWriter writer, SceneMessage value)
        {
            // The writes follow the same order as _ReadSceneMessage_SceneMessage: name, operation
            // byte, then the customHandling flag.
            NetworkWriterExtensions.WriteString(writer, value.sceneName);
            _WriteSceneMessage_SceneOperation(writer, value.sceneOperation);
            NetworkWriterExtensions.WriteBool(writer, value.customHandling);
        }
        
        // WriteSceneMessage_SceneOperation
        public static void _WriteSceneMessage_SceneOperation(NetworkWriter writer, SceneOperation value)
        {
            // The enum is narrowed to a single byte. In an unchecked context only the low 8 bits
            // survive, so an underlying value of 256 would arrive as 0. Only values from 0 to 255
            // round-trip.
            NetworkWriterExtensions.WriteByte(writer, (byte)value);
        }
        
        // ReadCommandMessage
        public static CommandMessage _ReadCommandMessage_CommandMessage(NetworkReader reader)
        {
            CommandMessage message = new CommandMessage();
            // The layout is netId as a variable-length uint, componentIndex as one byte,
            // functionHash as a ushort, and the payload last. The one-byte index limits this field
            // to 256 distinct components.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.componentIndex = NetworkReaderExtensions.ReadByte(reader);
            message.functionHash = NetworkReaderExtensions.ReadUShort(reader);
            // The payload goes last and carries its own size prefix, which tells the reader where
            // the message's bytes end. Putting another field after it would need a matching change
            // in the writer.
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // WriteCommandMessage
        public static void _WriteCommandMessage_CommandMessage(NetworkWriter writer, CommandMessage value)
        {
            // The write order mirrors the read exactly. RpcMessage below uses the identical
            // four-field layout, so the two types differ only by their C# type and not by their
            // bytes.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteByte(writer, value.componentIndex);
            NetworkWriterExtensions.WriteUShort(writer, value.functionHash);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // ReadRpcMessage
        public static RpcMessage _ReadRpcMessage_RpcMessage(NetworkReader reader)
        {
            // RpcMessage is read field for field like CommandMessage. Changing one of the two
            // layouts does not change the other, because each type has its own pair of methods.
            RpcMessage message = new RpcMessage();
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.componentIndex = NetworkReaderExtensions.ReadByte(reader);
            message.functionHash = NetworkReaderExtensions.ReadUShort(reader);
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // WriteRpcMessage
        public static void _WriteRpcMessage_RpcMessage(NetworkWriter writer, RpcMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteByte(writer, value.componentIndex);
            NetworkWriterExtensions.WriteUShort(writer, value.functionHash);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // ReadSpawnMessage
        public static SpawnMessage _ReadSpawnMessage_SpawnMessage(NetworkReader reader)
        {
            SpawnMessage message = new SpawnMessage();
            // A spawn is read in this order: netId, flags byte, sceneId as a variable-length
            // ulong, assetId as a variable-length uint, then position, rotation and scale, and
            // finally the payload.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            // The flags go through the shared SpawnFlags helper, which ChangeOwnerMessage also
            // uses. Changing the helper changes the wire layout of both messages.
            message.spawnFlags = _ReadSpawnMessage_SpawnFlags(reader);
            message.sceneId = NetworkReaderExtensions.ReadVarULong(reader);
            message.assetId = NetworkReaderExtensions.ReadVarUInt(reader);
            // Position and scale are both plain Vector3 reads. They are told apart only by where
            // they sit in the stream, so swapping these two lines would silently swap the values.
            message.position = NetworkReaderExtensions.ReadVector3(reader);
            message.rotation = NetworkReaderExtensions.ReadQuaternion(reader);
            message.scale = NetworkReaderExtensions.ReadVector3(reader);
            // The size-prefixed payload comes last, as in CommandMessage and RpcMessage.
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // ReadSpawnMessage_SpawnFlags
        public static SpawnFlags _ReadSpawnMessage_SpawnFlags(NetworkReader reader)
        {
            // The flags come from a single byte, and the cast keeps whatever bits are set, whether
            // or not they match named flag values.
            return (SpawnFlags)NetworkReaderExtensions.ReadByte(reader);
        }
        
        // WriteSpawnMessage
        public static void _WriteSpawnMessage_SpawnMessage(NetworkWriter writer, SpawnMessage value)
        {
            // The writes mirror _ReadSpawnMessage_SpawnMessage one for one. Each scalar here must
            // use the same encoding as its read; for example, sceneId is written with
            // WriteVarULong and read with ReadVarULong.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            _WriteSpawnMessage_SpawnFlags(writer, value.spawnFlags);
            NetworkWriterExtensions.WriteVarULong(writer, value.sceneId);
            NetworkWriterExtensions.WriteVarUInt(writer, value.assetId);
            NetworkWriterExtensions.WriteVector3(writer, value.position);
            NetworkWriterExtensions.WriteQuaternion(writer, value.rotation);
            NetworkWriterExtensions.WriteVector3(writer, value.scale);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // WriteSpawnMessage_SpawnFlags
        public static void _WriteSpawnMessage_SpawnFlags(NetworkWriter writer, SpawnFlags value)
        {
            // The flag value is narrowed to one byte, so in an unchecked context any set bit above
            // bit 7 is dropped. For example, a combined value of 0x101 would be sent as 0x01.
            NetworkWriterExtensions.WriteByte(writer, (byte)value);
        }
        
        // ReadChangeOwnerMessage
        public static ChangeOwnerMessage _ReadChangeOwnerMessage_ChangeOwnerMessage(NetworkReader reader)
        {
            ChangeOwnerMessage message = new ChangeOwnerMessage();
            // An owner change carries only the object id and its flags. The flags are read with
            // the SpawnMessage helper, so they have the same one-byte form as in a spawn.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.spawnFlags = _ReadSpawnMessage_SpawnFlags(reader);
            return message;
        }
        
        // WriteChangeOwnerMessage
        public static void _WriteChangeOwnerMessage_ChangeOwnerMessage(NetworkWriter writer, ChangeOwnerMessage value)
        {
            // The write mirrors the read: the variable-length netId, then the shared one-byte
            // flags helper.
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            _WriteSpawnMessage_SpawnFlags(writer, value.spawnFlags);
        }
        
        // ReadObjectSpawnStartedMessage
        public static ObjectSpawnStartedMessage _ReadObjectSpawnStartedMessage_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            // This is an empty read with no fields, like the other zero-byte messages above.
            ObjectSpawnStartedMessage message = new ObjectSpawnStartedMessage();
            return message;
        }
        
        // WriteObjectSpawnStartedMessage
        public static void _WriteObjectSpawnStartedMessage_ObjectSpawnStartedMessage(NetworkWriter writer, ObjectSpawnStartedMessage value)
        {
        }
        
        // ReadObjectSpawnFinishedMessage
        public static ObjectSpawnFinishedMessage _ReadObjectSpawnFinishedMessage_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            // This is an empty read with no fields. Its writer is empty as well.
            ObjectSpawnFinishedMessage message = new ObjectSpawnFinishedMessage();
            return message;
        }
        
        // WriteObjectSpawnFinishedMessage
        public static void _WriteObjectSpawnFinishedMessage_ObjectSpawnFinishedMessage(NetworkWriter writer, ObjectSpawnFinishedMessage value)
        {
        }
        
        // ReadObjectDestroyMessagenetId
        public static ObjectDestroyMessage _ReadObjectDestroyMessage_ObjectDestroyMessage(NetworkReader reader)
        {
            ObjectDestroyMessage message = new ObjectDestroyMessage();
            // Only the object's netId travels, as a variable-length uint.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            return message;
        }
        
        // WriteObjectDestroyMessagenetId
        public static void _WriteObjectDestroyMessage_ObjectDestroyMessage(NetworkWriter writer, ObjectDestroyMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
        }
        
        // ReadObjectHideMessagenetId
        public static ObjectHideMessage _ReadObjectHideMessage_ObjectHideMessage(NetworkReader reader)
        {
            ObjectHideMessage message = new ObjectHideMessage();
            // This message has the same single-field layout as ObjectDestroyMessage, so the bytes
            // of a hide and a destroy for the same netId are identical.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            return message;
        }
        
        // WriteObjectHideMessagenetId
        public static void _WriteObjectHideMessage_ObjectHideMessage(NetworkWriter writer, ObjectHideMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
        }
        
        // ReadEntityStateMessagenetId
        public static EntityStateMessage _ReadEntityStateMessage_EntityStateMessage(NetworkReader reader)
        {
            EntityStateMessage message = new EntityStateMessage();
            // The netId comes first and the size-prefixed payload follows, which makes this the
            // same shape as the two unreliable variants below minus their leading tick byte.
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // WriteEntityStateMessagenetId
        public static void _WriteEntityStateMessage_EntityStateMessage(NetworkWriter writer, EntityStateMessage value)
        {
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // ReadEntityStateMessageUnreliableBaselinebaselineTick
        public static EntityStateMessageUnreliableBaseline _ReadEntityStateMessageUnreliableBaseline_EntityStateMessageUnreliableBaseline(NetworkReader reader)
        {
            EntityStateMessageUnreliableBaseline message = new EntityStateMessageUnreliableBaseline();
            // Unlike EntityStateMessage, this message starts with the baseline tick, a single byte
            // in the range 0 to 255, and only then gives netId and payload.
            message.baselineTick = NetworkReaderExtensions.ReadByte(reader);
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // WriteEntityStateMessageUnreliableBaselinebaselineTick
        public static void _WriteEntityStateMessageUnreliableBaseline_EntityStateMessageUnreliableBaseline(NetworkWriter writer, EntityStateMessageUnreliableBaseline value)
        {
            // The tick byte is written first to match the read. Moving netId ahead of it on only
            // one side would make the reader take the first byte of the netId encoding as the
            // tick.
            NetworkWriterExtensions.WriteByte(writer, value.baselineTick);
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // ReadEntityStateMessageUnreliableDeltabaselineTick
        public static EntityStateMessageUnreliableDelta _ReadEntityStateMessageUnreliableDelta_EntityStateMessageUnreliableDelta(NetworkReader reader)
        {
            EntityStateMessageUnreliableDelta message = new EntityStateMessageUnreliableDelta();
            // The delta message has the same layout as the baseline message: tick byte, netId,
            // payload. Only the C# type separates the two.
            message.baselineTick = NetworkReaderExtensions.ReadByte(reader);
            message.netId = NetworkReaderExtensions.ReadVarUInt(reader);
            message.payload = NetworkReaderExtensions.ReadArraySegmentAndSize(reader);
            return message;
        }
        
        // WriteEntityStateMessageUnreliableDeltabaselineTick
        public static void _WriteEntityStateMessageUnreliableDelta_EntityStateMessageUnreliableDelta(NetworkWriter writer, EntityStateMessageUnreliableDelta value)
        {
            // The writes mirror the delta read order: tick byte, netId, then payload.
            NetworkWriterExtensions.WriteByte(writer, value.baselineTick);
            NetworkWriterExtensions.WriteVarUInt(writer, value.netId);
            NetworkWriterExtensions.WriteArraySegmentAndSize(writer, value.payload);
        }
        
        // ReadNetworkPingMessagelocalTime
        public static NetworkPingMessage _ReadNetworkPingMessage_NetworkPingMessage(NetworkReader reader)
        {
            NetworkPingMessage message = new NetworkPingMessage();
            // A ping is read as two doubles in a fixed order, localTime first, then
            // predictedTimeAdjusted.
            message.localTime = NetworkReaderExtensions.ReadDouble(reader);
            message.predictedTimeAdjusted = NetworkReaderExtensions.ReadDouble(reader);
            return message;
        }
        
        // WriteNetworkPingMessagelocalTime
        public static void _WriteNetworkPingMessage_NetworkPingMessage(NetworkWriter writer, NetworkPingMessage value)
        {
            // The two doubles are written in the same order the read expects.
            NetworkWriterExtensions.WriteDouble(writer, value.localTime);
            NetworkWriterExtensions.WriteDouble(writer, value.predictedTimeAdjusted);
        }
        
        // ReadNetworkPongMessagelocalTime
        public static NetworkPongMessage _ReadNetworkPongMessage_NetworkPongMessage(NetworkReader reader)
        {
            NetworkPongMessage message = new NetworkPongMessage();
            // A pong is read as three doubles: localTime first, as in the ping, then the
            // unadjusted and the adjusted prediction error.
            message.localTime = NetworkReaderExtensions.ReadDouble(reader);
            message.predictionErrorUnadjusted = NetworkReaderExtensions.ReadDouble(reader);
            message.predictionErrorAdjusted = NetworkReaderExtensions.ReadDouble(reader);
            return message;
        }
        
        // WriteNetworkPongMessagelocalTime
        public static void _WriteNetworkPongMessage_NetworkPongMessage(NetworkWriter writer, NetworkPongMessage value)
        {
            // The three doubles are written in read order. Swapping the two error fields on one
            // side would exchange their values without any other sign of trouble.
            NetworkWriterExtensions.WriteDouble(writer, value.localTime);
            NetworkWriterExtensions.WriteDouble(writer, value.predictionErrorUnadjusted);
            NetworkWriterExtensions.WriteDouble(writer, value.predictionErrorAdjusted);
        }
        
        // ReadHunterMirrorBattle.JoinBattleMsgtoken
        public static HunterMirrorBattle.JoinBattleMsg _ReadJoinBattleMsg_HunterMirrorBattle_JoinBattleMsg(NetworkReader reader)
        {
            HunterMirrorBattle.JoinBattleMsg message = new HunterMirrorBattle.JoinBattleMsg();
            // A join request is read as four strings (token, mode, displayName, roomKey), then
            // expectPlayers as a variable-length int and accountId as a variable-length long.
            message.token = NetworkReaderExtensions.ReadString(reader);
            message.mode = NetworkReaderExtensions.ReadString(reader);
            message.displayName = NetworkReaderExtensions.ReadString(reader);
            message.roomKey = NetworkReaderExtensions.ReadString(reader);
            // expectPlayers uses ReadVarInt, the same codec registered for Reader<int>, so a
            // generic int read and this direct call agree on the bytes.
            message.expectPlayers = NetworkReaderExtensions.ReadVarInt(reader);
            // accountId is a long read with ReadVarLong. The other places that carry accountId
            // (WireUnitRoster and WireAllyTeam) use the same codec.
            message.accountId = NetworkReaderExtensions.ReadVarLong(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.JoinBattleMsgtoken
        public static void _WriteJoinBattleMsg_HunterMirrorBattle_JoinBattleMsg(NetworkWriter writer, HunterMirrorBattle.JoinBattleMsg value)
        {
            // The fields are written in the same order as the read. The four strings are only
            // distinguished by position, so their order must stay in step with
            // _ReadJoinBattleMsg_HunterMirrorBattle_JoinBattleMsg.
            NetworkWriterExtensions.WriteString(writer, value.token);
            NetworkWriterExtensions.WriteString(writer, value.mode);
            NetworkWriterExtensions.WriteString(writer, value.displayName);
            NetworkWriterExtensions.WriteString(writer, value.roomKey);
            NetworkWriterExtensions.WriteVarInt(writer, value.expectPlayers);
            NetworkWriterExtensions.WriteVarLong(writer, value.accountId);
        }
        
        // ReadHunterMirrorBattle.JoinBattleReplyMsgok
        public static HunterMirrorBattle.JoinBattleReplyMsg _ReadJoinBattleReplyMsg_HunterMirrorBattle_JoinBattleReplyMsg(NetworkReader reader)
        {
            HunterMirrorBattle.JoinBattleReplyMsg message = new HunterMirrorBattle.JoinBattleReplyMsg();
            // The reply starts with the ok bool, followed by the reason and roomKey strings and
            // then players and expectPlayers as variable-length ints.
            message.ok = NetworkReaderExtensions.ReadBool(reader);
            message.reason = NetworkReaderExtensions.ReadString(reader);
            message.roomKey = NetworkReaderExtensions.ReadString(reader);
            message.players = NetworkReaderExtensions.ReadVarInt(reader);
            message.expectPlayers = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.JoinBattleReplyMsgok
        public static void _WriteJoinBattleReplyMsg_HunterMirrorBattle_JoinBattleReplyMsg(NetworkWriter writer, HunterMirrorBattle.JoinBattleReplyMsg value)
        {
            // The write order matches the reply read: bool, two strings, two ints.
            NetworkWriterExtensions.WriteBool(writer, value.ok);
            NetworkWriterExtensions.WriteString(writer, value.reason);
            NetworkWriterExtensions.WriteString(writer, value.roomKey);
            NetworkWriterExtensions.WriteVarInt(writer, value.players);
            NetworkWriterExtensions.WriteVarInt(writer, value.expectPlayers);
        }
        
        // ReadHunterMirrorBattle.SubmitCommandMsgturn
        public static HunterMirrorBattle.SubmitCommandMsg _ReadSubmitCommandMsg_HunterMirrorBattle_SubmitCommandMsg(NetworkReader reader)
        {
            HunterMirrorBattle.SubmitCommandMsg message = new HunterMirrorBattle.SubmitCommandMsg();
            // A submitted command interleaves ints and strings: turn, unitId, actionId,
            // actionKind, actionKey, targetUnitId, then seq. Here actionId is an int and
            // actionKind a string.
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            message.unitId = NetworkReaderExtensions.ReadString(reader);
            message.actionId = NetworkReaderExtensions.ReadVarInt(reader);
            message.actionKind = NetworkReaderExtensions.ReadString(reader);
            message.actionKey = NetworkReaderExtensions.ReadString(reader);
            message.targetUnitId = NetworkReaderExtensions.ReadString(reader);
            // seq is the last field and uses the same variable-length int codec as turn and
            // actionId.
            message.seq = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.SubmitCommandMsgturn
        public static void _WriteSubmitCommandMsg_HunterMirrorBattle_SubmitCommandMsg(NetworkWriter writer, HunterMirrorBattle.SubmitCommandMsg value)
        {
            // Each write matches the read type and position. For example, actionId must be written
            // with WriteVarInt here because it is read with ReadVarInt.
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
            NetworkWriterExtensions.WriteString(writer, value.unitId);
            NetworkWriterExtensions.WriteVarInt(writer, value.actionId);
            NetworkWriterExtensions.WriteString(writer, value.actionKind);
            NetworkWriterExtensions.WriteString(writer, value.actionKey);
            NetworkWriterExtensions.WriteString(writer, value.targetUnitId);
            NetworkWriterExtensions.WriteVarInt(writer, value.seq);
        }
        
        // ReadHunterMirrorBattle.TeamSnapshotMsgteamJson
        public static HunterMirrorBattle.TeamSnapshotMsg _ReadTeamSnapshotMsg_HunterMirrorBattle_TeamSnapshotMsg(NetworkReader reader)
        {
            HunterMirrorBattle.TeamSnapshotMsg message = new HunterMirrorBattle.TeamSnapshotMsg();
            // teamJson and enemyGroup arrive as plain strings. Nothing here parses the JSON text,
            // so its contents are handed on unchanged.
            message.teamJson = NetworkReaderExtensions.ReadString(reader);
            message.enemyGroup = NetworkReaderExtensions.ReadString(reader);
            message.seed = NetworkReaderExtensions.ReadVarInt(reader);
            message.enemyCount = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.TeamSnapshotMsgteamJson
        public static void _WriteTeamSnapshotMsg_HunterMirrorBattle_TeamSnapshotMsg(NetworkWriter writer, HunterMirrorBattle.TeamSnapshotMsg value)
        {
            // The writes mirror the read: two strings, then seed and enemyCount as variable-length
            // ints.
            NetworkWriterExtensions.WriteString(writer, value.teamJson);
            NetworkWriterExtensions.WriteString(writer, value.enemyGroup);
            NetworkWriterExtensions.WriteVarInt(writer, value.seed);
            NetworkWriterExtensions.WriteVarInt(writer, value.enemyCount);
        }
        
        // ReadHunterMirrorBattle.BattleStartMsgbattleId
        public static HunterMirrorBattle.BattleStartMsg _ReadBattleStartMsg_HunterMirrorBattle_BattleStartMsg(NetworkReader reader)
        {
            HunterMirrorBattle.BattleStartMsg message = new HunterMirrorBattle.BattleStartMsg();
            // A battle start has fourteen fields read in a fixed order. Scalars, strings, three
            // string arrays, a bool and two struct arrays are interleaved, so every position after
            // a changed field shifts with it.
            message.battleId = NetworkReaderExtensions.ReadVarInt(reader);
            message.seed = NetworkReaderExtensions.ReadVarInt(reader);
            message.mode = NetworkReaderExtensions.ReadString(reader);
            // All three string arrays go through the same helper, and each array carries its own
            // length prefix. That is how the reader knows where unitIds ends and unitNames begins.
            message.unitIds = _ReadBattleStartMsg_string_array(reader);
            message.unitNames = _ReadBattleStartMsg_string_array(reader);
            message.enemyUnits = _ReadBattleStartMsg_string_array(reader);
            message.yourUnitId = NetworkReaderExtensions.ReadString(reader);
            message.turnDeadlineMs = NetworkReaderExtensions.ReadVarInt(reader);
            message.roomKey = NetworkReaderExtensions.ReadString(reader);
            message.enemyGroup = NetworkReaderExtensions.ReadString(reader);
            message.isBoss = NetworkReaderExtensions.ReadBool(reader);
            // roster is read through ReadArray<WireUnitRoster>, which reads each element through
            // Reader<WireUnitRoster>.read. That slot must be filled by InitReadWriters before a
            // BattleStartMsg is read.
            message.roster = _ReadBattleStartMsg_WireUnitRoster_array(reader);
            message.allies = _ReadBattleStartMsg_WireAllyTeam_array(reader);
            // enemyCount comes after the allies array. It also appears in TeamSnapshotMsg, where
            // it sits after seed.
            message.enemyCount = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // Read string[]
        public static string[] _ReadBattleStartMsg_string_array(NetworkReader reader)
        {
            // This string-array helper is shared by BattleStartMsg, TurnStartMsg and
            // TurnProgressMsg, and it is also registered as Reader<string[]>.read. Changing it
            // changes the format of string arrays everywhere.
            return NetworkReaderExtensions.ReadArray<string>(reader);
        }
        
        // Read HunterMirrorBattle.WireUnitRoster[]
        public static HunterMirrorBattle.WireUnitRoster[] _ReadBattleStartMsg_WireUnitRoster_array(NetworkReader reader)
        {
            // The roster array reader relies on ReadArray<T>, which reads the array's length and
            // then reads each element with the registered element reader.
            return NetworkReaderExtensions.ReadArray<HunterMirrorBattle.WireUnitRoster>(reader);
        }
        
        // Read HunterMirrorBattle.WireUnitRoster
        public static HunterMirrorBattle.WireUnitRoster _ReadWireUnitRoster_HunterMirrorBattle_WireUnitRoster(NetworkReader reader)
        {
            HunterMirrorBattle.WireUnitRoster message = new HunterMirrorBattle.WireUnitRoster();
            // One roster entry is read in the order unitId, accountId as a variable-length long,
            // teamIndex, side, then name. The local variable is named message even though this is
            // an array element.
            message.unitId = NetworkReaderExtensions.ReadString(reader);
            message.accountId = NetworkReaderExtensions.ReadVarLong(reader);
            message.teamIndex = NetworkReaderExtensions.ReadVarInt(reader);
            message.side = NetworkReaderExtensions.ReadVarInt(reader);
            message.name = NetworkReaderExtensions.ReadString(reader);
            return message;
        }
        
        // Read HunterMirrorBattle.WireAllyTeam[]
        public static HunterMirrorBattle.WireAllyTeam[] _ReadBattleStartMsg_WireAllyTeam_array(NetworkReader reader)
        {
            // The ally array reader works like the roster one and depends on
            // Reader<WireAllyTeam>.read being set.
            return NetworkReaderExtensions.ReadArray<HunterMirrorBattle.WireAllyTeam>(reader);
        }
        
        // Read HunterMirrorBattle.WireAllyTeam
        public static HunterMirrorBattle.WireAllyTeam _ReadWireAllyTeam_HunterMirrorBattle_WireAllyTeam(NetworkReader reader)
        {
            HunterMirrorBattle.WireAllyTeam message = new HunterMirrorBattle.WireAllyTeam();
            // One ally entry is read as accountId first, then name and teamJson as strings.
            message.accountId = NetworkReaderExtensions.ReadVarLong(reader);
            message.name = NetworkReaderExtensions.ReadString(reader);
            message.teamJson = NetworkReaderExtensions.ReadString(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.BattleStartMsgbattleId
        public static void _WriteBattleStartMsg_HunterMirrorBattle_BattleStartMsg(NetworkWriter writer, HunterMirrorBattle.BattleStartMsg value)
        {
            // The writes mirror _ReadBattleStartMsg_HunterMirrorBattle_BattleStartMsg field for
            // field, using the array helpers below so that their length prefixes match what the
            // read helpers expect.
            NetworkWriterExtensions.WriteVarInt(writer, value.battleId);
            NetworkWriterExtensions.WriteVarInt(writer, value.seed);
            NetworkWriterExtensions.WriteString(writer, value.mode);
            _WriteBattleStartMsg_string_array(writer, value.unitIds);
            _WriteBattleStartMsg_string_array(writer, value.unitNames);
            _WriteBattleStartMsg_string_array(writer, value.enemyUnits);
            NetworkWriterExtensions.WriteString(writer, value.yourUnitId);
            NetworkWriterExtensions.WriteVarInt(writer, value.turnDeadlineMs);
            NetworkWriterExtensions.WriteString(writer, value.roomKey);
            NetworkWriterExtensions.WriteString(writer, value.enemyGroup);
            NetworkWriterExtensions.WriteBool(writer, value.isBoss);
            _WriteBattleStartMsg_HunterMirrorBattle_WireUnitRoster_array(writer, value.roster);
            _WriteBattleStartMsg_HunterMirrorBattle_WireAllyTeam_array(writer, value.allies);
            NetworkWriterExtensions.WriteVarInt(writer, value.enemyCount);
        }
        
        // Write string[]
        public static void _WriteBattleStartMsg_string_array(NetworkWriter writer, string[] value)
        {
            // This is the write side of the shared string-array helper, also registered as
            // Writer<string[]>.write. TurnStartMsg and TurnProgressMsg use it as well.
            NetworkWriterExtensions.WriteArray<string>(writer, value);
        }
        
        // Write HunterMirrorBattle.WireUnitRoster[]
        public static void _WriteBattleStartMsg_HunterMirrorBattle_WireUnitRoster_array(NetworkWriter writer, HunterMirrorBattle.WireUnitRoster[] value)
        {
            // WriteArray<T> writes each roster element through Writer<WireUnitRoster>.write, so
            // that slot must hold the entry writer below.
            NetworkWriterExtensions.WriteArray<HunterMirrorBattle.WireUnitRoster>(writer, value);
        }
        
        // Write HunterMirrorBattle.WireUnitRoster
        public static void _WriteWireUnitRoster_HunterMirrorBattle_WireUnitRoster(NetworkWriter writer, HunterMirrorBattle.WireUnitRoster value)
        {
            // A roster entry is written in the same order the read expects: unitId, accountId,
            // teamIndex, side, name.
            NetworkWriterExtensions.WriteString(writer, value.unitId);
            NetworkWriterExtensions.WriteVarLong(writer, value.accountId);
            NetworkWriterExtensions.WriteVarInt(writer, value.teamIndex);
            NetworkWriterExtensions.WriteVarInt(writer, value.side);
            NetworkWriterExtensions.WriteString(writer, value.name);
        }
        
        // Write HunterMirrorBattle.WireAllyTeam[]
        public static void _WriteBattleStartMsg_HunterMirrorBattle_WireAllyTeam_array(NetworkWriter writer, HunterMirrorBattle.WireAllyTeam[] value)
        {
            // The ally array writer depends on Writer<WireAllyTeam>.write in the same way.
            NetworkWriterExtensions.WriteArray<HunterMirrorBattle.WireAllyTeam>(writer, value);
        }
        
        // Write HunterMirrorBattle.WireAllyTeam
        public static void _WriteWireAllyTeam_HunterMirrorBattle_WireAllyTeam(NetworkWriter writer, HunterMirrorBattle.WireAllyTeam value)
        {
            // The ally entry is written as accountId, name, teamJson, matching
            // _ReadWireAllyTeam_HunterMirrorBattle_WireAllyTeam.
            NetworkWriterExtensions.WriteVarLong(writer, value.accountId);
            NetworkWriterExtensions.WriteString(writer, value.name);
            NetworkWriterExtensions.WriteString(writer, value.teamJson);
        }
        
        // ReadHunterMirrorBattle.TurnStartMsgturn
        public static HunterMirrorBattle.TurnStartMsg _ReadTurnStartMsg_HunterMirrorBattle_TurnStartMsg(NetworkReader reader)
        {
            HunterMirrorBattle.TurnStartMsg message = new HunterMirrorBattle.TurnStartMsg();
            // A turn start is read as turn, then the expected unit ids as a string array, then
            // deadlineMs.
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            // The expected unit ids reuse the BattleStartMsg string-array helper, so they have the
            // same length-prefixed format.
            message.expectedUnits = _ReadBattleStartMsg_string_array(reader);
            message.deadlineMs = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.TurnStartMsgturn
        public static void _WriteTurnStartMsg_HunterMirrorBattle_TurnStartMsg(NetworkWriter writer, HunterMirrorBattle.TurnStartMsg value)
        {
            // The write mirrors the read: int, string array, int.
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
            _WriteBattleStartMsg_string_array(writer, value.expectedUnits);
            NetworkWriterExtensions.WriteVarInt(writer, value.deadlineMs);
        }
        
        // ReadHunterMirrorBattle.TurnResolveMsgturn
        public static HunterMirrorBattle.TurnResolveMsg _ReadTurnResolveMsg_HunterMirrorBattle_TurnResolveMsg(NetworkReader reader)
        {
            HunterMirrorBattle.TurnResolveMsg message = new HunterMirrorBattle.TurnResolveMsg();
            // A turn resolution is read as turn, eventCount, the events array, then resultText.
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            // eventCount travels as its own int, separate from the length prefix that the events
            // array carries. The two values are read independently here.
            message.eventCount = NetworkReaderExtensions.ReadVarInt(reader);
            // Each event element is read through Reader<WireBattleEvent>.read, which
            // InitReadWriters sets to the element reader below.
            message.events = _ReadTurnResolveMsg_WireBattleEvent_array(reader);
            message.resultText = NetworkReaderExtensions.ReadString(reader);
            return message;
        }
        
        // Read HunterMirrorBattle.WireBattleEvent[]
        public static HunterMirrorBattle.WireBattleEvent[] _ReadTurnResolveMsg_WireBattleEvent_array(NetworkReader reader)
        {
            return NetworkReaderExtensions.ReadArray<HunterMirrorBattle.WireBattleEvent>(reader);
        }
        
        // Read HunterMirrorBattle.WireBattleEvent
        public static HunterMirrorBattle.WireBattleEvent _ReadWireBattleEvent_HunterMirrorBattle_WireBattleEvent(NetworkReader reader)
        {
            HunterMirrorBattle.WireBattleEvent message = new HunterMirrorBattle.WireBattleEvent();
            // An event has twelve fields: kind and turn as ints, two unit id strings, value and
            // hpAfter as ints, three bools, note, then actionKind as an int and actionId as a
            // string. Those last two types are the reverse of the SubmitCommandMsg fields with the
            // same names.
            message.kind = NetworkReaderExtensions.ReadVarInt(reader);
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            message.fromUnit = NetworkReaderExtensions.ReadString(reader);
            message.toUnit = NetworkReaderExtensions.ReadString(reader);
            message.value = NetworkReaderExtensions.ReadVarInt(reader);
            message.hpAfter = NetworkReaderExtensions.ReadVarInt(reader);
            // The three flags isCrit, isShieldBroken and isPartBreak are read as separate bools in
            // this order. They are not packed into one value.
            message.isCrit = NetworkReaderExtensions.ReadBool(reader);
            message.isShieldBroken = NetworkReaderExtensions.ReadBool(reader);
            message.isPartBreak = NetworkReaderExtensions.ReadBool(reader);
            message.note = NetworkReaderExtensions.ReadString(reader);
            message.actionKind = NetworkReaderExtensions.ReadVarInt(reader);
            message.actionId = NetworkReaderExtensions.ReadString(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.TurnResolveMsgturn
        public static void _WriteTurnResolveMsg_HunterMirrorBattle_TurnResolveMsg(NetworkWriter writer, HunterMirrorBattle.TurnResolveMsg value)
        {
            // The writes mirror the resolve read: turn, eventCount, the events array through its
            // helper, then resultText.
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
            NetworkWriterExtensions.WriteVarInt(writer, value.eventCount);
            _WriteTurnResolveMsg_HunterMirrorBattle_WireBattleEvent_array(writer, value.events);
            NetworkWriterExtensions.WriteString(writer, value.resultText);
        }
        
        // Write HunterMirrorBattle.WireBattleEvent[]
        public static void _WriteTurnResolveMsg_HunterMirrorBattle_WireBattleEvent_array(NetworkWriter writer, HunterMirrorBattle.WireBattleEvent[] value)
        {
            // WriteArray<T> writes each event through Writer<WireBattleEvent>.write, the element
            // writer just below.
            NetworkWriterExtensions.WriteArray<HunterMirrorBattle.WireBattleEvent>(writer, value);
        }
        
        // Write HunterMirrorBattle.WireBattleEvent
        public static void _WriteWireBattleEvent_HunterMirrorBattle_WireBattleEvent(NetworkWriter writer, HunterMirrorBattle.WireBattleEvent value)
        {
            // Each event field is written in the same order and with the same codec as in
            // _ReadWireBattleEvent_HunterMirrorBattle_WireBattleEvent. For example, actionKind
            // goes out with WriteVarInt and actionId with WriteString.
            NetworkWriterExtensions.WriteVarInt(writer, value.kind);
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
            NetworkWriterExtensions.WriteString(writer, value.fromUnit);
            NetworkWriterExtensions.WriteString(writer, value.toUnit);
            NetworkWriterExtensions.WriteVarInt(writer, value.value);
            NetworkWriterExtensions.WriteVarInt(writer, value.hpAfter);
            NetworkWriterExtensions.WriteBool(writer, value.isCrit);
            NetworkWriterExtensions.WriteBool(writer, value.isShieldBroken);
            NetworkWriterExtensions.WriteBool(writer, value.isPartBreak);
            NetworkWriterExtensions.WriteString(writer, value.note);
            NetworkWriterExtensions.WriteVarInt(writer, value.actionKind);
            NetworkWriterExtensions.WriteString(writer, value.actionId);
        }
        
        // ReadHunterMirrorBattle.TurnProgressMsgturn
        public static HunterMirrorBattle.TurnProgressMsg _ReadTurnProgressMsg_HunterMirrorBattle_TurnProgressMsg(NetworkReader reader)
        {
            HunterMirrorBattle.TurnProgressMsg message = new HunterMirrorBattle.TurnProgressMsg();
            // A progress update is read as turn, then two string arrays: submitted before
            // expected. Both use the shared string-array helper.
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            message.submitted = _ReadBattleStartMsg_string_array(reader);
            message.expected = _ReadBattleStartMsg_string_array(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.TurnProgressMsgturn
        public static void _WriteTurnProgressMsg_HunterMirrorBattle_TurnProgressMsg(NetworkWriter writer, HunterMirrorBattle.TurnProgressMsg value)
        {
            // The write order matches the read. Swapping the two arrays on one side would exchange
            // the submitted and expected lists.
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
            _WriteBattleStartMsg_string_array(writer, value.submitted);
            _WriteBattleStartMsg_string_array(writer, value.expected);
        }
        
        // ReadHunterMirrorBattle.TurnPlayedMsgturn
        public static HunterMirrorBattle.TurnPlayedMsg _ReadTurnPlayedMsg_HunterMirrorBattle_TurnPlayedMsg(NetworkReader reader)
        {
            HunterMirrorBattle.TurnPlayedMsg message = new HunterMirrorBattle.TurnPlayedMsg();
            // This message carries only the turn number as a variable-length int.
            message.turn = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.TurnPlayedMsgturn
        public static void _WriteTurnPlayedMsg_HunterMirrorBattle_TurnPlayedMsg(NetworkWriter writer, HunterMirrorBattle.TurnPlayedMsg value)
        {
            NetworkWriterExtensions.WriteVarInt(writer, value.turn);
        }
        
        // ReadHunterMirrorBattle.BattleOverMsgbattleId
        public static HunterMirrorBattle.BattleOverMsg _ReadBattleOverMsg_HunterMirrorBattle_BattleOverMsg(NetworkReader reader)
        {
            HunterMirrorBattle.BattleOverMsg message = new HunterMirrorBattle.BattleOverMsg();
            // The end-of-battle message is read as battleId, winner, reason, then exp and gold as
            // ints, and finally dropsText as a string.
            message.battleId = NetworkReaderExtensions.ReadVarInt(reader);
            message.winner = NetworkReaderExtensions.ReadVarInt(reader);
            message.reason = NetworkReaderExtensions.ReadString(reader);
            message.exp = NetworkReaderExtensions.ReadVarInt(reader);
            message.gold = NetworkReaderExtensions.ReadVarInt(reader);
            message.dropsText = NetworkReaderExtensions.ReadString(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.BattleOverMsgbattleId
        public static void _WriteBattleOverMsg_HunterMirrorBattle_BattleOverMsg(NetworkWriter writer, HunterMirrorBattle.BattleOverMsg value)
        {
            // The writes mirror the read order of the end-of-battle fields, ending with dropsText.
            NetworkWriterExtensions.WriteVarInt(writer, value.battleId);
            NetworkWriterExtensions.WriteVarInt(writer, value.winner);
            NetworkWriterExtensions.WriteString(writer, value.reason);
            NetworkWriterExtensions.WriteVarInt(writer, value.exp);
            NetworkWriterExtensions.WriteVarInt(writer, value.gold);
            NetworkWriterExtensions.WriteString(writer, value.dropsText);
        }
        
        // ReadHunterMirrorBattle.BattleSettledAckMsgbattleId
        public static HunterMirrorBattle.BattleSettledAckMsg _ReadBattleSettledAckMsg_HunterMirrorBattle_BattleSettledAckMsg(NetworkReader reader)
        {
            HunterMirrorBattle.BattleSettledAckMsg message = new HunterMirrorBattle.BattleSettledAckMsg();
            // The settlement acknowledgement is read as three variable-length ints in the order
            // battleId, eventsApplied, winner.
            message.battleId = NetworkReaderExtensions.ReadVarInt(reader);
            message.eventsApplied = NetworkReaderExtensions.ReadVarInt(reader);
            message.winner = NetworkReaderExtensions.ReadVarInt(reader);
            return message;
        }
        
        // WriteHunterMirrorBattle.BattleSettledAckMsgbattleId
        public static void _WriteBattleSettledAckMsg_HunterMirrorBattle_BattleSettledAckMsg(NetworkWriter writer, HunterMirrorBattle.BattleSettledAckMsg value)
        {
            // The three ints are written in read order. They are told apart only by position.
            NetworkWriterExtensions.WriteVarInt(writer, value.battleId);
            NetworkWriterExtensions.WriteVarInt(writer, value.eventsApplied);
            NetworkWriterExtensions.WriteVarInt(writer, value.winner);
        }

        /// <summary>
        /// Unity calls this once at startup, before the first scene loads. The codecs are therefore
        /// in place before any scene script sends or receives a message.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Writer<T>.write is a static field per closed generic type. Each assignment fills the
            // slot that generic writes of T look up, starting with the library's own primitive
            // writers.
            Writer<byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<byte?>.write = NetworkWriterExtensions.WriteByteNullable;
            Writer<sbyte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<sbyte?>.write = NetworkWriterExtensions.WriteSByteNullable;
            Writer<char>.write = NetworkWriterExtensions.WriteChar;
            Writer<char?>.write = NetworkWriterExtensions.WriteCharNullable;
            Writer<bool>.write = NetworkWriterExtensions.WriteBool;
            Writer<bool?>.write = NetworkWriterExtensions.WriteBoolNullable;
            Writer<short>.write = NetworkWriterExtensions.WriteShort;
            Writer<short?>.write = NetworkWriterExtensions.WriteShortNullable;
            Writer<ushort>.write = NetworkWriterExtensions.WriteUShort;
            Writer<ushort?>.write = NetworkWriterExtensions.WriteUShortNullable;
            // int is mapped to WriteVarInt, the same codec the message methods call directly, so a
            // field written through Write<int> and one written by these methods produce the same
            // bytes.
            Writer<int>.write = NetworkWriterExtensions.WriteVarInt;
            Writer<int?>.write = NetworkWriterExtensions.WriteIntNullable;
            Writer<uint>.write = NetworkWriterExtensions.WriteVarUInt;
            Writer<uint?>.write = NetworkWriterExtensions.WriteUIntNullable;
            Writer<long>.write = NetworkWriterExtensions.WriteVarLong;
            Writer<long?>.write = NetworkWriterExtensions.WriteLongNullable;
            Writer<ulong>.write = NetworkWriterExtensions.WriteVarULong;
            Writer<ulong?>.write = NetworkWriterExtensions.WriteULongNullable;
            Writer<float>.write = NetworkWriterExtensions.WriteFloat;
            Writer<float?>.write = NetworkWriterExtensions.WriteFloatNullable;
            Writer<double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<double?>.write = NetworkWriterExtensions.WriteDoubleNullable;
            Writer<decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<decimal?>.write = NetworkWriterExtensions.WriteDecimalNullable;
            Writer<Half>.write = NetworkWriterExtensions.WriteHalf;
            Writer<string>.write = NetworkWriterExtensions.WriteString;
            Writer<byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            // ArraySegment<byte> uses the size-prefixed form, which is the same call that writes
            // every message payload above.
            Writer<ArraySegment<byte>>.write = NetworkWriterExtensions.WriteArraySegmentAndSize;
            Writer<Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<Vector2?>.write = NetworkWriterExtensions.WriteVector2Nullable;
            Writer<Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<Vector3?>.write = NetworkWriterExtensions.WriteVector3Nullable;
            Writer<Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<Vector4?>.write = NetworkWriterExtensions.WriteVector4Nullable;
            Writer<Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<Vector2Int?>.write = NetworkWriterExtensions.WriteVector2IntNullable;
            Writer<Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<Vector3Int?>.write = NetworkWriterExtensions.WriteVector3IntNullable;
            Writer<Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<Color?>.write = NetworkWriterExtensions.WriteColorNullable;
            Writer<Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<Color32?>.write = NetworkWriterExtensions.WriteColor32Nullable;
            Writer<Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<Quaternion?>.write = NetworkWriterExtensions.WriteQuaternionNullable;
            Writer<Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<Rect?>.write = NetworkWriterExtensions.WriteRectNullable;
            Writer<Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<Plane?>.write = NetworkWriterExtensions.WritePlaneNullable;
            Writer<Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<Ray?>.write = NetworkWriterExtensions.WriteRayNullable;
            Writer<LayerMask>.write = NetworkWriterExtensions.WriteLayerMask;
            Writer<LayerMask?>.write = NetworkWriterExtensions.WriteLayerMaskNullable;
            Writer<Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<Matrix4x4?>.write = NetworkWriterExtensions.WriteMatrix4x4Nullable;
            Writer<Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<Guid?>.write = NetworkWriterExtensions.WriteGuidNullable;
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<Uri>.write = NetworkWriterExtensions.WriteUri;
            Writer<Texture2D>.write = NetworkWriterExtensions.WriteTexture2D;
            Writer<Sprite>.write = NetworkWriterExtensions.WriteSprite;
            Writer<DateTime>.write = NetworkWriterExtensions.WriteDateTime;
            Writer<DateTime?>.write = NetworkWriterExtensions.WriteDateTimeNullable;
            // From here on, the slots point at this class's own message writers, so a generic
            // write of a message type runs the matching method above.
            Writer<TimeSnapshotMessage>.write = _WriteTimeSnapshotMessage_TimeSnapshotMessage;
            Writer<ReadyMessage>.write = _WriteReadyMessage_ReadyMessage;
            Writer<NotReadyMessage>.write = _WriteNotReadyMessage_NotReadyMessage;
            Writer<AddPlayerMessage>.write = _WriteAddPlayerMessage_AddPlayerMessage;
            Writer<SceneMessage>.write = _WriteSceneMessage_SceneMessage;
            // The enum writers are registered too, so a generic write of SceneOperation or
            // SpawnFlags produces the same single byte as inside the messages.
            Writer<SceneOperation>.write = _WriteSceneMessage_SceneOperation;
            Writer<CommandMessage>.write = _WriteCommandMessage_CommandMessage;
            Writer<RpcMessage>.write = _WriteRpcMessage_RpcMessage;
            Writer<SpawnMessage>.write = _WriteSpawnMessage_SpawnMessage;
            Writer<SpawnFlags>.write = _WriteSpawnMessage_SpawnFlags;
            Writer<ChangeOwnerMessage>.write = _WriteChangeOwnerMessage_ChangeOwnerMessage;
            Writer<ObjectSpawnStartedMessage>.write = _WriteObjectSpawnStartedMessage_ObjectSpawnStartedMessage;
            Writer<ObjectSpawnFinishedMessage>.write = _WriteObjectSpawnFinishedMessage_ObjectSpawnFinishedMessage;
            Writer<ObjectDestroyMessage>.write = _WriteObjectDestroyMessage_ObjectDestroyMessage;
            Writer<ObjectHideMessage>.write = _WriteObjectHideMessage_ObjectHideMessage;
            Writer<EntityStateMessage>.write = _WriteEntityStateMessage_EntityStateMessage;
            Writer<EntityStateMessageUnreliableBaseline>.write = _WriteEntityStateMessageUnreliableBaseline_EntityStateMessageUnreliableBaseline;
            Writer<EntityStateMessageUnreliableDelta>.write = _WriteEntityStateMessageUnreliableDelta_EntityStateMessageUnreliableDelta;
            Writer<NetworkPingMessage>.write = _WriteNetworkPingMessage_NetworkPingMessage;
            Writer<NetworkPongMessage>.write = _WriteNetworkPongMessage_NetworkPongMessage;
            // These entries register the game's own battle messages in the same way as the
            // built-in ones.
            Writer<HunterMirrorBattle.JoinBattleMsg>.write = _WriteJoinBattleMsg_HunterMirrorBattle_JoinBattleMsg;
            Writer<HunterMirrorBattle.JoinBattleReplyMsg>.write = _WriteJoinBattleReplyMsg_HunterMirrorBattle_JoinBattleReplyMsg;
            Writer<HunterMirrorBattle.SubmitCommandMsg>.write = _WriteSubmitCommandMsg_HunterMirrorBattle_SubmitCommandMsg;
            Writer<HunterMirrorBattle.TeamSnapshotMsg>.write = _WriteTeamSnapshotMsg_HunterMirrorBattle_TeamSnapshotMsg;
            Writer<HunterMirrorBattle.BattleStartMsg>.write = _WriteBattleStartMsg_HunterMirrorBattle_BattleStartMsg;
            // Any string[] written generically uses the BattleStartMsg helper, the same format as
            // the arrays inside the battle messages.
            Writer<string[]>.write = _WriteBattleStartMsg_string_array;
            Writer<HunterMirrorBattle.WireUnitRoster[]>.write = _WriteBattleStartMsg_HunterMirrorBattle_WireUnitRoster_array;
            // The element writers for WireUnitRoster, WireAllyTeam and WireBattleEvent are what
            // WriteArray<T> calls for each array element. Without them the array writers above
            // would have no element codec.
            Writer<HunterMirrorBattle.WireUnitRoster>.write = _WriteWireUnitRoster_HunterMirrorBattle_WireUnitRoster;
            Writer<HunterMirrorBattle.WireAllyTeam[]>.write = _WriteBattleStartMsg_HunterMirrorBattle_WireAllyTeam_array;
            Writer<HunterMirrorBattle.WireAllyTeam>.write = _WriteWireAllyTeam_HunterMirrorBattle_WireAllyTeam;
            Writer<HunterMirrorBattle.TurnStartMsg>.write = _WriteTurnStartMsg_HunterMirrorBattle_TurnStartMsg;
            Writer<HunterMirrorBattle.TurnResolveMsg>.write = _WriteTurnResolveMsg_HunterMirrorBattle_TurnResolveMsg;
            Writer<HunterMirrorBattle.WireBattleEvent[]>.write = _WriteTurnResolveMsg_HunterMirrorBattle_WireBattleEvent_array;
            Writer<HunterMirrorBattle.WireBattleEvent>.write = _WriteWireBattleEvent_HunterMirrorBattle_WireBattleEvent;
            Writer<HunterMirrorBattle.TurnProgressMsg>.write = _WriteTurnProgressMsg_HunterMirrorBattle_TurnProgressMsg;
            Writer<HunterMirrorBattle.TurnPlayedMsg>.write = _WriteTurnPlayedMsg_HunterMirrorBattle_TurnPlayedMsg;
            Writer<HunterMirrorBattle.BattleOverMsg>.write = _WriteBattleOverMsg_HunterMirrorBattle_BattleOverMsg;
            Writer<HunterMirrorBattle.BattleSettledAckMsg>.write = _WriteBattleSettledAckMsg_HunterMirrorBattle_BattleSettledAckMsg;
            // The reader slots follow, filled in the same order as the writers so that each type
            // gets the read method that undoes its writer.
            Reader<byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<byte?>.read = NetworkReaderExtensions.ReadByteNullable;
            Reader<sbyte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<sbyte?>.read = NetworkReaderExtensions.ReadSByteNullable;
            Reader<char>.read = NetworkReaderExtensions.ReadChar;
            Reader<char?>.read = NetworkReaderExtensions.ReadCharNullable;
            Reader<bool>.read = NetworkReaderExtensions.ReadBool;
            Reader<bool?>.read = NetworkReaderExtensions.ReadBoolNullable;
            Reader<short>.read = NetworkReaderExtensions.ReadShort;
            Reader<short?>.read = NetworkReaderExtensions.ReadShortNullable;
            Reader<ushort>.read = NetworkReaderExtensions.ReadUShort;
            Reader<ushort?>.read = NetworkReaderExtensions.ReadUShortNullable;
            // int reads use ReadVarInt, pairing with WriteVarInt in Writer<int>.write above.
            Reader<int>.read = NetworkReaderExtensions.ReadVarInt;
            Reader<int?>.read = NetworkReaderExtensions.ReadIntNullable;
            Reader<uint>.read = NetworkReaderExtensions.ReadVarUInt;
            Reader<uint?>.read = NetworkReaderExtensions.ReadUIntNullable;
            Reader<long>.read = NetworkReaderExtensions.ReadVarLong;
            Reader<long?>.read = NetworkReaderExtensions.ReadLongNullable;
            Reader<ulong>.read = NetworkReaderExtensions.ReadVarULong;
            Reader<ulong?>.read = NetworkReaderExtensions.ReadULongNullable;
            Reader<float>.read = NetworkReaderExtensions.ReadFloat;
            Reader<float?>.read = NetworkReaderExtensions.ReadFloatNullable;
            Reader<double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<double?>.read = NetworkReaderExtensions.ReadDoubleNullable;
            Reader<decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<decimal?>.read = NetworkReaderExtensions.ReadDecimalNullable;
            Reader<Half>.read = NetworkReaderExtensions.ReadHalf;
            Reader<string>.read = NetworkReaderExtensions.ReadString;
            Reader<byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<ArraySegment<byte>>.read = NetworkReaderExtensions.ReadArraySegmentAndSize;
            Reader<Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<Vector2?>.read = NetworkReaderExtensions.ReadVector2Nullable;
            Reader<Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<Vector3?>.read = NetworkReaderExtensions.ReadVector3Nullable;
            Reader<Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<Vector4?>.read = NetworkReaderExtensions.ReadVector4Nullable;
            Reader<Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<Vector2Int?>.read = NetworkReaderExtensions.ReadVector2IntNullable;
            Reader<Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<Vector3Int?>.read = NetworkReaderExtensions.ReadVector3IntNullable;
            Reader<Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<Color?>.read = NetworkReaderExtensions.ReadColorNullable;
            Reader<Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<Color32?>.read = NetworkReaderExtensions.ReadColor32Nullable;
            Reader<Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<Quaternion?>.read = NetworkReaderExtensions.ReadQuaternionNullable;
            Reader<Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<Rect?>.read = NetworkReaderExtensions.ReadRectNullable;
            Reader<Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<Plane?>.read = NetworkReaderExtensions.ReadPlaneNullable;
            Reader<Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<Ray?>.read = NetworkReaderExtensions.ReadRayNullable;
            Reader<LayerMask>.read = NetworkReaderExtensions.ReadLayerMask;
            Reader<LayerMask?>.read = NetworkReaderExtensions.ReadLayerMaskNullable;
            Reader<Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<Matrix4x4?>.read = NetworkReaderExtensions.ReadMatrix4x4Nullable;
            Reader<Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<Guid?>.read = NetworkReaderExtensions.ReadGuidNullable;
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<Texture2D>.read = NetworkReaderExtensions.ReadTexture2D;
            Reader<Sprite>.read = NetworkReaderExtensions.ReadSprite;
            Reader<DateTime>.read = NetworkReaderExtensions.ReadDateTime;
            Reader<DateTime?>.read = NetworkReaderExtensions.ReadDateTimeNullable;
            // The message readers are registered here, mirroring the writer list. Each type's read
            // method must undo the writer registered for it.
            Reader<TimeSnapshotMessage>.read = _ReadTimeSnapshotMessage_TimeSnapshotMessage;
            Reader<ReadyMessage>.read = _ReadReadyMessage_ReadyMessage;
            Reader<NotReadyMessage>.read = _ReadNotReadyMessage_NotReadyMessage;
            Reader<AddPlayerMessage>.read = _ReadAddPlayerMessage_AddPlayerMessage;
            Reader<SceneMessage>.read = _ReadSceneMessage_SceneMessage;
            Reader<SceneOperation>.read = _ReadSceneMessage_SceneOperation;
            Reader<CommandMessage>.read = _ReadCommandMessage_CommandMessage;
            Reader<RpcMessage>.read = _ReadRpcMessage_RpcMessage;
            Reader<SpawnMessage>.read = _ReadSpawnMessage_SpawnMessage;
            Reader<SpawnFlags>.read = _ReadSpawnMessage_SpawnFlags;
            Reader<ChangeOwnerMessage>.read = _ReadChangeOwnerMessage_ChangeOwnerMessage;
            Reader<ObjectSpawnStartedMessage>.read = _ReadObjectSpawnStartedMessage_ObjectSpawnStartedMessage;
            Reader<ObjectSpawnFinishedMessage>.read = _ReadObjectSpawnFinishedMessage_ObjectSpawnFinishedMessage;
            Reader<ObjectDestroyMessage>.read = _ReadObjectDestroyMessage_ObjectDestroyMessage;
            Reader<ObjectHideMessage>.read = _ReadObjectHideMessage_ObjectHideMessage;
            Reader<EntityStateMessage>.read = _ReadEntityStateMessage_EntityStateMessage;
            Reader<EntityStateMessageUnreliableBaseline>.read = _ReadEntityStateMessageUnreliableBaseline_EntityStateMessageUnreliableBaseline;
            Reader<EntityStateMessageUnreliableDelta>.read = _ReadEntityStateMessageUnreliableDelta_EntityStateMessageUnreliableDelta;
            Reader<NetworkPingMessage>.read = _ReadNetworkPingMessage_NetworkPingMessage;
            Reader<NetworkPongMessage>.read = _ReadNetworkPongMessage_NetworkPongMessage;
            Reader<HunterMirrorBattle.JoinBattleMsg>.read = _ReadJoinBattleMsg_HunterMirrorBattle_JoinBattleMsg;
            Reader<HunterMirrorBattle.JoinBattleReplyMsg>.read = _ReadJoinBattleReplyMsg_HunterMirrorBattle_JoinBattleReplyMsg;
            Reader<HunterMirrorBattle.SubmitCommandMsg>.read = _ReadSubmitCommandMsg_HunterMirrorBattle_SubmitCommandMsg;
            Reader<HunterMirrorBattle.TeamSnapshotMsg>.read = _ReadTeamSnapshotMsg_HunterMirrorBattle_TeamSnapshotMsg;
            Reader<HunterMirrorBattle.BattleStartMsg>.read = _ReadBattleStartMsg_HunterMirrorBattle_BattleStartMsg;
            // Generic reads of string[] use the same helper as BattleStartMsg, TurnStartMsg and
            // TurnProgressMsg.
            Reader<string[]>.read = _ReadBattleStartMsg_string_array;
            Reader<HunterMirrorBattle.WireUnitRoster[]>.read = _ReadBattleStartMsg_WireUnitRoster_array;
            // The element readers are needed by ReadArray<T> for the roster, ally and event
            // arrays.
            Reader<HunterMirrorBattle.WireUnitRoster>.read = _ReadWireUnitRoster_HunterMirrorBattle_WireUnitRoster;
            Reader<HunterMirrorBattle.WireAllyTeam[]>.read = _ReadBattleStartMsg_WireAllyTeam_array;
            Reader<HunterMirrorBattle.WireAllyTeam>.read = _ReadWireAllyTeam_HunterMirrorBattle_WireAllyTeam;
            Reader<HunterMirrorBattle.TurnStartMsg>.read = _ReadTurnStartMsg_HunterMirrorBattle_TurnStartMsg;
            Reader<HunterMirrorBattle.TurnResolveMsg>.read = _ReadTurnResolveMsg_HunterMirrorBattle_TurnResolveMsg;
            Reader<HunterMirrorBattle.WireBattleEvent[]>.read = _ReadTurnResolveMsg_WireBattleEvent_array;
            Reader<HunterMirrorBattle.WireBattleEvent>.read = _ReadWireBattleEvent_HunterMirrorBattle_WireBattleEvent;
            Reader<HunterMirrorBattle.TurnProgressMsg>.read = _ReadTurnProgressMsg_HunterMirrorBattle_TurnProgressMsg;
            Reader<HunterMirrorBattle.TurnPlayedMsg>.read = _ReadTurnPlayedMsg_HunterMirrorBattle_TurnPlayedMsg;
            Reader<HunterMirrorBattle.BattleOverMsg>.read = _ReadBattleOverMsg_HunterMirrorBattle_BattleOverMsg;
            // This is the last registration. A new message type needs a paired read and write
            // method above, plus one entry in each of the two lists in this method.
            Reader<HunterMirrorBattle.BattleSettledAckMsg>.read = _ReadBattleSettledAckMsg_HunterMirrorBattle_BattleSettledAckMsg;
        }
    }
}
