/*
 * Tests consumable items: the Telvivan plushie, which brings a dead player back, a sanity drink,
 * the Rubik's cube and the raki. The constructor fills the plushie prefab and registers the
 * "ingame_sane" text, so a refusal can be read back from ItemWorld.InfoText. Hold hands an item
 * and puts it in slot 0. Use is one Fire1 press followed by one frame. Kill deals 150 damage on
 * the server and asserts that it was applied.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J25_ConsumablesTests
    {
        readonly HostedGame game;
        PlayerController Local => game.Local;

        public J25_ConsumablesTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
            TestWorld.Fill(UsedItemWorld.Pool.plushieTelvivanPrefab, 0);
            TestWorld.Language("ingame_sane");
        }

        static void Kill(PlayerController p) =>
            Assert.True(p.TakeDamageOnServer(new DamageContext { damage = 150, force = 1f, normal = Vector3.up, backroomsDeMultiplier = 1f }));

        static void Use()
        {
            Driver.Press("Fire1");
            Driver.Step();
        }

        T Hold<T>(AllItems item) where T : HandItem
        {
            var hand = ItemWorld.Hand<T>(Local, item);
            Local.Inventory.AddItem(0, (byte)item);
            Driver.Step();
            return hand;
        }

        [Fact]
        public void J25_APlushieBringsBackWhoDiedFirstAndCallsOffTheEnd()
        {
            PlayerController first = game.Join(2, "first");
            Driver.RunFor(2f);
            Hold<PlushieZortiItem>(AllItems.PlushieZorti);
            Use();
            Assert.False(Local.Inventory.Contains(AllItems.PlushieZorti));
            // Using the plushie takes it from the inventory and places one PlushieTelvivan; the
            // revived player appears at its spot.
            var plushie = UsedItemWorld.Only<PlushieTelvivan>();
            Vector3 at = plushie.transform.position;
            float used = Time.time;

            Kill(Local);
            // Local dies 1 s before first, so Local is the first death and the one brought back.
            Driver.RunFor(1f);
            Kill(first);
            // Waits up to 300 frames for the local player to be alive again.
            Assert.True(Driver.RunUntil(() => !Local.IsDead, 300));
            // The revival comes 5.5 s after the plushie was used, checked to one decimal.
            Assert.Equal(5.5f, Time.time - used, 1);
            Assert.InRange((Local.transform.position - at).magnitude, 0f, .2f);
            Assert.True(first.IsDead);
            // A static count of players revived by the plushie.
            Assert.Equal(1, PlushieTelvivan.peopleSpawnedWithPlushie);

            // The end that every death began is called off; the plushie goes 5 s later.
            Driver.RunFor(2f);
            Assert.False(MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn);
            Assert.True(first.IsDead);
            Driver.RunFor(3.1f);
            Assert.True(plushie == null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Plushie_CancelsWithNobodyDeadOrPastThePointOfNoReturn(bool endReached)
        {
            PlayerController other = game.Join(2, "other");
            Driver.RunFor(2f);
            Hold<PlushieZortiItem>(AllItems.PlushieZorti);
            Use();
            var plushie = UsedItemWorld.Only<PlushieTelvivan>();
            if (endReached)
            {
                Kill(other);
                Kill(Local);
            }
            Driver.RunFor(5.6f);
            // With nobody dead, nothing ends. With both players dead, the end point is reached and
            // the deaths stand.
            Assert.Equal(endReached, MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn);
            Assert.Equal(endReached, other.IsDead);
            // In neither case is anyone brought back.
            Assert.Equal(0, PlushieTelvivan.peopleSpawnedWithPlushie);
            if (!endReached)
            {
                Driver.RunFor(5f);
                // With nobody dead, the plushie is still removed 5 s later.
                Assert.True(plushie == null);
            }
        }

        [Fact]
        public void SanityItems_RefuseASaneHolder()
        {
            var drink = Hold<SanityConsumableItem>(AllItems.YeniRaki);
            TestWorld.Set(drink, "sanityAdd", 30f);
            Local.Syncer.Sanity = 100f;
            Use();
            // At sanity 100 the use is refused: the text shows and the drink stays in the
            // inventory.
            Assert.Equal("ingame_sane", ItemWorld.InfoText);
            Assert.True(Local.Inventory.Contains(AllItems.YeniRaki));

            Local.Syncer.Sanity = 50f;
            Driver.Step();
            Use();
            // 50 + 30 = 80, and the drink is used up.
            Assert.Equal(80f, Local.Syncer.Sanity);
            Assert.False(Local.Inventory.Contains(AllItems.YeniRaki));
        }

        [Fact]
        public void RubiksCube_StepsOncePerSecondUpToFiveAndRefusesAt92()
        {
            Hold<RubiksCubeItem>(AllItems.RubiksCube);
            Local.Syncer.Sanity = 0f;
            // The second press in each pass comes within the same second and adds no step. After
            // pass n, the slot's data is n and sanity is 20 x n, so pass 4 gives 4 and 80.
            for (int step = 1; step <= 4; step++)
            {
                Use();
                Use();
                Assert.Equal(step, Local.Inventory.GetSlot(0).data);
                Assert.Equal(20f * step, Local.Syncer.Sanity);
                Driver.RunFor(1f);
            }
            Local.Syncer.Sanity = 92f;
            // At sanity 92 the fifth step is refused and the slot's data stays at 4.
            Use();
            Assert.Equal(4, Local.Inventory.GetSlot(0).data);
            Assert.Equal("ingame_sane", ItemWorld.InfoText);

            // The last step gives 50; the solved cube gives nothing more.
            Driver.RunFor(1f);
            Local.Syncer.Sanity = 0f;
            Use();
            Assert.Equal(5, Local.Inventory.GetSlot(0).data);
            Assert.Equal(50f, Local.Syncer.Sanity);
            Driver.RunFor(1f);
            Use();
            // Once solved at step 5, a press a second later changes neither the data nor the
            // sanity.
            Assert.Equal(5, Local.Inventory.GetSlot(0).data);
            Assert.Equal(50f, Local.Syncer.Sanity);
        }

        [Fact]
        public void Raki_AddsDrunknessWhileHeldDown()
        {
            Hold<YeniRakiItem>(AllItems.YeniRaki);
            Driver.Hold("Fire1", true);
            Driver.RunFor(1f);
            Driver.Hold("Fire1", false);
            // Holding for one second gives about 0.3 drunkness.
            Assert.Equal(.3f, Local.Syncer.Drunkness, 1);
        }
    }
}
