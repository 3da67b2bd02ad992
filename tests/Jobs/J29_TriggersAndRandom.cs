/*
 * Tests for a networked trigger and for a synced random picker. The trigger test runs for both
 * values of its everybody-alive flag. It expects one activation on entry, no repeat while the
 * trigger stays active (even after another occupant dies), and deactivation once no living player
 * is left inside. The random test serialises the server's initial state into a second, unspawned
 * picker, standing in for a joining client. That copy must pick nothing until activated, and its
 * picks must then match the server's.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J29_TriggersAndRandomTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestWorld.Fresh resets shared state
        /// before each one.
        /// </summary>
        public J29_TriggersAndRandomTests() => TestWorld.Fresh();

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J29_Trigger_ActivatesOnEntry_DeactivatesWhenNobodyTargettableIsInside(bool everybody)
        {
            HostedGame game = TestWorld.Host();
            PlayerController me = game.Local;
            var go = InteractableWorld.Net("Trigger");
            go.SetActive(false);
            var trigger = go.AddComponent<Trigger>();
            trigger.Set("activateWhenEverybodyAliveIsInside", everybody);
            trigger.OnEnteredServer = new UnityEvent<PlayerController>();
            trigger.OnExitedServer = new UnityEvent<PlayerController>();
            go.SetActive(true);
            NetworkServer.Spawn(go);
            int activations = 0;
            trigger.OnActivate += () => activations++;
            var body = me.GetComponent<CharacterController>();

            Driver.Send(go, "OnTriggerEnter", body);
            Assert.True(trigger.IsActivated);
            Driver.Send(go, "OnTriggerEnter", body);
            Assert.Equal(1, activations);
            // A second player inside dies: the trigger stays active and is not activated again.
            PlayerController guest = game.Join(2, "Guest");
            EnemyScene.OnMap();
            Driver.RunFor(2.1f);
            Driver.Send(go, "OnTriggerEnter", guest.GetComponent<CharacterController>());
            // 500 damage at multiplier 1 is enough that the next frame reports the guest dead, yet
            // the trigger must stay active with no second activation.
            guest.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 });
            Driver.Step();
            Assert.True(guest.IsDead);
            Assert.True(trigger.IsActivated);
            Assert.Equal(1, activations);
            // With the guest dead and the host gone, no living player is inside, so the trigger
            // deactivates for both flag values.
            Driver.Send(go, "OnTriggerExit", body);
            Assert.False(trigger.IsActivated);
        }

        [Fact]
        public void J29_RandomSynced_PicksFromASeed_AJoinerGetsTheSamePick_ActivateGivesTheNext()
        {
            // Builds an inactive picker over five child items and records every index it reports
            // through selectedCombinationIndex into picks.
            RandomTransform Make(out System.Collections.Generic.List<int> picks)
            {
                var go = InteractableWorld.Net("Random");
                go.SetActive(false);
                var random = go.AddComponent<RandomTransform>();
                var list = new System.Collections.Generic.List<int>();
                var items = new Transform[5];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = go.Child("Item" + i).transform;
                }
                var byIndex = new UnityEvent<int>();
                byIndex.AddListener(list.Add);
                random.Set("items", items).Set("selectedCombination", new UnityEvent<Transform>()).Set("selectedCombinationIndex", byIndex);
                go.SetActive(true);
                picks = list;
                return random;
            }
            InteractableWorld.StartServer();
            RandomTransform server = Make(out var serverPicks);
            NetworkServer.Spawn(server.gameObject);
            server.Activate();
            server.Activate();
            // Three indices: one from the picker starting up, plus one for each of the two
            // Activate calls.
            Assert.Equal(3, serverPicks.Count);

            // What a joiner's client gets in the object's initial state.
            RandomTransform joiner = Make(out var joinerPicks);
            joiner.Set("invokeInStart", false);
            var writer = new NetworkWriter();
            // Passing true asks for the full initial-state snapshot, the same payload Mirror sends
            // when the object spawns on a new client.
            server.OnSerialize(writer, true);
            joiner.OnDeserialize(new NetworkReader(writer.ToArray()), true);
            Assert.Empty(joinerPicks);
            joiner.Activate();
            joiner.Activate();
            // The joiner's two picks equal the server's second and third, so the state it received
            // continues the server's sequence from after the start-up pick.
            Assert.Equal(serverPicks.GetRange(1, 2), joinerPicks);
        }
    }
}
