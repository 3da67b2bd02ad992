/*
 * Shows as many objects from the players array as there are counted players, never fewer than
 * minPlayers, and recounts when a player joins, dies, leaves, falls to the backrooms or respawns,
 * and when a map loads.
 */
using System.Linq;
using UnityEngine;

public class AmountOfPlayers : MonoBehaviour
{
    [SerializeField] MassActivation[] players;
    [SerializeField] int minPlayers = 1;

    private void Awake()
    {
        PlayerController.OnPlayerJoined += UpdateCount;
        PlayerController.OnPlayerDied += UpdateCount;
        PlayerController.OnPlayerLeft += UpdateCount;
        PlayerController.OnPlayerFallenToBackrooms += UpdateCount;

        PlayerController.OnPlayerRespawned += UpdateCount;

        MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(OnMapLoaded);
    }

    void OnDestroy()
    {
        PlayerController.OnPlayerJoined -= UpdateCount;
        PlayerController.OnPlayerDied -= UpdateCount;
        PlayerController.OnPlayerLeft -= UpdateCount;
        PlayerController.OnPlayerFallenToBackrooms -= UpdateCount;

        PlayerController.OnPlayerRespawned -= UpdateCount;

        MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(OnMapLoaded);
    }

    void OnMapLoaded() => UpdateCount(null);

    /// <summary>
    /// Matches events whose handlers take an extra bool; the count ignores both arguments.
    /// </summary>
    void UpdateCount(PlayerController a, bool _2) => UpdateCount(a);

    void UpdateCount(PlayerController a)
    {
        // Example: two counted players, minPlayers 1 and four entries turn on entries 0 and 1 and
        // turn off 2 and 3; with zero players entry 0 stays on.
        var amountOfPlayers = Mathf.Max(EntityUtils.TargettablePlayers(m => !m.IsNotTargettableFlags(PlayerController.IgnoreNotTargettable.InCutscene)).Count(), minPlayers);

        for (int i = 0, m = players.Length; i < m; i++)
        {
            players[i].SetActive(i < amountOfPlayers);
        }
    }

    public void SwitchWithFirstPlayer(int index)
    {
        (players[0], players[index]) = (players[index], players[0]);
        UpdateCount(null);
    }
}
