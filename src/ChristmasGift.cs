/*
 * Server-side handler for a gift object. When its hold interaction fires, it picks one of three
 * outcomes by weight: an explosion, a random item drop, or money added to the shared world
 * balance. It broadcasts the matching effect to ready clients and then destroys the gift on the
 * network.
 */
using System;
using UnityEngine;
using Mirror;

public class ChristmasGift : NetworkBehaviour
{
    /// <summary>
    /// Static, so the count is shared by every gift in the process; GetRandomGiftType reads it to
    /// treat the first opened gift differently.
    /// </summary>
    public static int giftsOpened = 0;

    public enum GiftType
    {
        Explosion,
        RandomItem,
        Money
    }

    /// <summary>
    /// Weights follow GiftType order and sum to 1, giving a 70 percent chance of an item and 15
    /// percent each for an explosion and money.
    /// </summary>
    private static readonly float[] GIFT_BIASES = {0.15f, 0.7f, 0.15f};

    private static readonly FriendlySkinwalker.SkinwalkerItemChooseBias[] itemChooseBiases =
    {
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.7f, 1, AllItems.PlushieZorti, 0),
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.5f, 1, AllItems.RubiksCube, 0),
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.5f, 1, AllItems.Zorran, 0),
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.5f, 1, AllItems.Bounty, 0),
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.2f, 5, AllItems.BoxingGloves, 0),
        new FriendlySkinwalker.SkinwalkerItemChooseBias(0.1f, 5, AllItems.Boomerang, 0)
    };

    public override void OnStartServer()
    {
        base.OnStartServer();
        this.GetComponent<InteractHoldOnce>().OnActivate += ChristmasGift_OnActivate;
    }

    private void ChristmasGift_OnActivate()
    {
        GiftType giftType = GetRandomGiftType();

        switch (giftType)
        {
            case GiftType.Explosion:
                NetworkServer.SendToReady(new ExplosionMessage(transform.position, ExplosionType.Generic));
                break;
            case GiftType.RandomItem:
                FriendlySkinwalker.SkinwalkerItemChooseBias randomItemName = FriendlySkinwalker.GetRandomWeightedItem(itemChooseBiases);

                SpawnManager.SpawnDroppedItemWithData(transform.position, Quaternion.LookRotation(Vector3.up), new ItemData(randomItemName.AsItemData(), 64), int.MaxValue,
                    Vector3.up);

                NetworkServer.SendToReady(new Audio3DMessage(transform.position, 27, 1, UnityEngine.Random.Range(0.7f, 1.5f), 24));
                break;
            case GiftType.Money:
                // The int overload excludes the upper bound, so the amount is 10 to 49.
                int randomMoney = UnityEngine.Random.Range(10, 50);

                StaticInstanceNetworked<WorldServer>.Instance.Money += randomMoney;

                NetworkServer.SendToReady(new Audio3DMessage(transform.position, 28, 1, UnityEngine.Random.Range(0.7f, 1.4f), 24));
                break;
        }

        NetworkServer.Destroy(gameObject);
    }

    private GiftType GetRandomGiftType()
    {
        float maxGiftBias = 0;
        for (int j = 0, len = GIFT_BIASES.Length; j < len; j++)
        {
            maxGiftBias += GIFT_BIASES[j];
        }

        int min = 0;

        // To have consistency with demo
        if (giftsOpened == 0)
        {
            // Skipping index 0 means a roll that would land on Explosion falls through to
            // RandomItem, so the first gift is an item 85 percent of the time and money otherwise.
            min = 1;
        }

        giftsOpened += 1;

        float randomGift = maxGiftBias * UnityEngine.Random.value;
        float currentBias = 0;
        for (int i = 0, len = GIFT_BIASES.Length; i < len; i++)
        {
            currentBias += GIFT_BIASES[i];
            if (i >= min && randomGift <= currentBias)
            {
                return (GiftType) i;
            }
        }

        // Reached only if float rounding leaves the accumulated weights below the roll.
        return GiftType.RandomItem;
    }
}
