/*
 * A networked turnstile. SetIsActive enables the card slot and sets the LCD shader value to 0.5
 * when active or 0 when off. Activate, run where it is called, opens the barrier, enables the pass
 * trigger and sets the LCD to 1. Reclose removes the player and restores the barrier locally. It
 * then sends a command whose RPC makes every client reset the LCD and card slot, play a sound and
 * turn the rotator.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Tourniquet : NetworkBehaviour, IActivatable
{
    [SerializeField] InteractWithCorrectItem cardInsert;
    [SerializeField] GameObject barrier;
    [SerializeField] ClientsideTrigger trigger;
    [SerializeField] Transform rotator;
    [SerializeField] bool startActive;
    [Space(10)]
    [SerializeField] MeshRenderer lcdScreen;
    [SerializeField] AnimationCurve rotationCurve;
    [SerializeField] float rotationAmount = 120;
    [SerializeField] float rotateIn = 0.5f;
    MaterialPropertyBlock block;

    private static readonly int HASH_LCD = Shader.PropertyToID("_lcdState");

    void Start()
    {
        // block has to exist before SetIsActive writes into it.
        block = new MaterialPropertyBlock();
        SetIsActive(startActive);
        trigger.gameObject.SetActive(false);
    }

    public void SetIsActive(bool state)
    {
        cardInsert.enabled = state;
        if (state)
        {
            block.SetFloat(HASH_LCD, 0.5f);
        }
        else
        {
            block.SetFloat(HASH_LCD, 0);
        }
        lcdScreen.SetPropertyBlock(block);
    }
    
    public void Activate()
    {
        barrier.SetActive(false);
        trigger.gameObject.SetActive(true);
        block.SetFloat(HASH_LCD, 1f);
        lcdScreen.SetPropertyBlock(block);
    }
    
    public void Reclose()
    {
        // The barrier and trigger are changed only where Reclose runs. The RPC below does not
        // touch them.
        trigger.RemovePlayer();
        trigger.gameObject.SetActive(false);
        barrier.SetActive(true);
        ThisHappensOnEveryoneCmd();
    }

    [Command(requiresAuthority = false)]
    void ThisHappensOnEveryoneCmd()
    {
        ThisHappensOnEveryoneRpc();
    }

    [ClientRpc]
    void ThisHappensOnEveryoneRpc()
    {
        block.SetFloat(HASH_LCD, 0.5f);
        lcdScreen.SetPropertyBlock(block);
        cardInsert.ResetActivation();

        // The rotation at RPC time is the start, so each pass adds rotationAmount. With 120, three
        // passes make a full turn.
        var startRot = rotator.rotation;
        // The last argument varies randomly between 0.9 and 1.1.
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, 0, 1f, 0.9f + Random.value * 0.2f));
        StartCoroutine(RotateRoutine());
            
        IEnumerator RotateRoutine()
        {
            var timePassed = 0f;
            while (timePassed < 1f)
            {
                // The curve is sampled over normalized time that reaches 1 after rotateIn seconds.
                timePassed += Time.deltaTime / rotateIn;
                var rot = Quaternion.Euler(0, 0, -rotationCurve.Evaluate(timePassed) * rotationAmount);
                rotator.rotation = startRot * rot;
                yield return null;
            }
        }
    }
}
