// Stand-in for Mirror.PredictedSyncData and Mirror.PredictedSyncDataReadWrite: a rigidbody state of Mirror's prediction and its wire format.
using UnityEngine;

namespace Mirror
{
    public struct PredictedSyncData
    {
        public float deltaTime;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public static class PredictedSyncDataReadWrite
    {
        public static void WritePredictedSyncData(this NetworkWriter writer, PredictedSyncData data)
        {
            writer.WriteFloat(data.deltaTime);
            writer.WriteVector3(data.position);
            writer.WriteQuaternion(data.rotation);
            writer.WriteVector3(data.velocity);
            writer.WriteVector3(data.angularVelocity);
        }

        public static PredictedSyncData ReadPredictedSyncData(this NetworkReader reader)
        {
            return new PredictedSyncData
            {
                deltaTime = reader.ReadFloat(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                velocity = reader.ReadVector3(),
                angularVelocity = reader.ReadVector3(),
            };
        }
    }
}
