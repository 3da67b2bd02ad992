// Stand-in for Mirror.SyncData and Mirror.SyncDataReaderWriter: a transform snapshot of Mirror's network transforms and its wire format.
using UnityEngine;

namespace Mirror
{
    public struct SyncData
    {
        public Vector3 position;
        public Quaternion quatRotation;
        public Vector3 scale;
    }

    public static class SyncDataReaderWriter
    {
        public static void WriteSyncData(this NetworkWriter writer, SyncData syncData)
        {
            writer.WriteVector3(syncData.position);
            writer.WriteQuaternion(syncData.quatRotation);
            writer.WriteVector3(syncData.scale);
        }

        public static SyncData ReadSyncData(this NetworkReader reader)
        {
            return new SyncData { position = reader.ReadVector3(), quatRotation = reader.ReadQuaternion(), scale = reader.ReadVector3() };
        }
    }
}
