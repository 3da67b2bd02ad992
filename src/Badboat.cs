/*
 * Runs a server-driven boat encounter that attaches itself beside the player boat and runs a set
 * number of waves before leaving. InitializeOnServer records the side, positions the object,
 * subscribes to character removals and starts Lifetime. The side is sent in the initial spawn
 * state, so each client repeats the same placement. Lifetime waits four seconds, runs the waves in
 * turn, plays the leave animation on clients, then destroys the object over the network four
 * seconds later.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine.Networking;

public class Badboat : NetworkBehaviour
{
    [SerializeField] private int enemiesToSendMin = 2;
    [SerializeField] private int enemiesToSendMax = 4;

    [SerializeField] private int waveCount = 3;
    [SerializeField] private Vector3 offset;
    [SerializeField] private Animator anim;
    [SerializeField] private Transform spawnStart;
    [SerializeField] private Transform spawnEnd;

    [SerializeField] private Transform blindJohnnySpawnPoint;
    [SerializeField] private Transform captainSpawnPoint;


    [ClientRpc]
    private void OpenGateRpc()
    {
        anim.CrossFadeInFixedTime("OpenGate", 0f, 0);
    }
    [ClientRpc]
    private void GTFORpc()
    {
        anim.CrossFadeInFixedTime("GTFO", 0f, 0);
    }


    private bool isLeftSide;
    private HashSet<ITelvivanCharacter> activeAtatckers;
    FakeParent fakeParent;
    public void InitializeOnServer(bool leftSide)
    {
        isLeftSide = leftSide;
        InitializeOnClient();

        oneSecondWaiter = new WaitForSeconds(1);

        activeAtatckers = new HashSet<ITelvivanCharacter>();

        GameData.OnCharacterRemoved += GameData_OnCharacterRemoved;

        StartCoroutine(Lifetime());
    }
    public override void OnStopServer()
    {
        // The handler sits on a static event, so it is detached when the server stops.
        GameData.OnCharacterRemoved -= GameData_OnCharacterRemoved;
        base.OnStopServer();
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            // Written only for the initial state; OnDeserialize reads it back at the same point,
            // before the base data.
            writer.WriteBool(isLeftSide);
        }
        base.OnSerialize(writer, initialState);
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            isLeftSide = reader.ReadBool();
            InitializeOnClient();
        }
        base.OnDeserialize(reader, initialState);
    }

    private void InitializeOnClient()
    {
        anim.enabled = true;
        fakeParent = GetComponent<FakeParent>();
        fakeParent.SetParent(SeagateThink.PlayerBoat.transform, true);
        Vector3 scale = Vector3.one;
        // The right side mirrors the placement: an offset of (2, 0, 1) becomes (-2, 0, 1) and the
        // x scale flips to -1.
        if (!isLeftSide) { offset.x = -offset.x; scale.x = -scale.x; };
        fakeParent.Follow.localPosition += offset;
        transform.localScale = scale;
    }


    private IEnumerator Lifetime()
    {
        yield return new WaitForSeconds(4);
        for (int i = 1; i <= waveCount; i++)
        {
            // Only the final iteration passes true, so the BlindJohnny wave comes last.
            yield return StartCoroutine(Wave(i == waveCount));
        }

        GTFORpc();
        yield return new WaitForSeconds(4f);
        NetworkServer.Destroy(gameObject);
    }

    private bool checkWave;
    private WaitForSeconds oneSecondWaiter;
    private IEnumerator Wave(bool isLastWave)
    {
        if (isLastWave)
        {
            Vector3 pos = blindJohnnySpawnPoint.position;
            Vector3 euler = blindJohnnySpawnPoint.eulerAngles;

            BlindJohnny enemy = SpawnManager.SpawnBlindJohnny(in pos, in euler.y);
            activeAtatckers.Add(enemy);

            pos = blindJohnnySpawnPoint.position;
            HotPotato potato = SpawnManager.SpawnHotPotato(in pos);
            enemy.HotPotato = potato;

            potato.SetHolderOnServer(enemy);

            OpenGateRpc();

            // A destroyed Unity object compares equal to null, so this polls once a second until
            // the potato is gone.
            while (potato != null) { yield return oneSecondWaiter; }

            yield break;
        }

        // Sleeps until a tracked attacker's removal raises checkWave, then clears the flag and
        // rechecks the count.
        while (activeAtatckers.Count > 0)
        {
            while (!checkWave)
            {
                yield return oneSecondWaiter;
            }

            checkWave = false;
        }
    }

    private void GameData_OnCharacterRemoved(ITelvivanCharacter obj)
    {
        // Remove returns false for untracked characters, so only removals of tracked attackers
        // wake the wave loop.
        if (activeAtatckers.Remove(obj))
        {
            checkWave = true;
        }
    }
}
