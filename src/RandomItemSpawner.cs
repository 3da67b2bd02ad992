using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

/// <summary>
/// Spreads items, mimics and money over spawnpoints; clients replay the same seeded choices to
/// parent the items the server spawns.
/// </summary>
public class RandomItemSpawner : NetworkBehaviour {
	[SerializeField]
	private RandomItemSpawnInfo baseItems;

	private int seed;
	
	private readonly Dictionary<int, (Transform parent, float scalar)> uniqueIndexes = new Dictionary<int, (Transform, float)>();
	private int currentUniqueIndex;
	private int startUniqueIndex;

	public override void OnStartServer() {
		base.OnStartServer();

		// Reserves a block of unique indexes for this spawner.
		WorldItem.LastUniqueIndex += 100;
		startUniqueIndex = currentUniqueIndex = WorldItem.LastUniqueIndex;
		
		// count + count + items.length
		WorldItem.LastUniqueIndex += baseItems.mimicsCount + baseItems.moneySpawns.Length + baseItems.itemsToSpread.Length;
		
		// Sent to clients in the initial state so their rng matches.
		seed = UnityEngine.Random.Range(-1000, 1000);

		MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(OnMapLoaded);
	}

	private void Awake() {
		SpawnManager.OnRandomItemSpawned_C += OnItemSpawned;
	}

	private void OnDestroy() {
		MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(OnMapLoaded);
		SpawnManager.OnRandomItemSpawned_C -= OnItemSpawned;
	}

	/// <summary>
	/// Items can arrive before or after the client computes their spot; this handles the "after"
	/// case.
	/// </summary>
	private void OnItemSpawned(IHasFakeParent item, int uniqueIndex) {
		if (!uniqueIndexes.Remove(uniqueIndex, out (Transform parent, float scalar) data)) {
			return;
		}
		
		SpawnManager.SpawnedButDoesntHaveParents.Remove(uniqueIndex);

		item.FakeParent.localScale *= data.scalar;
		item.FakeParent.SetParent(data.parent, false);
	}

	private void OnMapLoaded() => TryUtils.InvokeIn(this, .5f, () => {
		// give client some time to fully initialize itself
		
		// server and clients shouldn't see any difference at all!
		SpawnItems(new System.Random(seed));
	});

	private void SpawnItems(System.Random rnd) {
		List<Transform> allSpawnpoints = baseItems.itemSpawnpointsParent.ChildrenActive().ToList();

		// Counts scale with chaos values, so a run can spawn more than the listed entries.
		var count1 = baseItems.itemsToSpread.Length * WorldServer.ChaosValue_1u_3u;
		var count2 = baseItems.mimicsCount * WorldServer.ChaosValue_1u_2u;
		var count3 = baseItems.moneySpawns.Length * WorldServer.ChaosValue_1u_2u;
		
		for (var x = 0; x < count1 + count2 + count3; x++) {
			// first items, then spiders, then money
			bool spawnSpider = x >= count1;
			bool spawnMoney = x >= count1 + count2;
			
			Transform chosenOne = null;
			bool refilled = false;
			while (chosenOne == null) {
				// When spawnpoints run out the list is refilled, so points can be reused.
				if (allSpawnpoints.Count == 0) {
					// Every point left after a refill is an exhausted group, so nothing more can be placed.
					if (refilled) {
						return;
					}
					refilled = true;
					// we run out better change this spawn logic!...
					allSpawnpoints.AddRange(baseItems.itemSpawnpointsParent.ChildrenActive());
					Debug.LogWarning("gereginden fazla item spawn edecegiz!");
				}
				
				int idx = rnd.Next(allSpawnpoints.Count);
				if (allSpawnpoints[idx].TryGetComponent(out IItemSpawnPoint sp)) {
					// A grouped spawnpoint hands out its own children; it is dropped from the list
					// once empty.
					chosenOne = sp.GetChild(rnd);
					if (chosenOne == null) {
						allSpawnpoints.RemoveAt(idx);
					}
				} else {
					chosenOne = allSpawnpoints[idx];
					allSpawnpoints.RemoveAt(idx);
				}
			}
			
			var fakeParentTarget = chosenOne.GetComponentInParent<ISetFakeParent>(true);
			// int.MaxValue marks an item with no fake parent.
			var uniqueIndex = int.MaxValue;
			
			// if there is no fake parent, we don't want to affect current index at all since it will cause difference between
			// the server and clients
			if (fakeParentTarget != null) {
				currentUniqueIndex++;
				uniqueIndex = currentUniqueIndex;

				// Client case where the item already arrived: parent it now instead of waiting for
				// the spawn event.
				if (!NetworkServer.active && SpawnManager.SpawnedButDoesntHaveParents.Remove(currentUniqueIndex, out IHasFakeParent target)) {
					Debug.Log("sonunda bu da bir boka yaradi!!!");
					target.FakeParent.localScale *= fakeParentTarget.Scalar;
					target.FakeParent.SetParent(chosenOne, false);
					continue;
				}

				uniqueIndexes.Add(currentUniqueIndex, (chosenOne, fakeParentTarget.Scalar));
			}

			if (NetworkServer.active) {
				// server spawns them all!
				if (spawnMoney) {
					SpawnManager.SpawnDroppedMoney(chosenOne.position, chosenOne.rotation, baseItems.moneySpawns[(x - count1 - count2) % baseItems.moneySpawns.Length], uniqueIndex);
					continue;
				}
				
				// Spider picks use UnityEngine.Random, not rnd, so they run only on the server and
				// leave the shared sequence unchanged.
				int idx = spawnSpider ? UnityEngine.Random.Range(0, baseItems.itemsToSpread.Length) : x % baseItems.itemsToSpread.Length;
				ItemData data = new ItemData((byte) baseItems.itemsToSpread[idx].item, baseItems.itemsToSpread[idx].data);
				
				if (spawnSpider) {
					SpawnManager.SpawnSpiderMimic(chosenOne.position, chosenOne.rotation, data, uniqueIndex);
				} else {
					SpawnManager.SpawnDroppedItem(chosenOne.position, chosenOne.rotation, data, uniqueIndex);	
				}
			}
		}
	}

	public override void OnSerialize(NetworkWriter writer, bool initialState) {
		if (initialState) {
			// for the ones that connected later, who really cares about information since they don't
			// know about other people
			writer.Write(seed);

			// Clients start counting from the same index, so their indexes match the server's.
			writer.Write(startUniqueIndex);
		}
		
		base.OnSerialize(writer, initialState);
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		if (initialState) {
			// all the clients share the same seed so our job is easier (we know the positions without server)
			var rng = new System.Random(reader.ReadInt());

			startUniqueIndex = currentUniqueIndex = reader.ReadInt();
			Debug.Log($"{transform.name} isimli {startUniqueIndex} indexli baslar!");
			
			// Clients run the same spawn pass at once instead of after the map-load delay.
			SpawnItems(rng);
		}
		
		base.OnDeserialize(reader, initialState);
	}
}
