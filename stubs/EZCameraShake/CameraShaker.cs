// Stand-in for EZCameraShake.CameraShaker: a camera's shaker; shakes started are held, the camera is not moved.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        /// <summary>Every shake started on this shaker, oldest first.</summary>
        public List<CameraShakeInstance> ShakeInstances { get; } = new List<CameraShakeInstance>();

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
            ShakeInstances.Add(shake);
            return shake;
        }
    }
}
