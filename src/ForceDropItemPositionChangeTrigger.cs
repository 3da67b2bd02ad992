/*
 * While a player is inside the server-side trigger, their item drop position is forced to a fixed
 * point; leaving clears it back to null.
 */
using UnityEngine;

public class ForceDropItemPositionChangeTrigger : MonoBehaviour
{
    [SerializeField]
    private Transform forcePosition;
    [SerializeField]
    private Trigger trigger;

    private void Awake()
    {
        trigger.OnEnteredServer.AddListener(OnEntered);
        trigger.OnExitedServer.AddListener(OnExited);

    }

    private void OnEntered(PlayerController ply)
    {
        ply.forceItemDropPosition = forcePosition.position;
    }

    private void OnExited(PlayerController ply)
    {
        ply.forceItemDropPosition = null;
    }
}
