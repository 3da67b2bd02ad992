/*
 * A networked arcade cabinet in which the server keeps a fixed array of player slots and clients
 * ask for one through a command. The server answers the asking client with its slot index, or -1
 * if there is none. A seated client locks its view onto that slot's look point, raises the
 * cabinet's volume and sends its input on every look update. The server stores that input only
 * when the slot belongs to the sender. Leaving works by clearing the view constraint, whose
 * handler sends the stop command, and the server also frees slots when players leave, die or fall
 * away. A second component drives a game locally from keyboard axes.
 */
using Mirror;
using System;
using System.Linq;
using UnityEngine;

public class ArcadeMachine : NetworkBehaviour, IInteractable
{
    /// <summary>
    /// Every slot loop runs to playerCount rather than the array length, so interactingPlayers must
    /// hold at least playerCount entries.
    /// </summary>
    [SerializeField, Range(1, 4)] private int playerCount = 1;
    [SerializeField] private bool startShutdown = false;
    [SerializeField] private ArcadeBase arcadeToPlay;
    [SerializeField] private Transform[] forceLookPositions;
    [SerializeField] private Optional<float> targetFov;

    [SerializeField, Space(20)] private PlayerController[] interactingPlayers;

    /// <summary>
    /// myIndex is the slot this client was given, or -1 when not seated, and IsPlaying reads it;
    /// seated actions also need responseCame, which turns true once the server's answer has
    /// arrived.
    /// </summary>
    [SerializeField] private int myIndex = -1;
    [SerializeField] private bool responseCame = false;
    /// <summary>
    /// Blocks repeated start requests until the server answers.
    /// </summary>
    private bool sentRequest = false;
    private bool IsPlaying => myIndex is not -1;

    private const float UNFOCUSED_ARCADES_VOLUME_MULTIPLIER = 0.1f;
    /// <summary>
    /// Pairs each child VolumeMultiple with the handle it returned when the unfocused multiplier
    /// was registered, so SetVolume updates that same entry later.
    /// </summary>
    private (VolumeMultiple player, int index)[] sources;

    public Vector3? ShowAt => null;

    public event Action<float> OnSoundMultiplierChanged;

    private bool hasShutdown = false;
    public bool HasShutdown
    {
        get => hasShutdown;
        set
        {
            // Only a real change runs a branch; shutting down adds a zero-volume VolumeMultiplier
            // to each source, and reopening destroys it.
            if (value != hasShutdown)
            {
                if (value)
                {
                    foreach (var item in sources)
                    {
                        item.player.gameObject.AddComponent<VolumeMultiplier>().Volume = 0;
                    }
                    // Shutting down releases the local player's view constraint when they are
                    // seated here, which in turn raises the stop request through the
                    // constraint-null handler.
                    if (responseCame && IsPlaying)
                    {
                        ForceQuit();
                    }
                    StartCoroutine(arcadeToPlay.OnShutdown());
                }
                else
                {
                    foreach (var item in sources)
                    {
                        Destroy(item.player.GetComponent<VolumeMultiplier>());
                    }
                    StartCoroutine(arcadeToPlay.OnOpen());
                }
            }
            hasShutdown = value;
        }
    }

    #region .
    public override void OnStartServer()
    {
        base.OnStartServer();

        interactingPlayers = new PlayerController[playerCount];

        for (int i = 0; i < playerCount; i++)
        {
            interactingPlayers[i] = null;
        }

        // These static subscriptions are removed in OnStopServer so that a stopped server instance
        // no longer receives player events.
        PlayerController.OnPlayerLeft += RemovePlayer;
        PlayerController.OnPlayerDied += RemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms += RemovePlayer;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        PlayerController.OnPlayerLeft -= RemovePlayer;
        PlayerController.OnPlayerDied -= RemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms -= RemovePlayer;
    }

    /// <summary>
    /// Does nothing for a player who holds no slot; when the last slot empties, the game ends on
    /// the server and clients are told NotPlaying.
    /// </summary>
    private void RemovePlayer(PlayerController ply)
    {
        var index = GetIndexViaPlayer(ply);

        if (index == -1)
        {
            return;
        }

        interactingPlayers[index] = null;

        if (GetCurrentInteractingPlayerLength() == 0)
        {
            arcadeToPlay.EndGame();
            SetGameStatusRpc(ArcadeBase.ArcadeState.NotPlaying);
        }
    }

    #endregion

    #region .

    public override void OnStartClient()
    {
        base.OnStartClient();

        myIndex = -1;

        sources =
            GetComponentsInChildren<VolumeMultiple>()
            .Select(x => 
            (
               x,
               x.RegisterVolumeSetterInstant(UNFOCUSED_ARCADES_VOLUME_MULTIPLIER)
            ))
            .ToArray();

        // Setting the backing field to the opposite value makes the property see a change, so
        // exactly one of the open or shutdown branches runs at start; for example, startShutdown
        // false leaves hasShutdown true, and setting false then runs the open branch.
        hasShutdown = !startShutdown;
        HasShutdown = startShutdown;
    }

    /// <summary>
    /// Without authority any client may call this, and Mirror fills conn with the sender.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void RequestToStartPlayingCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var ply))
        {
            return;
        }

        // With playerCount 2 and slot 0 taken, GetEmptySlotIndex gives 1; the menu starts only for
        // the first joiner, before their slot is filled.
        bool pass;
        int slotIndex;
        if (GetCurrentInteractingPlayerLength() < playerCount)
        {
            slotIndex = GetEmptySlotIndex();
            if (slotIndex != -1)
            {
                pass = true;
                if (GetCurrentInteractingPlayerLength() == 0)
                {
                    arcadeToPlay.StartMenu(interactingPlayers, playerCount);
                    SetGameStatusRpc(ArcadeBase.ArcadeState.InMenu);
                }

                interactingPlayers[slotIndex] = ply;
            }
            else
            {
                pass = false;
            }
        }
        else
        {
            pass = false;
            slotIndex = -1;
        }

        // A reply is always sent to the requester, carrying -1 on failure.
        ResponseFromRequestToPlayRpc(ply.connectionToClient, pass, slotIndex);
    }

    [Command(requiresAuthority = false)]
    public void RequestToStopPlayingCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var ply))
        {
            return;
        }

        RemovePlayer(ply);

        // The false reply leaves the client's grant branch untouched and only resets its index and
        // flags.
        ResponseFromRequestToPlayRpc(ply.connectionToClient, false, -1);
    }

    /// <summary>
    /// Input is sent every look frame, so a lost packet is replaced by the next one; the index must
    /// be in range and must belong to the sender.
    /// </summary>
    [Command(channel = Channels.Unreliable, requiresAuthority = false)]
    public void GetInputFromClientCmd(int arcadePlayerIndex, PlayerInput input, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out var ply))
        {
            return;
        }

        if (arcadePlayerIndex < 0 || arcadePlayerIndex >= playerCount || interactingPlayers[arcadePlayerIndex] != ply)
        {
            return;
        }

        arcadeToPlay.lastInputs[arcadePlayerIndex] = input;
    }

    /// <summary>
    /// Runs only on the client of conn. forceLookPositions needs one entry per slot, because it is
    /// indexed by the granted slot.
    /// </summary>
    [TargetRpc]
    public void ResponseFromRequestToPlayRpc(NetworkConnectionToClient conn, bool canPlay, int sentIndex)
    {
        responseCame = true;
        myIndex = sentIndex;
        sentRequest = false;

        if (canPlay)
        {
            SetVolume(1);

            PlayerController.PlayerClient.Value.IsArcadeConstraint = true;
            PlayerController.PlayerClient.Value.SetConstraint(forceLookPositions[myIndex], 0, 0, targetFov, false);
            PlayerController.OnPlayerClientSetConstraintNull += PlayerController_OnPlayerSetConstraintNull;
        }
    }

    /// <summary>
    /// The event fires for any player, so only the local player's release stops play; unsubscribing
    /// here keeps it to one stop per seating.
    /// </summary>
    private void PlayerController_OnPlayerSetConstraintNull(PlayerController ply)
    {
        if (ply != PlayerController.PlayerClient.Value)
        {
            return;
        }

        SetVolume(UNFOCUSED_ARCADES_VOLUME_MULTIPLIER);
        RequestToStopPlayingCmd();
        myIndex = -1;
        responseCame = false;
        PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerSetConstraintNull;
    }

    /// <summary>
    /// Listeners are told first, and then each child source's registered entry is set to mult.
    /// </summary>
    private void SetVolume(float mult)
    {
        OnSoundMultiplierChanged?.Invoke(mult);

        foreach (var item in sources)
        {
            item.player.SetVolume(item.index, mult);
        }
    }

    #endregion

    #region .

    public bool CanInteract(PlayerController player)
    {
        return !HasShutdown;
    }

    public void OnStartedLooking(PlayerController player)
    {
        if (!IsPlaying)
        {
            StaticInstance<InGameUI>.Instance.ShowInteraction(null);
        }
    }

    /// <summary>
    /// Always returns false; while seated, it streams this frame's input under the granted slot.
    /// </summary>
    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        if (responseCame && IsPlaying)
        {
            GetInputFromClientCmd(myIndex, input);
        }

        return false;
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }

    /// <summary>
    /// A seated player quits by clearing the constraint, which then sends the stop request through
    /// the handler; otherwise a single start request goes out until the answer arrives.
    /// </summary>
    public void Interact(PlayerController player)
    {
        if (responseCame && IsPlaying)
        {
            ForceQuit();
        }
        else
        {
            if (!sentRequest)
            {
                sentRequest = true;
                RequestToStartPlayingCmd();
                StaticInstance<InGameUI>.Instance.StopShowingInteraction();
            }
        }
    }

    /// <summary>
    /// Sent to all clients; the host is skipped because the server already changed its state. Only
    /// NotPlaying and InMenu are applied.
    /// </summary>
    [ClientRpc]
    private void SetGameStatusRpc(ArcadeBase.ArcadeState state)
    {
        if (!NetworkServer.active)
        {
            if (arcadeToPlay.State != state)
            {
                switch (state)
                {
                    case ArcadeBase.ArcadeState.NotPlaying:
                        arcadeToPlay.EndGame();
                        break;
                    case ArcadeBase.ArcadeState.InMenu:
                        arcadeToPlay.StartMenu(interactingPlayers, playerCount);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    #endregion

    #region .

    /// <summary>
    /// Counts the filled slots among the first playerCount.
    /// </summary>
    private int GetCurrentInteractingPlayerLength()
    {
        var appendAccumulate = 0;

        for (int i = 0; i < playerCount; i++)
        {
            if (interactingPlayers[i] != null)
            {
                appendAccumulate++;
            }
        }

        return appendAccumulate;
    }

    private int GetEmptySlotIndex()
    {
        for (int i = 0; i < playerCount; i++)
        {
            if (interactingPlayers[i] == null)
            {
                return i;
            }
        }

        return -1;
    }

    private int GetIndexViaPlayer(PlayerController ply)
    {
        for (int i = 0; i < playerCount; i++)
        {
            if (interactingPlayers[i] == ply)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Does nothing without a local player; otherwise it clears the view constraint with no look
    /// target.
    /// </summary>
    public void ForceQuit()
    {
        if (!PlayerController.PlayerClient.Enabled)
        {
            return;
        }

        PlayerController.PlayerClient.Value.SetConstraint(null, 0, 0, default, false);
    }

    #endregion
}


/// <summary>
/// Runs a game without networking, using playerCount empty slots and writing keyboard axes into one
/// input index every frame.
/// </summary>
public class ArcadeTester : MonoBehaviour
{
    [SerializeField] private ArcadeBase gameToPlayer;
    [SerializeField, Range(1,4)] private int playerCount;
    [SerializeField, Range(0,3)] private int testingPlayerIndex;
    private void Start()
    {
        gameToPlayer.StartMenu(Enumerable.Repeat<PlayerController>(null, playerCount).ToArray(), playerCount);
    }

    void Update()
    {

        var input = new PlayerInput
        {
            x = Input.GetAxisRaw("Horizontal"),
            z = Input.GetAxisRaw("Vertical")
        };

        gameToPlayer.lastInputs[testingPlayerIndex] = input;
    }

    private void OnDestroy()
    {
        // Ends the game when the tester goes away, so the game does not keep running without
        // input.
        gameToPlayer.EndGame();
    }
}
