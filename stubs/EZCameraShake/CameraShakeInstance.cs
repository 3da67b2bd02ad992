// Stand-in for EZCameraShake.CameraShakeInstance: the values of one shake (inert: nothing moves).
namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude;
        public float Roughness;
        public float FadeInDuration;
        public float FadeOutDuration;

        public CameraShakeInstance(float magnitude, float roughness, float fadeInDuration, float fadeOutDuration)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            FadeInDuration = fadeInDuration;
            FadeOutDuration = fadeOutDuration;
        }
    }
}
