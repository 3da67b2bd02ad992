// Stand-in for Mirror's attributes ([Command], [ClientRpc], [TargetRpc], [Server], [ServerCallback], [Scene]): plain markers; a marked call runs in place, as on a host.
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
        public bool includeOwner = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute
    {
    }

    /// <summary>Marks a string field as a scene name.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SceneAttribute : Attribute
    {
    }
}
