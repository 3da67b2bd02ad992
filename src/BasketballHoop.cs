/*
 * Detects the ball entering a hoop's trigger, raises a static event with the hoop index, and on
 * the server reports downward entries to Basketball for scoring.
 */
using Mirror;
using System;
using UnityEngine;

public class BasketballHoop : MonoBehaviour
{
    public static event Action<int> OnBallEneteredAnyHoop;

    [SerializeField]
    private Transform hoopPoint;
    public Vector3 HoopPoint => hoopPoint.position;

    private Basketball basketball;
    /// <summary>
    /// Stays -1 until Basketball calls Initialize; such a hoop only plays a local sound.
    /// </summary>
    private int hoopIndex = -1;

    public void Initialize(Basketball basketball, int hoopIndex)
    {
        this.basketball = basketball;
        this.hoopIndex = hoopIndex;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("BasketballBall"))
            return;

        OnBallEneteredAnyHoop?.Invoke(hoopIndex);

        if(hoopIndex == -1)
        {
            AudioPooling.UseVfx().PlaySound(HoopPoint, FindFirstObjectByType<Basketball>().basketOnePointClip, 1f, 1f, 24f, true);
            return;
        }

        if (!NetworkServer.active)
            return;

        // A rising ball is rejected, so only entries from above count.
        if(other.attachedRigidbody.velocity.y > 0)
        {
            Debug.Log("ala gavata bak sen, hile yapmaya calisiyor!!!");
            return;
        }

        basketball.OnBallGotInOnServer(other.GetComponent<BasketballBall>(), hoopIndex);
    }
}
