/*
 * Works out what the players lack, as bias entries for skinwalker item choice. Fuel need counts
 * gas cans carried by targettable players and gas cans lying inside the player boat's box. It then
 * converts them to fuel on top of the boat's reserve. Sanity need comes from the average sanity of
 * targettable players. Each shortage yields one entry whose first value is 1 minus the fraction
 * held.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public partial class SeagateThink
{
    public IEnumerable<FriendlySkinwalker.SkinwalkerItemChooseBias> WhatThePlayersNeedRightNow()
    {
        // 1. get those fules \(mlm)/

        float fuelHasTotal = GetFuelHasTotal();
        if (fuelHasTotal < PlayerBoat.FuelReserveMax)
        {
            // With 30 fuel and a maximum of 100 the fraction is 0.3, so the bias is 0.7; no entry
            // appears once the total reaches the maximum.
            float needFuel = fuelHasTotal / PlayerBoat.FuelReserveMax;
            yield return new FriendlySkinwalker.SkinwalkerItemChooseBias(1 - needFuel, 1, AllItems.GasCan);
        }

        // 2.Get the sanity stuff
        float overallSanity = 0;
        int playerCount = 0;
        foreach (var player in EntityUtils.TargettablePlayers(null))
        {
            overallSanity += player.Syncer.Sanity;
            playerCount++;
        }
        if (playerCount > 0)
        {
            overallSanity /= playerCount;
            // Sanity is treated as 0 to 100: players at 40 and 80 average 60, giving 0.6 and a
            // bias of 0.4. With no players, no entry appears.
            overallSanity /= 100f;
            if (overallSanity < 1f)
            {
                yield return new FriendlySkinwalker.SkinwalkerItemChooseBias(1 - overallSanity, 1, AllItems.RubiksCube);
            }
        }
    }

    public float GetFuelHasTotal()
    {
        // count player gas
        // count boat's gas
        int totalFuelCount = 0;
        foreach (var player in EntityUtils.TargettablePlayers(null))
        {
            totalFuelCount += player.Inventory.Count(AllItems.GasCan);
        }

        Debug.Log($"ustunuzde {totalFuelCount} tane benzin var");

        Collider boatCol = PlayerBoat.Collider;
        Bounds boatBounds = boatCol.bounds;
        int count;
        {

            // Get the boat's size and orientation
            Vector3 boxCenter = boatBounds.center;
            Vector3 boxHalfSize = boatBounds.extents;
            Quaternion boxRotation = Quaternion.identity;
            // Non-box colliders use the axis-aligned world bounds; a box collider gives an
            // oriented box that matches its rotation and scale.
            if (boatCol is BoxCollider box)
            {
                boxCenter = box.transform.TransformPoint(box.center);
                boxHalfSize = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
                boxRotation = box.transform.rotation;
            }

            // Overlapping things in the boat's box
            count = Physics.OverlapBoxNonAlloc(boxCenter, boxHalfSize, colsCachedForCasCounting, boxRotation, LayerManager.GroundLayer);
            for (int i = 0; i < count; i++)
            {
                if (colsCachedForCasCounting[i].CompareTag(ItemOnGround.ItemTag.Value))
                {
                    var item = colsCachedForCasCounting[i].GetComponentInParent<ItemOnGround>();
                    if (item != null && item.Is(AllItems.GasCan))
                    {
                        totalFuelCount += 1;
                    }
                }
            }
        }
        Debug.Log($"gemide + oyuncularda toplamda {totalFuelCount} tane benzin var");

        // A reserve of 10 with 3 cans and 20 per can gives 10 + 60 = 70.
        return PlayerBoat.FuelReserve + (totalFuelCount * PlayerBoat.FuelReserveFillPerGas);
    }

}
