/*
 * Asset that holds the prefabs for spawned objects, grouped under inspector headers into networked
 * prefabs and prefabs used only on the client. The thrown projectile array is labelled by
 * ProjectileType, so each entry lines up with one enum value.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Adds an entry to the editor's Create menu so these assets can be made there.
/// </summary>
[CreateAssetMenu(menuName = "Telvivan/New Spawn Pool")]
public class SpawnPoolScriptable : ScriptableObject
{
    [Header("Networked")]
    public DroppedItem droppedItemPrefab;
    public SpiderMimic spiderMimicPrefab;
    [LabeledArray(typeof(ProjectileType), false)]
    public ProjectileInAir[] thrownProjectiles;
    public WebInAir thrownWebPrefab;
    public Dexter dexterPrefab;
    public PlushieTelvivan plushieTelvivanPrefab;
    public Osmis osmisPrefab;
    public FriendlySkinwalker skinwalkerPrefab;
    public SkinwalkerBrainless skinwalkerBrainlessPrefab;
    public DroppedMoney droppedMoneyPrefab;
    public NaberMudurCharger mudurChargerPrefab;
    public Zoomie zoomiePrefab;
    public FlyingZoomie zoomieFlyingPrefab;
    public ZoomieBalloon zoomieBalloonPrefab;
    public YozgatSeller yozgatSellerPrefab;
    public Mi miPrefab;
    public ChristmasGift christmasGiftPrefab;
    public Badboat badboatPrefab;
    public HotPotato hotPotatoPrefab;
    public BlindJohnny blindJohnnyPrefab;
    [Space]
    [Header("Client-Side")]
    public Rigidbody telvivanCharacterHeadPrefab;
    public Transform ratPrefab;
    public Bubble bubblePrefab;
}
