/*
 * Calls a seller on the server when a point is activated. The checks allow one seller at a time
 * and enforce a 15 cooldown. A teleport sound and particle play at the first point, and the seller
 * spawns one second later. OnStartServer creates the cooldown before any call. SetSellerAsNone
 * clears the slot so a new seller can be called.
 */
using DG.Tweening;
using Mirror;
using UnityEngine;

/// <summary>
/// YOZGAT SATIN ALMA ÇAĞIRMA VE ÖZELLİK YÖNETİCİSİ
/// </summary>

public class YozgatSellerManager : NetworkBehaviour
{
    [SerializeField]
    private ParticleSystem teleportParticle;

    [SerializeField]
    private AudioClip teleportClip;

    [SerializeField]
    private Vector3 teleportOffset = new Vector3(0f, 2.86f, 0f);

    public AnimationCurve comeCurve;
    public AnimationCurve goCurve;
    

    Cooldown sellerCooldown;
    YozgatSeller activeSeller;

    

    public override void OnStartServer()
    {
        base.OnStartServer();

       sellerCooldown = new Cooldown();
    }

    public void SetSellerAsNone() => activeSeller = null;


    public void CallSeller(Vector3 point1, Vector3 point2)
    {
        if (!NetworkServer.active)
            return;

        // The cooldown also covers the one-second gap before spawning, when activeSeller is still
        // null and would not block a second call.
        if (sellerCooldown.InCooldown() || activeSeller != null)
            return;

        sellerCooldown.SetCooldown(15f);
        YozgatThink.SellerManager.PlayTeleportParticleAt(point1);

        TryUtils.InvokeIn(this, 1f, () =>
        {
            activeSeller = SpawnManager.SpawnYozgatSeller(in point1, in point2);   
        });
    }
    
    public void PlayTeleportParticleAt(Vector3 pos)
    {
        AudioPooling.UseVfx().PlaySound(pos, teleportClip, 1f, 1f, 55f, true);

        // The particle sits at teleportOffset from pos, which by default is 2.86 above it.
        teleportParticle.transform.position = pos + teleportOffset;
        teleportParticle.Play(true);
    }

    
    public override bool Weaved() => true;
}
