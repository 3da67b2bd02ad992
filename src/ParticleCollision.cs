/*
 * Passes each collision reported by the attached particle system to any ExtinguishableFire
 * component on the struck collider, calling its Extinguish method.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleCollision : MonoBehaviour
{
    ParticleSystem m_ParticleSystem;
    /// <summary>
    /// A reused buffer that GetCollisionEvents fills on each call, so no new list is made per
    /// collision.
    /// </summary>
    List<ParticleCollisionEvent> m_CollisionEvents = new List<ParticleCollisionEvent>();

    void Start()
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
    }

    void OnParticleCollision(GameObject other)
    {
        int numCollisionEvents = m_ParticleSystem.GetCollisionEvents(other, m_CollisionEvents);
        for (int i = 0; i < numCollisionEvents; i++)
        {
                ExtinguishableFire fire = m_CollisionEvents[i].colliderComponent.GetComponent<ExtinguishableFire>();
                if (fire != null)
                {
                    fire.Extinguish();
                }
        }
    }
}
