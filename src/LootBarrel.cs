/*
 * Server-side barrel that breaks on any damage or boomerang hit. Break runs once, guarded by
 * IsDead: it drops one item chosen by weighted random from the shuffled list of current player
 * needs, or logs an error if that list is empty, and then destroys the networked object.
 */
using Mirror;
using System.Linq;
using UnityEngine;

public class LootBarrel : NetworkBehaviour, IDamagable, IBoomerangable
{
	public int Health => 1;
	public bool IsDead { get; private set; }
	
	public bool TakeDamageOnServer(in DamageContext context)
	{
		return Break();
	}
	public bool Break()
	{
		// A second hit after breaking returns false and drops nothing.
		if (IsDead)
			return false;

		IsDead = true;
		
		var bias = SeagateThink.ST.WhatThePlayersNeedRightNow().Randomize().ToArray();
		if (bias.Length > 0)
		{
			FriendlySkinwalker.SkinwalkerItemChooseBias chosen = FriendlySkinwalker.GetRandomWeightedItem(bias);
			SpawnManager.SpawnDroppedItem(transform.position, Random.rotation, chosen.AsItemData(), int.MaxValue);
		}
		else
		{
			Debug.LogError("SPAWN EDECEK BIR SEY YOK KNK...");
		}
		
		NetworkServer.Destroy(gameObject);
		return true;
	}

	public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
	{
		return Break();
	}
}
