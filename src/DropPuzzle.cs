/*
 * Networked drop puzzle that activates once the required items lie inside a box. Each item spawned
 * inside the box triggers a full physics check of the box contents, and the first success raises
 * OnActivate and stops listening, so the puzzle stays active for good.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class DropPuzzle : NetworkBehaviour, IActivator
{
    [SerializeField]
    private BoxCollider checkBox;

    [SerializeField]
    private AllItems[] itemsRequired;

    public bool IsActivated { get; private set; }

    public event Action OnActivate;

    private void Awake()
    {
        //tedbir olarak sadece 1 kez çalışması için sadece activate çalışınca event'in subscriptionından çıktık.
        //böyle istemedigimiz durumlarda basit manuel unsbscription yapt.
        SpawnManager.OnItemSpawned_C += OnItemSpawned;
    }

    void OnDestroy()
    {
        SpawnManager.OnItemSpawned_C -= OnItemSpawned;
    }

    /// <summary>
    /// Runs for every spawned item, so the bounds check below skips work for spawns elsewhere in
    /// the level.
    /// </summary>
    private void OnItemSpawned(ItemOnGround item, int uniqueIndex)
    {
        if (IsActivated)
        {
            return;
        }

        if (!IsInBounds(item.transform.position))
        {
            return;
        }

        // A spawn inside the box rechecks everything, since earlier items may already complete the
        // set.
        IsActivated = ShouldActivate();

        if (IsActivated)
        {
            OnActivate?.Invoke();
            SpawnManager.OnItemSpawned_C -= OnItemSpawned;
        }
    }

    public bool IsInBounds(Vector3 pos)
    {
        return checkBox.bounds.Contains(pos);
    }

    public bool ShouldActivate()
    {
        List<DroppedItem> spawnedDroppedItems = new List<DroppedItem>();

        // Uses the world bounds with no rotation, so a rotated checkBox is tested as its
        // axis-aligned bounding volume; trigger colliders are included.
        foreach (Collider collider in Physics.OverlapBox(checkBox.bounds.center, checkBox.bounds.extents, Quaternion.identity, LayerManager.HitLayer, QueryTriggerInteraction.Collide))
        {
            // A parent lookup, so an item with several colliders can be added more than once.
            var droppedItem = collider.GetComponentInParent<DroppedItem>();

            if (droppedItem != null)
            {
                spawnedDroppedItems.Add(droppedItem);
            }
        }

        // Each required entry takes one matching item out of the list, so duplicates need that
        // many items: required [A, A] with one A present fails on the second entry. An empty
        // requirement list returns true.
        for (int i = 0; i < itemsRequired.Length; i++)
        {
            bool found = false;
            for (int j = spawnedDroppedItems.Count - 1; j >= 0; j--)
            {
                if (spawnedDroppedItems[j].Is(itemsRequired[i]))
                {
                    found = true;
                    spawnedDroppedItems.RemoveAt(j);
                    break;
                }
            }

            if (!found)
            {
                return false;
            }
        }
        return true;
    }
}
