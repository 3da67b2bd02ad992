/*
 * Trigger zone that adds itself to the local player's Slowers collection while that player is
 * inside and removes itself on exit. It exposes a speed multiplier and a jump-blocking flag.
 */
using System;
using UnityEngine;

public class PlayerSlower : MonoBehaviour, IPlayerSlower
{
    [SerializeField] private float speedMultiplier;
    [SerializeField] private bool preventJumping;

    public float SpeedMultiplier => speedMultiplier;
    public bool PreventJumping => preventJumping;

    private void OnTriggerEnter(Collider other)
    {
        var player = other.GetComponent<PlayerController>();
        // Only the locally owned player is tracked; colliders of other players are ignored here.
        if (player == null || !player.IsMine)
            return;
        
        player.Slowers.Add(this);
    }

    private void OnTriggerExit(Collider other)
    {
        var player = other.GetComponent<PlayerController>();
        if (player == null || !player.IsMine)
            return;
        
        player.Slowers.Remove(this);
    }

    private void OnDisable()
    {
        // Removing itself on disable means a zone switched off while the player is inside stops
        // counting. The call goes through TryUtils.Try because a local player may not exist at
        // that moment.
        void Action() => PlayerController.PlayerClient.Value.Slowers.Remove(this);

        TryUtils.Try(Action);
    }
}
