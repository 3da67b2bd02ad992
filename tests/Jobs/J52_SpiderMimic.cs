/*
 * Tests the SpiderMimic, which spawns disguised as a flashlight item. The constructor sets the
 * language keys and gives the flashlight details with a 2x spider scale and a mesh. It marks the
 * interaction hint as already received and collects every noise heard. It then pools and spawns
 * one mimic 3 units out on z. Prompt reads the interaction text the UI shows. One test looks at
 * the mimic and touches it; the theory runs into it at two speeds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J52_SpiderMimicTests
    {
        readonly HostedGame game;
        readonly List<EnemyHearableSoundData> noises = new List<EnemyHearableSoundData>();
        readonly SpiderMimic mimic;

        public J52_SpiderMimicTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            game.Local.data.noclip = true; // (no ground under the player)
            TestWorld.Language("interact_collect", "interact_dontcollect", "item_Flashlight");
            ItemScriptable flashlight = GameData.FindItem((byte)AllItems.Flashlight);
            flashlight.itemName = "item_Flashlight";
            flashlight.details = new Object3DDetailsScriptable { spiderScaleMultiplier = 2f, mesh = new Mesh() };
            TestWorld.Set(InGameUI.Instance, "hasReceivedInteractionHint", true);
            WorldServer.OnSoundHeard += noises.Add;

            GameObject prefab = Driver.Prefab("SpiderMimic");
            prefab.AddComponent<Mirror.NetworkIdentity>();
            prefab.AddComponent<FakeParent>();
            prefab.AddComponent<AudioSource>();
            var spider = TestWorld.Fill(prefab.AddComponent<SpiderMimic>(), 2);
            TestWorld.Set(spider, "canBeKickedCollider", prefab.AddComponent<BoxCollider>());
            EnemyScene.Pool(spider);
            mimic = SpawnManager.SpawnSpiderMimic(new Vector3(0f, 0f, 3f), Quaternion.identity, new ItemData((byte)AllItems.Flashlight, 0));
        }

        string Prompt => ((TMPro.TMP_Text)TestWorld.Get(InGameUI.Instance, "interactionText")).text;

        [Fact]
        public void J52_LookingWarnsAndATouchRevealsAndGrowsTheSpiderAtASanityCost()
        {
            var found = new List<SpiderMimic>();
            SpiderMimic.OnMimicFound_C += found.Add;
            float sanity = game.Local.Syncer.Sanity;
            var body = ((Animator)TestWorld.Get(mimic, "anim")).transform;
            Assert.Equal(Vector3.zero, body.localScale);

            // The interaction calls LookUpdate every frame the player looks at it.
            mimic.OnStartedLooking(game.Local);
            // Over 48 frames of looking, the prompt reads interact_collect until 0.7 s have built
            // up, then interact_dontcollect. The 1e-4 margin puts a frame that lands on 0.7
            // despite float error on the warning side. Looking alone makes no noise.
            for (int i = 0; i < 48; i++)
            {
                mimic.LookUpdate(default, false, false, default);
                Driver.Step();
                Assert.Equal(Time.deltaTime * (i + 1) < 0.7f - 1e-4f ? "interact_collect" : "interact_dontcollect", Prompt);
            }
            Assert.Equal(0, noises.Count);

            Assert.True(mimic.CanInteract(game.Local));
            // The touch costs 20 sanity and adds 10 paranoia. It raises OnMimicFound_C with this
            // mimic and makes one noise of frequency 0.2, after which it can no longer be
            // interacted with.
            mimic.Interact(game.Local);
            Assert.Equal(sanity - 20f, game.Local.Syncer.Sanity);
            Assert.Equal(10f, game.Local.Syncer.Paranoia);
            Assert.Equal(new[] { mimic }, found);
            Assert.Equal(0.2f, Assert.Single(noises).frequency);
            Assert.False(mimic.CanInteract(game.Local));

            // Touched once only.
            mimic.Call("RequestTouchCmd", game.Local.connectionToClient);
            // A second touch request through the command leaves sanity unchanged.
            Assert.Equal(sanity - 20f, game.Local.Syncer.Sanity);

            // 1.6 s later the body has grown from zero scale to the 2x multiplier and is walking.
            Driver.RunFor(1.6f);
            Assert.Equal(Vector3.one * 2f, body.localScale);
            Assert.True(((Animator)TestWorld.Get(mimic, "anim")).GetCurrentAnimatorStateInfo(0).IsName("Walk"));
        }

        [Theory]
        [InlineData(4f, true)]
        [InlineData(2f, false)]
        public void OnlyAFastCharacterKicksItAway(float speed, bool kicked)
        {
            Vector3 start = mimic.transform.position;
            // Walking into it at speed 4 along z pushes it more than 0.3 units further along z
            // within five steps. At speed 2 it stays put.
            game.Local.data.velocityXZ = new Vector3(0f, 0f, speed);
            Driver.Send(mimic.gameObject, "OnTriggerEnter", game.Local.GetComponent<CharacterController>());
            Driver.Step(5);
            Assert.Equal(kicked, mimic.transform.position.z > start.z + 0.3f);
            // Nothing stops its flight here: it falls out of the world and is removed.
            Driver.RunFor(5f);
            Assert.Equal(kicked, mimic == null);
        }
    }
}
