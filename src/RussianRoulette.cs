/*
 * Runs a networked Russian roulette game on the server and mirrors its animation, gun and camera
 * state on clients through RPCs. Seats are ForceLook constraints, and occupying one runs a seat
 * RPC for that character. Once two seats are filled, the server picks a bullet position, hands the
 * gun to seat 0 and begins turns. Each turn is a Decide (aim at self or the next seat) followed by
 * a Shoot: real players send these as commands from F1 to F3, and other characters run a coroutine
 * with random delays. A live round damages its target, and two seconds later every seat is
 * force-emptied.
 */
using DG.Tweening;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

public class RussianRoulette : NetworkBehaviour
{
    /// <summary>
    /// Custom skinwalker behaviour that forces a look at one seat, passing that seat's constraint
    /// position and yaw to the base behaviour.
    /// </summary>
    public class ComeAndPlay : SkinwalkerUseForceLook
    {
        public ComeAndPlay(SkinwalkerBase skinwalker, ForceLook forceLook) : base(skinwalker, forceLook, forceLook.ConstraintTransform.position, forceLook.ConstraintTransform.eulerAngles.y)
        {

        }
    }

    public Vector3? ShowAt => null;

    /// <summary>
    /// Chamber size; together with maxPlayers it bounds the random bullet position picked in
    /// StartGame.
    /// </summary>
    [SerializeField] int bulletPerChamber = 6;
    /// <summary>
    /// Number of seats that turns rotate through; the turn advances with (turnIndex + 1) %
    /// maxPlayers, so with 2 seats, seat 1 passes back to seat 0.
    /// </summary>
    [SerializeField] int maxPlayers = 2;
    /// <summary>
    /// Seat constraints indexed by seat; the spawned skinwalker is sent to seat 1, so at least two
    /// entries are needed.
    /// </summary>
    [SerializeField] ForceLook[] constraints;
    [SerializeField] FakeParent gunFakeParent;
    [SerializeField] Transform gunRestTransform;
    [SerializeField] Transform tpsCameraFollow;
    [SerializeField] Vector3 gunHandOffsetPos = new Vector3(-0.0744f, 0.1817f, 0.1129f);
    [SerializeField] Vector3 gunHandOffsetRot = new Vector3(350.50577f, 240.05003f, 225.31801f);

    /// <summary>
    /// Trigger pulls made so far this game; the pull whose index equals bulletIsAt fires.
    /// </summary>
    [SerializeField, ShowOnly] int currentBulletIndex;
    [SerializeField, ShowOnly] int bulletIsAt;
    [SerializeField, ShowOnly] int turnIndex;
    /// <summary>
    /// Seat whose hand holds the gun on this client, or -1 while the gun rests; it is set one
    /// second after TakeGunRpc.
    /// </summary>
    int gunIsAtTheHandOf = -1;
    /// <summary>
    /// Choice from the latest accepted Decide, read by Shoot to pick both the target and who moves
    /// next.
    /// </summary>
    bool lastSelectedSelf;
    /// <summary>
    /// Set on the server in StartGame and on clients by StartGameRpc; it gates the keys in Update
    /// and prevents a second StartGame.
    /// </summary>
    bool gameHasBegun;

    static readonly int HASH_ANIM_TAKEGUN = Animator.StringToHash("TakeGun"),
        HASH_ANIM_IDLE = Animator.StringToHash("Idle"),
        HASH_ANIM_OTHERSHOOT = Animator.StringToHash("OtherShoot"),
        HASH_ANIM_OTHERSHOOT_SUCCESS = Animator.StringToHash("OtherShootSuccess"),
        HASH_ANIM_OTHERSHOOT_FAIL = Animator.StringToHash("OtherShootFail"),
        HASH_ANIM_SELFSHOOT = Animator.StringToHash("SelfShoot"),
        HASH_ANIM_SELFSHOOT_FAIL = Animator.StringToHash("SelfShootFail");

    public override void OnStartServer()
    {
        base.OnStartServer();

        for (int i = 0, length = constraints.Length; i < length; i++)
        {
            // Each listener needs its own copy of the seat index, because the lambdas would
            // otherwise all see the shared loop variable's final value.
            var copied = i;
            constraints[i].OnStartedOccupiedServer.AddListener(OnStartedPlaying);
            constraints[i].OnStoppedOccupiedServer.AddListener(() =>
            {
                OnStoppedPlaying(copied);
            });
        }

        // One second after the server starts, a brainless skinwalker is spawned three units along
        // +Z with a long lifetime and no targetting, then sent to seat 1 with ComeAndPlay as its
        // custom behaviour.
        this.InvokeIn(1f, () =>
        {
            var position = transform.position + new Vector3(0f, 0f, 3f);
            SkinwalkerBrainless skinwalker = SpawnManager.SpawnSkinwalkerBrainless(in position, 0f);
            skinwalker.SetLifetime(9999f);
            skinwalker.ChangeState(SkinwalkerBase.SkinwalkerState.Normal);
            skinwalker.SetTargetPosition(constraints[1].ConstraintTransform.position);
            skinwalker.NoTargetting = true;
            skinwalker.UsesCustomBehaviour = true;
            skinwalker.SetCustomBehaviour(new ComeAndPlay(skinwalker, constraints[1]));
        });
    }

    public void OnStartedPlaying(ITelvivanCharacter character)
    {
        // Occupiers not found in any seat are ignored.
        if (!IsPlaying(character, out int seatIndex))
            return;

        StartPlayingRpc(character, seatIndex);
        // The game starts when the second seat fills, and only once until it ends.
        if (GetPlayersPlaying() >= 2 && !gameHasBegun)
            StartGame();
    }

    void OnStoppedPlaying(int index)
    {
        // The occupier may already be null here; StopPlayingRpc still returns the gun before it
        // checks for that.
        StopPlayingRpc(constraints[index].OccupierServer, index);
    }

    /// <summary>
    /// On every client the seated character stops emoting and idles; only its owner also shows its
    /// model and switches to the third-person camera parented to tpsCameraFollow.
    /// </summary>
    [ClientRpc]
    void StartPlayingRpc(ITelvivanCharacter character, int seatIndex)
    {
        character.Anims.StopEmoting();
        character.Anims.PlayAnimation(HASH_ANIM_IDLE, 0.1f);

        if (character.IsMine)
        {
            PlayerController ply = (PlayerController)character;
            ply.SetPlayerModelVisible(true);

            InGameUI.Instance.SetIsSpectating(false);
            TPSCamera.Instance.IsCameraActive = true;
            TPSCamera.Instance.SetLook(character.Data.pitch, character.Data.yaw);
            TPSCamera.Instance.transform.position = tpsCameraFollow.position;

            TPSCamera.Instance.fakeParent.SetParent(tpsCameraFollow, false);
        }
    }

    /// <summary>
    /// Returns the gun to its rest point if this seat held it, then hides the model and restores
    /// the normal camera for the local owner if that owner is alive.
    /// </summary>
    [ClientRpc]
    void StopPlayingRpc(ITelvivanCharacter character, int seatIndex)
    {
        if (gunIsAtTheHandOf == seatIndex)
        {
            gunFakeParent.SetParent(gunRestTransform, true);
            gunIsAtTheHandOf = -1;
        }

        if (character == null)
            return;

        if (character.IsMine && !character.IsDead)
        {
            PlayerController ply = (PlayerController)character;
            ply.SetPlayerModelVisible(false);

            TPSCamera.Instance.IsCameraActive = false;
            ply.ReturnToNormalCamera();
        }

        character.Anims.PlayIdleAnimation();
    }

    /// <summary>
    /// Seat 0 always takes the gun first. Random.Range with ints excludes the upper bound, so with
    /// maxPlayers 2 and bulletPerChamber 6 the bullet sits at index 2 to 5 and the first two pulls
    /// always miss.
    /// </summary>
    void StartGame()
    {
        gameHasBegun = true;
        turnIndex = 0;
        currentBulletIndex = 0;
        TakeGunRpc(constraints[turnIndex].OccupierServer, turnIndex);
        bulletIsAt = UnityEngine.Random.Range(maxPlayers, bulletPerChamber);
        StartGameRpc();

        DecideForCharacter(constraints[turnIndex].OccupierServer);
    }

    /// <summary>
    /// Real players drive their turn through commands, so only other characters get the coroutine.
    /// </summary>
    void DecideForCharacter(ITelvivanCharacter character)
    {
        if (character.IsRealPlayer)
            return;

        StartCoroutine(DecideForCharacterRoutine(character));
    }

    /// <summary>
    /// Waits a random 1.5 to 4 seconds between tries until Decide accepts a coin-flip choice, then
    /// retries Shoot the same way. A rejected call, such as when fewer than two seats are filled,
    /// just waits again.
    /// </summary>
    IEnumerator DecideForCharacterRoutine(ITelvivanCharacter character)
    {
        do
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 4f));
        }
        while (!Decide(character, UnityEngine.Random.value > 0.5f));

        do
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 4f));
        }
        while (!Shoot(character));
    }

    [ClientRpc]
    void StartGameRpc() => gameHasBegun = true;
    [ClientRpc]
    void EndGameRpc() => gameHasBegun = false;

    /// <summary>
    /// Any client with a running game sends F1 (aim at self), F2 (aim at the next seat) or F3
    /// (shoot) as commands; the server then checks whether it is the sender's turn.
    /// </summary>
    void Update()
    {
        if (gameHasBegun)
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                DecideCmd(true);
            }
            else if (Input.GetKeyDown(KeyCode.F2))
            {
                DecideCmd(false);
            }
            else if (Input.GetKeyDown(KeyCode.F3))
            {
                ShootCmd();
            }
        }
    }

    /// <summary>
    /// Accepts a choice only from the seated character whose turn it is while two seats are filled,
    /// stores it and plays the matching aim animation. A false result lets the AI coroutine retry.
    /// </summary>
    bool Decide(ITelvivanCharacter decider, bool self)
    {
        if (!IsPlaying(decider, out int seatIndex))
            return false;
        if (turnIndex != seatIndex)
        {
            Debug.LogError("tur sende degil oc");
            return false;
        }
        if (GetPlayersPlaying() < 2)
            return false;

        lastSelectedSelf = self;

        PlayAnimationRpc(constraints[turnIndex].OccupierServer, self ? HASH_ANIM_SELFSHOOT : HASH_ANIM_OTHERSHOOT);
        
        return true;
    }

    /// <summary>
    /// Any client may call this; the connection is resolved to its player, and calls from
    /// connections without one are dropped.
    /// </summary>
    [Command(requiresAuthority = false)]
    void DecideCmd(bool self, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
            return;
        Decide(ply, self);
    }

    [Command(requiresAuthority = false)]
    void ShootCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
            return;
        Shoot(ply);
    }

    /// <summary>
    /// Applies the same turn checks as Decide, then compares the pull count with the bullet
    /// position.
    /// </summary>
    bool Shoot(ITelvivanCharacter shooter)
    {
        if (!IsPlaying(shooter, out int seatIndex))
            return false;
        if (turnIndex != seatIndex)
        {
            Debug.LogError("tur sende degil oc");
            return false;
        }
        if (GetPlayersPlaying() < 2)
            return false;

        if (bulletIsAt == currentBulletIndex)
        {
            // Aiming at self hits the shooter; otherwise the next seat is hit, so the player on
            // turn 1 of 2 hits seat 0.
            ITelvivanCharacter shotTo = lastSelectedSelf ? constraints[turnIndex].OccupierServer : constraints[(turnIndex + 1) % maxPlayers].OccupierServer;
            if (!lastSelectedSelf)
                PlayAnimationRpc(constraints[turnIndex].OccupierServer, HASH_ANIM_OTHERSHOOT_SUCCESS);

            // The hit point keeps the gun's horizontal position, with its height set to half the
            // sum of the target's head height and position y.
            shotTo.TakeDamageOnServer(new DamageContext()
            {
                backroomsDeMultiplier = 1f,
                position = MathUtils.AsOfY(gunFakeParent.transform.position, (shotTo.DefaultHeadHeight.y + shotTo.Position.y) * 0.5f),
                damageType = DamageType.Explotano,
                damage = 100,
                force = 4f,
                normal = gunFakeParent.transform.forward,
                deathType = DeathType.Explotano
            });

            // After two seconds every seat is force-emptied and the game is marked over on the
            // server and on clients.
            this.InvokeIn(2f, () =>
            {
                foreach (var con in constraints)
                    con.ForceStopOccupying(con.OccupierServer);
                gameHasBegun = false;
                EndGameRpc();
            });
        }
        else
        {
            // A miss advances the chamber, bringing the next pull one step closer to the bullet.
            currentBulletIndex++;
            
            if (lastSelectedSelf) // tekrar kendi
            {
                // An empty self-shot keeps the turn, so the same seat decides again.
                PlayAnimationRpc(constraints[turnIndex].OccupierServer, HASH_ANIM_SELFSHOOT_FAIL);
                DecideForCharacter(constraints[turnIndex].OccupierServer);
            }
            else // siradaki
            {
                PlayAnimationRpc(constraints[turnIndex].OccupierServer, HASH_ANIM_OTHERSHOOT_FAIL);

                // Kept because turnIndex advances before the delayed callbacks run, and those
                // callbacks still need the seat that just fired.
                int oldTurnIndex = turnIndex;

                turnIndex = (turnIndex + 1) % maxPlayers;
                // After about 1.08 seconds the gun passes to the new turn holder and its AI, if
                // any, starts; one second later the previous shooter returns to idle.
                this.InvokeIn(1.0833334f, () =>
                {
                    this.InvokeIn(1f, () =>
                    {
                        PlayAnimationRpc(constraints[oldTurnIndex].OccupierServer, HASH_ANIM_IDLE);
                    });

                    TakeGunRpc(constraints[turnIndex].OccupierServer, turnIndex);

                    DecideForCharacter(constraints[turnIndex].OccupierServer);
                });
            }
        }

        return true;
    }

    [ClientRpc]
    void PlayAnimationRpc(ITelvivanCharacter character, int hash)
    {
        // Disables the character's rig, then crossfades to the given clip over 0.2 seconds.
        character.Anims.DisableTotalRig();
        character.Anims.PlayAnimation(hash, 0.2f);
    }

    [ClientRpc]
    void TakeGunRpc(ITelvivanCharacter character, int playerIndex)
    {
        character.Anims.DisableTotalRig();
        character.Anims.PlayAnimation(HASH_ANIM_TAKEGUN, 0.2f);

        this.InvokeIn(1f, () =>
        {
            gunIsAtTheHandOf = playerIndex;
            gunFakeParent.SetParent(character.Anims.RightHandTransform, true);
            gunFakeParent.Follow.SetLocalPositionAndRotation(gunHandOffsetPos, Quaternion.Euler(gunHandOffsetRot));
        });
    }

    /// <summary>
    /// Linear search over seats by server-side occupier; seatIndex is -1 when the character is not
    /// seated.
    /// </summary>
    public bool IsPlaying(ITelvivanCharacter character, out int seatIndex)
    {
        for (int i = 0, length = constraints.Length; i < length; i++)
        {
            if (constraints[i].OccupierServer == character)
            {
                seatIndex = i;
                return true;
            }
        }

        seatIndex = -1;
        return false;
    }

    /// <summary>
    /// Counts the seats that have a non-null server occupier.
    /// </summary>
    public int GetPlayersPlaying()
    {
        int count = 0;

        for (int i = 0, length = constraints.Length; i < length; i++)
        {
            if (constraints[i].OccupierServer == null)
                continue;
            count++;
        }

        return count;
    }
}
