using Mirror;
using UnityEngine;

/// <summary>
/// A networked clip played at a point; index selects an entry of the sound manager's networked
/// clips, ordered like AudioNetworkedClips.
/// </summary>
public struct Audio3DMessage : NetworkMessage
{
    public Vector3 pos;
    public int index;
    public float volume;
    public float pitch;
    public float maxDistance;

    public Audio3DMessage(Vector3 position, int soundIndex, float volume = 1f, float randomPitch = 1f, float maxDistance = 24f)
    {
        pos = position;
        index = soundIndex;
        this.volume = volume;
        pitch = randomPitch;
        this.maxDistance = maxDistance;
    }

    public Audio3DMessage(Vector3 position, AudioNetworkedClips soundIndex, float volume = 1f, float randomPitch = 1f, float maxDistance = 24f)
        : this(position, (int)soundIndex, volume, randomPitch, maxDistance)
    {
    }
}
