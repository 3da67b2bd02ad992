// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute: src only imports the namespace.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}
