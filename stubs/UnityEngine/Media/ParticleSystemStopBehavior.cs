// Stand-in for UnityEngine.ParticleSystemStopBehavior: what Stop does with live particles.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }
}
