/*
 * Polls the local player's state and runs a sanity-driven timer for a random-heads event while the
 * player is on a boat. It starts only once the local player client is set, then runs a coroutine.
 * The coroutine reads the player's sanity every 0.5 × ChaosValue_1_5 seconds. It skips ticks while
 * the player is untargettable or in a cutscene. Sanity is mapped through a curve to a frequency
 * modifier that shortens or lengthens the random interval. The end-game point of no return, or
 * destruction, unsubscribes both events and stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class SeagateInsanityManager : MonoBehaviour
{
    [Header("Random Heads")]
    [SerializeField] private float randomHeadsMinInterval = 5f;
    [SerializeField] private float randomHeadsMaxInterval = 15f;
    [SerializeField] private ManSlender randomHeadsPrefab;
    [SerializeField] private AnimationCurve randomHeadsFrequencyOverSanity;
    
    [SerializeField] private float randomHeadsTimer;
    [SerializeField] private float nextRandomHeadsTime;

    private PlayerController client;

    private GameObject activeRandomHeads;
    
    private void Awake()
    {
        randomHeadsTimer = Random.Range(randomHeadsMinInterval, randomHeadsMaxInterval);
        
        PlayerController.OnPlayerClientSet.SubscribeToEvent(OnClientReady);
        MultiplayerNetworkManager.EndGamePointOfNoReturn += PointOfNoReturn;
    }

    private void OnDestroy()
    {
        // Reuses the point-of-no-return teardown so both subscriptions are dropped even if the
        // end-game event never fired.
        PointOfNoReturn();
    }

    private void PointOfNoReturn()
    {
        PlayerController.OnPlayerClientSet.UnsubscribeToEvent(OnClientReady);
        MultiplayerNetworkManager.EndGamePointOfNoReturn -= PointOfNoReturn;
        StopAllCoroutines();
    }

    private void OnClientReady(PlayerController controller)
    {
        client = controller;
        StartCoroutine(Lifetime());
    }

    private IEnumerator Lifetime()
    {
        while (true)
        {
            // The same value sets the wait and is added to the timer, so the timer counts real
            // polling time; a chaos value of 2 gives a 1-second tick.
            float deltaTime = 0.5f * WorldServer.ChaosValue_1_5;
            yield return new WaitForSeconds(deltaTime);

            // yield break ends the loop for good; only another client-set event starts a new one.
            if (client == null || MultiplayerNetworkManager.MapIsEnding) yield break;

            ITelvivanCharacter controller = client;
            if (client.IsNotTargettable) continue;
            
            if (client.InCutscene) continue;
            
            if (controller.HasSafeFlagAny(SafeFlags.OnBoat))
            {
                // Sanity on a 0–100 scale becomes 0–1 for the curve, e.g. 75 → 0.75.
                float sanityNormalized = client.Syncer.Sanity * 0.01f;
                
                HandleRandomHeads(in sanityNormalized, in deltaTime);
            }
        }
    }

    private void HandleRandomHeads(in float sanityNormalized, in float deltaTime)
    {
        float frequencyModifier = randomHeadsFrequencyOverSanity.Evaluate(sanityNormalized);
        // A non-positive modifier removes any active head and leaves the timer untouched, which
        // also keeps the division below from using zero.
        if (frequencyModifier <= 0f)
        {
            DeleteManSlender(false);
            return;
        }
        
        // The timer is frozen while a head exists.
        if (activeRandomHeads != null) return;
        
        randomHeadsTimer += deltaTime;
        
        if (randomHeadsTimer >= nextRandomHeadsTime)
        {
            randomHeadsTimer = 0f;
            
            // With a random draw of 10 and a modifier of 2 the next interval is 5 seconds; a
            // modifier of 0.5 makes it 20.
            nextRandomHeadsTime = Random.Range(randomHeadsMinInterval, randomHeadsMaxInterval) / frequencyModifier;
        }
    }

    private void DeleteManSlender(bool resetTimer)
    {
        if (resetTimer) randomHeadsTimer = 0f;
        
        if (activeRandomHeads != null) Destroy(activeRandomHeads.gameObject);
    }
}
