/*
 * Drives a pirate skinwalker in a hot-potato round. While it holds the potato, it picks a random
 * targettable player, turns toward them, pushes them when close and in front, then heads for a
 * navmesh point 8 units from the target on its own side. While another entity holds the potato, it
 * keeps at least 5 units from the holder on the player boat. HandleTargetting sets TargetPlayer
 * each tick before NormalState steers by it.
 */
using System.Linq;
using DG.Tweening;
using Mirror;
using UnityEngine;

public class BlindJohnny : PirateSkinwalker
{
    protected override void NormalState(ref PlayerInput input)
    {
        base.NormalState(ref input);

        // With no holder assigned, only the base state logic runs.
        if (HotPotato.Holder == null)
            return;

        HandleTargetting();

        if (TargetPlayer != null)
        {
            if (data.isGrounded && !anims.IsEmoting)
            {
                SetTargetPosition(null);
                Vector3 dif = TargetPlayer.Position - transform.position;
                dif = dif.WithoutYAxis();

                // Adds the yaw difference to the camera input so the character turns toward the
                // target.
                input.camX += dif.CalculateYAngle() - data.yaw;
                // Needs the target inside stoppingDistance and the offset's projection on the
                // facing direction above 0.5, so targets behind are not pushed.
                if (dif.sqrMagnitude < stoppingDistance * stoppingDistance && Vector3.Dot(dif, MathUtils.Direction(data.yaw)) > 0.5f)
                {
                    PushCharacter(TargetPlayer);
                    Boat playerBoat = SeagateThink.PlayerBoat;
                    // The retreat point lies 8 units from the target toward this character,
                    // snapped onto the player boat's navmesh.
                    if (playerBoat.SamplePosition(TargetPlayer.Position + 8f * (transform.position - TargetPlayer.Position).WithoutYAxis().normalized, out Vector3 point))
                    {
                        SetTargetPosition(point);
                        return;
                    }
                    Debug.LogError("BULAMADIMMMMM!! 1");
                }
            }
        }
        else
        {
            Boat playerBoat = SeagateThink.PlayerBoat;
            if (!data.isSwimming && playerBoat == MyBoat)
            {
                Vector3 difference = (transform.position - HotPotato.Holder.Position).WithoutYAxis();
                float distance = 5f;
                // Example: 3 units from the holder gives a point 5 units from the holder along the
                // same direction, a 2-unit back-off.
                if (difference.magnitude < distance)
                {
                    if (playerBoat.SamplePosition(HotPotato.Holder.Position + distance * difference.normalized, out Vector3 point))
                    {
                        SetTargetPosition(point);
                        return;
                    }
                    Debug.LogError("BULAMADIMMMMM!! 2");
                }
            }
        }
    }

    private void HandleTargetting()
    {
        if (NoTargetting)
            return;

        // Only the current holder chases; every other entity drops its target.
        if (HotPotato.Holder != this)
        {
            TargetPlayer = null;
            return;
        }

        // Keeps a still-valid target; otherwise picks a random one, or null when no player
        // qualifies.
        if (!EntityUtils.IsTargettablePlayer(TargetPlayer, IsTargettableBySkinwalker))
            TargetPlayer = EntityUtils.TargettablePlayers(IsTargettableBySkinwalker).Randomize().FirstOrDefault();

    }

    public HotPotato HotPotato { get; set; }
    protected override void ThinkScript()
    {
    }
    protected override void UpdateScript()
    {
    }
}
