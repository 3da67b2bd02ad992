/*
 * Runs a networked countdown object carried by a character. Every instance ticks the timer in
 * Update and drives a fuse effect along a spline and a shader value. When the timer runs out, the
 * server broadcasts an explosion message and destroys the object. Pushes pass it from the pusher
 * to the pushed character: the server sets the holder and an RPC re-attaches it on clients, and
 * late joiners receive the remaining time and holder in the initial spawn data.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Splines;

public class HotPotato : NetworkBehaviour
{
   [SerializeField] private FakeParent fakeParent;

   [Space]
   [SerializeField] private MeshRenderer potatoRenderer;
   [SerializeField] private SplineContainer spline;

   [SerializeField] private ParticleSystem vfx;

   private static readonly int HASH_SHADER_NORMALIZED = Shader.PropertyToID("_fitil");

   private MaterialPropertyBlock block;

   [SerializeField] private float explosionTime = 30f;
   private float timeLeft = default;

   private bool bakuretsu = default;

   private ITelvivanCharacter holder;
   public ITelvivanCharacter Holder => holder;

   public void InitializeOnServer()
   {
      timeLeft = explosionTime;

      GameData.OnPushed += OnAnyPushHappened;
   }

   public override void OnStartClient()
   {
      base.OnStartClient();

      block = new MaterialPropertyBlock();
      vfx.Play(true);
   }

   public override void OnStopServer()
   {
      GameData.OnPushed -= OnAnyPushHappened;

      base.OnStopServer();
   }

   private void Update()
   {
      if (bakuretsu)
         return;

      timeLeft -= Time.deltaTime;

      // t is the fraction of time remaining; with explosionTime 30 and 15 seconds left, t is 0.5
      // and the fuse sits halfway along the spline.
      float t = timeLeft / explosionTime;

      SplineUtility.Evaluate(spline.Spline, 1 - t, out var pose, out var dir, out _);

      vfx.transform.SetLocalPositionAndRotation(pose * .1f, Quaternion.Slerp(vfx.transform.localRotation, Quaternion.LookRotation(-dir), Time.deltaTime * 2f));

      block.SetFloat(HASH_SHADER_NORMALIZED, 1 - t);
      // Writes only into the renderer's material at index 1.
      potatoRenderer.SetPropertyBlock(block, 1);

      if (timeLeft < 0)
      {
         bakuretsu = true;

         // Only the server sends the explosion and destroys the object; clients just stop updating
         // through the flag.
         if (NetworkServer.active)
         {
            NetworkServer.SendToReady(new ExplosionMessage(transform.position, ExplosionType.HotPotato));
            NetworkServer.Destroy(gameObject);
         }
      }
   }

   private void OnAnyPushHappened(ITelvivanCharacter pusher, ITelvivanCharacter pushed)
   {
      if (holder == pusher)
         SetHolderOnServer(pushed);
   }

   public void SetHolderOnServer(ITelvivanCharacter cc)
   {
      if (holder == cc)
         return;

      holder = cc;

      SetHolderRpc(cc);
   }

   [ClientRpc]
   private void SetHolderRpc(ITelvivanCharacter cc)
   {
      SetHolderFunction(cc);
   }

   private void SetHolderFunction(ITelvivanCharacter cc)
   {
      // The server has already set holder in SetHolderOnServer, so only clients assign it here.
      if (NetworkServer.active == false)
         holder = cc;

      fakeParent.SetParent(cc.Anims.ModelTransform);
      // The offset of one unit forward and 1.3 up is added to the follow target's current local
      // position.
      fakeParent.Follow.localPosition += Vector3.forward + new Vector3(0f, 1.3f, 0f);
   }

   public override void OnSerialize(NetworkWriter writer, bool initialState)
   {
      if (initialState)
      {
         writer.WriteFloat(timeLeft);
         writer.WriteITelvivanCharacter(holder);
      }

      base.OnSerialize(writer, initialState);
   }

   public override void OnDeserialize(NetworkReader reader, bool initialState)
   {
      if (initialState)
      {
         timeLeft = reader.ReadFloat();

         ITelvivanCharacter character = reader.ReadITelvivanCharacter();

         if (character != null)
            SetHolderFunction(character);
      }

      base.OnDeserialize(reader, initialState);
   }
}
