/// <summary>
/// Look start and stop callbacks, without ILookable's ShowAt position.
/// </summary>
public interface IOverrideShowInteraction
{
    void OnStartedLooking(PlayerController player);

    void OnStoppedLooking();
}
