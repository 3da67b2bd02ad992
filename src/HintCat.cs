/*
 * Cat that, on the server, meows at random intervals until any player looks at a point half a unit
 * above it. Once seen, it tells every client to dissolve it by sweeping a shader cutoff from
 * topDissolve to bottomDissolve over dissolveIn seconds, after which the server destroys it.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class HintCat : NetworkBehaviour
{
    [SerializeField] private Renderer catRenderer;
    private readonly int HASH_DISSOLVE = Shader.PropertyToID("_CutoffHeight");

    [SerializeField] private AudioClipMultiple meowClips;
    [SerializeField] private float meowMinInterval = 5f, meowMaxInterval = 15f;
    
    [Space]
    [SerializeField] private AudioSource source;
    
    [Space]
    [SerializeField] private float topDissolve = 5, bottomDissolve = -5;
    [SerializeField] private float dissolveIn = 3f;

    private MaterialPropertyBlock block;

    public override void OnStartClient()
    {
        base.OnStartClient();
        block = new MaterialPropertyBlock();
    }
    
    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(lifeRoutine());
    }

    private IEnumerator lifeRoutine()
    {
        // The look check runs only between waits, so a look that begins during a wait still gets
        // one more meow before the dissolve.
        while (!EntityUtils.IsAnyPlayerIsLookingAt(transform.position + new Vector3(0,0.5f,0), out PlayerController ply))
        {
            yield return new WaitForSeconds(Random.Range(meowMinInterval,meowMaxInterval));
            MeowRpc(Random.Range(0.2f, 1.2f));
        }
        OlmeKarabassssRpc();
    }
    
    [ClientRpc]
    private void MeowRpc(float pitch)
    {
        meowClips.Play(source,1f,pitch);
    }

    [ClientRpc]
    private void OlmeKarabassssRpc()
    {
        StartCoroutine(yl());
    }

    IEnumerator yl()
    {
        float timePassed = 0f;
        while (timePassed < 1f)
        {
            // timePassed is normalised progress that reaches 1 after dissolveIn seconds whatever
            // the frame rate.
            timePassed+=Time.deltaTime/dissolveIn;
            block.SetFloat(HASH_DISSOLVE, Mathf.Lerp(topDissolve, bottomDissolve, timePassed));
            catRenderer.SetPropertyBlock(block);
            yield return null;
        }

        // Only the server may destroy networked objects; pure clients just finish the animation.
        if (NetworkServer.active)
            NetworkServer.Destroy(this.gameObject);
    }
}
