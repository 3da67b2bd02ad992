/*
 * When activated on the server, either kills every player or tells all clients the map is
 * finished. In the second case each client records the scene as finished in its save, and the host
 * also ends the game.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameFinisher : NetworkBehaviour, IActivatable
{
    public static event Action<string> OnMapComplete;

    [field: SerializeField]
    public bool KillEverybody
    {
        get;
        set;
    }

    public void Activate()
    {
        // Clients ignore activation, so only the server decides the outcome.
        if(!base.isServer)
        {
            return;
        }

        if(KillEverybody)
        {
            // Deals 500 silent damage to each player, and this branch returns without finishing
            // the map.
            DamageContext damage = new()
            {
                position = transform.position,
                normal = Vector3.up,
                damage = 500,
                damageType = DamageType.Silent,
                deathType = DeathType.Silent,
                force = 0f,
                backroomsDeMultiplier = 1f
            };

            foreach(PlayerController player in PlayerController.AllPlayers)
            {
                player.TakeDamageOnServer(damage);
            }

            return;
        }

        FinishGameRpc();
    }

    [ClientRpc]
    private void FinishGameRpc()
    {
        // Every client, host included, saves the finished scene name locally. Only the server
        // instance ends the game.
        string scene = SceneManager.GetActiveScene().name;

        SaveSocket.CurrentSave.finishedMaps.Add(scene);

        SaveSocket.SaveFinishedMapsOnly();

        OnMapComplete?.Invoke(scene);

        if (isServer)
        {
            MultiplayerNetworkManager.EndGame(false);
        }
    }
}
