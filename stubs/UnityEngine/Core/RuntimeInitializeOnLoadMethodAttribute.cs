// Stand-in for UnityEngine.RuntimeInitializeOnLoadMethodAttribute and RuntimeInitializeLoadType: static methods Driver runs at start-up, in Unity's order.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }

    /// <summary>The start-up phases (Unity's values); Driver runs them in the order SubsystemRegistration ... AfterSceneLoad.</summary>
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }
}
