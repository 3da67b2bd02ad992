/*
 * Makes an occupied cannon act as a networked turret. While a character occupies the ForceLook,
 * the server coroutine reads that character's fire input, spawns projectiles under a cooldown and
 * ammo rule, and periodically sends the character's yaw and pitch to clients. Each client eases
 * the barrel and optional X and Y sub-parts toward those angles and fades a movement sound. Shots
 * reach clients through an RPC that carries the remaining ammo and plays sound and camera shake.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;

public class Cannon : ForceLookInteractable
{
   [SerializeField] private float cannonForce = 24f;

   [Space]
   [SerializeField] private float pitchMultiplier = 10f;
   [SerializeField] private float yawMultiplier = 10f;

   [SerializeField] private float cannonShootInterval = .2f;
   [SerializeField] private float cameraShakeMultiplier = .2f;
   [SerializeField] private bool holdToShoot = true;

   [SerializeField] private Transform cannonForward;
   [SerializeField] private Transform cannonRotator;

   [SerializeField] private Transform rotateOnXAxis;
   [SerializeField] private Transform rotateOnYAxis;

   [Space]
   [SerializeField] private float rotateSpeed = 90f;

   [SerializeField] private Vector3 xAxis;
   [SerializeField] private Vector3 yAxis;

   [SerializeField] private float pitchDeviation = .4f;

   [SerializeField] private ProjectileType targetProjectile;

   [SerializeField] private AudioClip cannonShootSound;

   [SerializeField] private AudioClip cannonInSound;
   [SerializeField] private AudioClip cannonOutSound;

   [SerializeField] private AudioSource cannonMoveSource;
   [SerializeField] private float moveVolumeChangeMultiplier = 3f;

   [Space]
   [SerializeField] private bool infiniteAmmo = true;
   [SerializeField] private int maxAmmo = 5;

   [SerializeField] private int ammoLeft;

   private Cooldown cannonShootCooldown;

   private float targetYaw = default, targetPich = default;

   /// <summary>
   /// Previous frame's fire input, used to detect a fresh press when holdToShoot is off.
   /// </summary>
   private bool lastClick = default;

   private Quaternion xStartRot = default, yStartRot = default;

   public event Action<Vector3> OnShootOnServer;

   public event Action<int> OnShootOnClients;

   public Vector3 Forward => cannonForward.forward;

   public Transform Rotator => cannonRotator;

   public float ShootForce => cannonForce;

   public override void OnStartServer()
   {
      // The cooldown is created before the base call, because the base call hooks the occupation
      // events that start LifetimeServer, and that coroutine uses the cooldown.
      cannonShootCooldown = new Cooldown();

      base.OnStartServer();
   }

   public override void OnStartClient()
   {
      ammoLeft = maxAmmo;

      // Rest poses are captured before the base call subscribes the client coroutine, which
      // rotates the sub-parts relative to them.
      if (rotateOnXAxis != null)
         xStartRot = rotateOnXAxis.localRotation;

      if (rotateOnYAxis != null)
         yStartRot = rotateOnYAxis.localRotation;

      base.OnStartClient();
   }

   protected override IEnumerator LifetimeServer(ITelvivanCharacter owner)
   {
      float syncTimer = 0f;

      while (true)
      {
         if (owner.LastInputOnServer.useItem)
         {
            // With holdToShoot off, a shot can fire only on a press whose previous frame was
            // released.
            if (holdToShoot || lastClick == false)
            {
               if (!cannonShootCooldown.InCooldown())
               {
                  if (infiniteAmmo || ammoLeft > 0)
                     Shoot();

                  // The cooldown restarts after any attempt, including one blocked by an empty
                  // magazine.
                  cannonShootCooldown.SetCooldown(cannonShootInterval);
               }
            }
         }

         lastClick = owner.LastInputOnServer.useItem;

         syncTimer += Time.deltaTime;

         // Angles go out about five times a second rather than every frame. Channel 1 is Mirror's
         // unreliable channel by default, so a dropped update is replaced by the next one.
         if (syncTimer >= 0.2f)
         {
            SetTargetYawAndPitchRpc(owner.Data.yaw, owner.Data.pitch);

            syncTimer = 0f;
         }

         yield return null;
      }
   }

   [ClientRpc(channel = 1)]
   private void SetTargetYawAndPitchRpc(float yaw, float pitch)
   {
      targetYaw = yaw;
      targetPich = pitch;
   }

   public void Shoot()
   {
      OnShootOnServer?.Invoke(cannonForward.forward);

      // The shooter is credited only when the occupant is a real player; otherwise the projectile
      // gets no owner.
      SpawnManager.SpawnProjectileInAir(targetProjectile, forceLooker.OccupierServer.IsRealPlayer ? (forceLooker.OccupierServer as PlayerController) : null, cannonForward.position, cannonForward.forward, cannonForce);

      if (!infiniteAmmo)
         ammoLeft--;

      CannonShootRpc(ammoLeft);
   }

   [ClientRpc]
   private void CannonShootRpc(int ammoLeft)
   {
      this.ammoLeft = ammoLeft;

      OnShootOnClients?.Invoke(ammoLeft);

      if (cannonShootSound != null)
         AudioPooling.UseVfx().PlaySound(cannonForward.position, cannonShootSound, 1f, 1f + (UnityEngine.Random.value - UnityEngine.Random.value) * pitchDeviation, 24f, true);

      CameraBasics.ShakeOnce(cannonForward.position, 1f, cameraShakeMultiplier);
   }

   protected override IEnumerator LifetimeClient()
   {
      while (true)
      {
         Quaternion targetRotation = Quaternion.Euler(targetPich, targetYaw, 0f);
         // RotateTowards caps the turn at rotateSpeed degrees per second, so a 45 degree gap at 90
         // takes half a second.
         cannonRotator.rotation = Quaternion.RotateTowards(cannonRotator.rotation, targetRotation, rotateSpeed * Time.deltaTime);

         if (cannonMoveSource != null)
            cannonMoveSource.volume = Mathf.MoveTowards(cannonMoveSource.volume, targetRotation != cannonRotator.rotation ? 1f : 0f, Time.deltaTime * moveVolumeChangeMultiplier);

         if (rotateOnXAxis != null)
         {
            Quaternion xRotRotation = Quaternion.Euler(pitchMultiplier * targetPich * xAxis);
            rotateOnXAxis.localRotation = Quaternion.RotateTowards(rotateOnXAxis.localRotation, xStartRot * xRotRotation, rotateSpeed * Time.deltaTime);
         }

         if (rotateOnYAxis != null)
         {
            Quaternion yRotRotation = Quaternion.Euler(targetYaw * yawMultiplier * yAxis);
            rotateOnYAxis.localRotation = Quaternion.RotateTowards(rotateOnYAxis.localRotation, yStartRot * yRotRotation, rotateSpeed * Time.deltaTime);
         }

         yield return null;
      }
   }
}
