// Stand-in for UnityEngine.Camera: a view with a plain perspective projection; nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;

        /// <summary>Size of the screen the camera draws to, in pixels.</summary>
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        /// <summary>Screen pixels of a world point; z is the distance in front of the camera (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            float halfWidth = halfHeight * pixelWidth / pixelHeight;
            float x = (local.x / halfWidth + 1f) * 0.5f * pixelWidth;
            float y = (local.y / halfHeight + 1f) * 0.5f * pixelHeight;
            return new Vector3(x, y, local.z);
        }
    }
}
