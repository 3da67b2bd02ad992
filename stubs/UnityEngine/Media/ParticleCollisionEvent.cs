// Stand-in for UnityEngine.ParticleCollisionEvent: one particle hitting a collider.
namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        public Component colliderComponent { get; set; }
    }
}
