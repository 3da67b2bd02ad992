/*
 * Follows the ball every frame and, when the local player walks in, asks the server for the ball
 * through IPickedTheBallCmd.
 */
using UnityEngine;

public class BasketballPickTrigger : MonoBehaviour
{
    [SerializeField]
    private BasketballBall ball;
    private Basketball basketball;

    public void Initialize(Basketball basketball)
    {
        this.basketball = basketball;
    }

    private void Update()
    {
        transform.position = ball.transform.position;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent(out PlayerController ply))
        {
            if (!ply.isLocalPlayer)
                return;
            
            // No pickups while charging or during a boxing swing.
            if (ply.IsCharging)
                return;

            if (ply.Interaction.CurrentItemInHand is BoxingGlovesItem boxingGlove && boxingGlove.BoxingInProgress)
                return;

            // Sends the holder this client knows about so the server can reject stale requests.
            basketball.IPickedTheBallCmd(basketball.ControllingPlayer);
        }
    }
}
