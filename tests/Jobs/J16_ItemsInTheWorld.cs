/*
 * Checks items that live in the world of a hosted game. This covers spawning and picking up
 * dropped items, and the pickup handshake in which the server grants an item and only the granted
 * player's confirm removes it. It also covers money piles, items placed in the map or spread over
 * random spawn points, the trigger that overrides where items drop, and the initial network
 * serialization of a dropped item. The constructor hosts a game, registers items, the spawner and
 * sounds, and records every sound heard in noises. Tests can then check which sounds a pickup
 * raised or that a refused one raised none.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J16_ItemsInTheWorldTests
    {
        readonly HostedGame game;
        readonly SpawnPoolScriptable pool;
        /// <summary>
        /// Filled through WorldServer.OnSoundHeard; tests expect FREQ_ITEM_PICKUP after a pickup
        /// and an empty list after refused ones.
        /// </summary>
        readonly List<EnemyHearableSoundData> noises = new List<EnemyHearableSoundData>();

        public J16_ItemsInTheWorldTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            ItemWorld.RegisterItems();
            pool = ItemWorld.Spawner();
            ItemWorld.Sounds();
            WorldServer.OnSoundHeard += noises.Add;
        }

        [Fact]
        public void J16_GroundItem_ShowsItsPreviewAndIsPickedUpIntoTheInventory()
        {
            var spawned = new List<int>();
            var picked = new List<ItemOnGround>();
            // The static client events record the spawn index and the picked item, so the test can
            // match them against what it spawned.
            SpawnManager.OnItemSpawned_C += (item, index) => spawned.Add(index);
            SpawnManager.OnItemPicked_C += (ply, item) => picked.Add(item);

            // Spawns an airhorn with data 3 under unique index 7; the spawned event is expected to
            // report that 7 back.
            DroppedItem item = SpawnManager.SpawnDroppedItem(new Vector3(1f, 0f, 2f), Quaternion.identity, new ItemData((byte)AllItems.Airhorn, 3), 7);
            Assert.Equal(new[] { 7 }, spawned);
            var preview = item.GetComponentInChildren<MeshFilter>();
            Assert.Same(GameData.FindItem((byte)AllItems.Airhorn).details.mesh, preview.mesh);
            Assert.True(item.CanInteract(game.Local));

            // Interact starts the pickup, and one Step lets it finish. After that the item is in
            // the inventory with its data, the pick event has fired, the inventory lock is
            // released and the object is destroyed (Unity's == null).
            item.Interact(game.Local);
            Driver.Step();

            Assert.True(game.Local.Inventory.Contains(AllItems.Airhorn, out int slot));
            Assert.Equal(3, game.Local.Inventory.GetSlot(slot).data);
            Assert.Equal(new ItemOnGround[] { item }, picked);
            Assert.Contains(noises, n => n.frequency == WorldServer.FREQ_ITEM_PICKUP);
            Assert.False(game.Local.Interaction.IsInventoryLocked);
            Assert.True(item == null);
        }

        [Fact]
        public void PickupIsRefusedWhenFullOrTakenAndOnlyTheGrantedPickerConfirms()
        {
            PlayerController other = game.Join(76561198000000002, "Other");
            DroppedItem item = SpawnManager.SpawnDroppedItem(Vector3.zero, Quaternion.identity, new ItemData((byte)AllItems.Saw, 0));

            // Order matters: a confirm sent before anyone picks the item does nothing. The server
            // then grants it to the other player, so the local player can no longer interact and
            // its Interact neither locks the inventory nor takes the item.
            item.IGotTheItemYouCanDestroyItNowCmd(0);
            Assert.True(item.PickupOnServer(other));
            Assert.False(item.CanInteract(game.Local));
            item.Interact(game.Local);
            Assert.False(game.Local.Interaction.IsInventoryLocked);
            // A confirm without the granted player's connection is ignored: the item survives and
            // no pickup sound is raised.
            item.IGotTheItemYouCanDestroyItNowCmd(0);
            Assert.True(item != null);
            Assert.Empty(noises);

            // Only the confirm carrying the other player's connection destroys the item and leaves
            // the saw in that player's inventory alone.
            item.IGotTheItemYouCanDestroyItNowCmd(0, other.connectionToClient);
            Driver.Step();
            Assert.True(item == null);
            Assert.True(other.Inventory.Contains(AllItems.Saw));
            Assert.False(game.Local.Inventory.Contains(AllItems.Saw));

            TestWorld.Language("ingame_inventoryfull");
            DroppedItem guitar = SpawnManager.SpawnDroppedItem(Vector3.zero, Quaternion.identity, new ItemData((byte)AllItems.Guitar, 0));
            // Four added cubes leave no room, so the guitar pickup is refused with the
            // inventory-full text, the lock is released and the guitar stays in the world.
            for (int i = 0; i < 4; i++)
            {
                game.Local.Inventory.AddItem((byte)AllItems.RubiksCube);
            }
            guitar.Interact(game.Local);
            Driver.Step();
            Assert.Equal("ingame_inventoryfull", ItemWorld.InfoText);
            Assert.False(game.Local.Interaction.IsInventoryLocked);
            Assert.True(guitar != null);
        }

        [Fact]
        public void MoneyPile_MeshByAmountHoldTimeByChaosAndCollectAddsTheMoney()
        {
            // A ready remote client lets the test read the Audio3DMessage sent when the pile is
            // collected.
            var remote = new RemoteClient(5);
            remote.connection.isReady = true;
            var world = ItemWorld.World();
            // Chaos at 1 sets the hold time; at this value the pile asks for a 1 second hold.
            WorldServer.ChaosValueNormalized = 1f;

            DroppedMoney money = SpawnManager.SpawnDroppedMoney(Vector3.one, Quaternion.identity, 10);
            // An amount of 10 is expected to select the fourth entry of moneyMeshes.
            Assert.Same(((Mesh[])TestWorld.Get(money, "moneyMeshes"))[3], money.GetComponent<MeshFilter>().sharedMesh);
            Assert.Equal(1f, money.GetComponent<InteractHoldOnce>().HoldFor);

            // Activate collects the pile directly. After a Step the world money has risen by 10,
            // the remote client has received exactly one Audio3DMessage with index 28, and the
            // pile is destroyed.
            money.Activate();
            Driver.Step();

            Assert.Equal(10, world.Money);
            Assert.Equal(28, remote.Received<Audio3DMessage>().Single().index);
            Assert.True(money == null);
        }

        [Fact]
        public void PlacedAndRandomlySpreadItemsSpawnAfterTheMapLoads()
        {
            // A WorldItem under a shelf is expected to be replaced by a DroppedItem that keeps its
            // type, data and the shelf as its followed parent.
            var shelf = new GameObject("Shelf");
            var placed = TestWorld.Child(shelf, "Placed").AddComponent<WorldItem>();
            placed.itemType = AllItems.Violin;
            placed.itemData = 2;
            TestWorld.Set(placed, "uniqueIndex", 3);

            WorldServer.ChaosValueNormalized = 1f;
            var points = new GameObject("Points");
            for (int i = 0; i < 3; i++)
            {
                // Three loose points plus GroupPoint inside the group give the four spawn points
                // the comment below counts.
                TestWorld.Child(points, "Point" + i);
            }
            var group = TestWorld.Child(points, "Group").AddComponent<RandomItemSpawnParent>();
            // The group is its own parent and scales what spawns at its point by itemScalar 2,
            // which the last assert reads from the fake parent's scale.
            TestWorld.Set(group, "parent", group.transform);
            TestWorld.Set(group, "itemScalar", 2f);
            TestWorld.Child(group.gameObject, "GroupPoint");
            var spawner = new GameObject("Spawner");
            spawner.AddComponent<NetworkIdentity>();
            // The spawner needs a NetworkIdentity to be spawned on the server. Its baseItems
            // spread a snowball with data 1, a bounty and one money amount of 5.
            TestWorld.Set(spawner.AddComponent<RandomItemSpawner>(), "baseItems", new RandomItemSpawnInfo
            {
                itemSpawnpointsParent = points.transform,
                itemsToSpread = new[] { new ItemSpreadItem { item = AllItems.Snowball, data = 1 }, new ItemSpreadItem { item = AllItems.Bounty } },
                moneySpawns = new[] { 5 },
            });
            NetworkServer.Spawn(spawner);
            // Runs 0.6 seconds so the spawning has taken place before the asserts.
            Driver.RunFor(0.6f);

            // The placed WorldItem itself is destroyed once its DroppedItem exists.
            Assert.True(placed == null);
            var items = Object.FindObjectsByType<DroppedItem>(FindObjectsSortMode.None);
            var violin = items.Single(i => i.Is(AllItems.Violin));
            Assert.Equal(2, violin.Data.itemData.data);
            Assert.Same(shelf.transform, violin.FakeParent.Follow.parent);
            // 2 items x 3 and 1 money pile x 2 at chaos 1: more than the 4 points, which are refilled.
            Assert.Equal(6, items.Count(i => i.Is(AllItems.Snowball) || i.Is(AllItems.Bounty)));
            Assert.Equal(2, Object.FindObjectsByType<DroppedMoney>(FindObjectsSortMode.None).Length);
            // Exactly one item or money pile sits at GroupPoint, searched across both kinds
            // through IHasFakeParent.
            var grouped = items.Cast<IHasFakeParent>().Concat(Object.FindObjectsByType<DroppedMoney>(FindObjectsSortMode.None))
                .Single(i => i.FakeParent.Follow.parent != null && i.FakeParent.Follow.parent.name == "GroupPoint");
            Assert.Equal(2f, grouped.FakeParent.localScale.x);
        }

        [Fact]
        public void DropPositionTriggerSetsTheForcedDropPositionWhileInside()
        {
            var go = new GameObject("DropHere");
            // The object stays inactive while its fields are wired, then is activated and spawned,
            // so the component starts with trigger and forcePosition already set.
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var drop = go.AddComponent<ForceDropItemPositionChangeTrigger>();
            TestWorld.Set(drop, "trigger", go.AddComponent<Trigger>());
            var point = TestWorld.Child(go, "Point").transform;
            point.position = new Vector3(3f, 4f, 5f);
            TestWorld.Set(drop, "forcePosition", point);
            go.SetActive(true);
            NetworkServer.Spawn(go);

            // The trigger messages are sent by hand with the local player's CharacterController:
            // entering sets forceItemDropPosition to the point, and leaving clears it to null.
            Driver.Send(go, "OnTriggerEnter", game.Local.GetComponent<CharacterController>());
            Assert.Equal(point.position, game.Local.forceItemDropPosition);
            Driver.Send(go, "OnTriggerExit", game.Local.GetComponent<CharacterController>());
            Assert.Null(game.Local.forceItemDropPosition);
        }

        [Fact]
        public void InitialStateCarriesExtraDataByBit64BeforeItemType()
        {
            // A boomerang with data 64, unique index 9 and a forward direction; its initial
            // serialization is read back into a fresh prefab instance.
            var item = SpawnManager.SpawnDroppedItemWithData(Vector3.zero, Quaternion.identity, new ItemData((byte)AllItems.Boomerang, 64), 9, Vector3.forward);
            var writer = new NetworkWriter();
            item.OnSerialize(writer, true);

            var copy = Object.Instantiate(pool.droppedItemPrefab);
            // Deserializing with initialState true must restore the unique index and item data
            // without adding a Boomerang component, and set the velocity to 4 times the given
            // direction.
            copy.OnDeserialize(new NetworkReader(writer.ToArraySegment()), true);

            Assert.Equal(9, copy.Data.uniqueIndex);
            Assert.Equal(item.Data.itemData, copy.Data.itemData);
            Assert.Null(copy.GetComponent<Boomerang>());
            Assert.Equal(4f * Vector3.forward, copy.GetComponent<Rigidbody>().velocity);
        }
    }
}
