/*
 * When use is pressed outside the 0.7 second cooldown, the owning client asks the server to sound
 * the horn. The server then starts a coroutine on the player that emits two enemy-hearable sounds,
 * and it tells every client to play the airhorn clip at one shared random pitch. Unequipping stops
 * the player's item audio source.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class AirhornItem : HandItem
{    
    readonly Cooldown cooldown = new Cooldown();
    
    /// <summary>
    /// Emits the two sounds 0.1 and 0.2 seconds after the command, from the item source position
    /// along the camera forward; they differ only in the fifth argument, 1 then 2.
    /// </summary>
    IEnumerator AdditionalSoundToCauseFear()
    {
        {
            yield return new WaitForSeconds(0.1f);
            var data = new EnemyHearableSoundData(
                NoiseSource.PLAYER, 
                ply.itemSource.transform.position, 
                ply.CameraForward, 
                1.2f, 
                1, 
                ply.playerIndex);
            WorldServer.IMadeSoundOnServer(data);
        }
        {
            yield return new WaitForSeconds(0.1f);
            var data = new EnemyHearableSoundData(
                NoiseSource.PLAYER,
                ply.itemSource.transform.position,
                ply.CameraForward,
                1.2f,
                2,
                ply.playerIndex);
            WorldServer.IMadeSoundOnServer(data);
        }
        
    }
    
    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {              
        // The cooldown starts before the command is sent, so holding the input gives at most one
        // horn per 0.7 seconds.
        if (context.input.useItem && !cooldown.InCooldown())
        {
            cooldown.SetCooldown(0.7f);
            MakeSoundCmd();
            return true;
        }

        return false;
    }

    [Command]
    public void MakeSoundCmd()
    {
        ply.StartCoroutine(AdditionalSoundToCauseFear());

        // The pitch is drawn once on the server, in the range 0.5 to 1.5, so every client plays
        // the same value.
        BroMadeSoundRpc(Random.Range(0.5f,1.5f));
    }

    [ClientRpc]
    void BroMadeSoundRpc(float pitch)
    {
        TelvivanSoundManager.SM.PlayAirhornSound(
            ply.itemSource, 
            ((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.InConcertZone | SafeFlags.NoInstrumental) ? 0.1f : 0.45f,
            pitch
        );        
    }

    public override void Disequip()
    {
        base.Disequip();
        ply.itemSource.Stop();
    }
}
