/*
 * Tests four small visual scene components in a fresh world, advancing time through Driver and
 * checking the results against the timing fields each test sets. A speech bubble dispenser spawns
 * a pooled bubble and steps it through its sprites. A lightning bolt raises paired flash events
 * and then plays thunder. Snow emitters are placed by shelter boxes, and scene helpers strip
 * annotations and LOD groups and expire decals.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J67_VisualUtilitiesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own fresh
        /// world.
        /// </summary>
        public J67_VisualUtilitiesTests() => TestWorld.Fresh();

        [Fact]
        public void J67_DispenserShowsEachBubbleSpriteThenRemovesIt()
        {
            GameObject prefab = Driver.Prefab("Bubble");
            // The renderer sits on a child object and is written into the bubble's "sprite" field,
            // which the test reads back after spawning to see which sprite is shown.
            var bubblePrefab = prefab.AddComponent<Bubble>().Set("sprite", TestWorld.Child(prefab, "Sprite").AddComponent<SpriteRenderer>());
            // The dispenser gets its bubble from this pool's bubblePrefab, so the spawned bubble
            // is a copy carrying the same child renderer.
            TestWorld.Scene<SpawnManager>("SpawnManager", s => s.Set("pool", new SpawnPoolScriptable { bubblePrefab = bubblePrefab }));
            Sprite hello = new Sprite(), bye = new Sprite();
            var set = new BubbleDispenser.BubbleSet { bubbles = new[] { new BubbleDispenser.BubbleDelay { stayTime = 0.5f, sprite = hello }, new BubbleDispenser.BubbleDelay { stayTime = 1f, sprite = bye } } };
            // Slot 0 is left default so that ActiveSet = 1 must pick the second set; a dispenser
            // ignoring the index would show nothing.
            var dispenser = new GameObject("Speaker").AddComponent<BubbleDispenser>().Set("bubbleSets", new[] { default, set });
            dispenser.ActiveSet = 1;
            dispenser.transform.position = new Vector3(1, 2, 3);
            // With a (2,1,1) speaker scale the test expects a (2,2,2) bubble, so the speaker's x
            // scale is applied to all three axes.
            dispenser.transform.localScale = new Vector3(2, 1, 1);

            // One press of the Alpha8 key and one frame are expected to produce exactly one bubble
            // at the speaker's position.
            Driver.Press("Alpha8");
            Driver.Step();

            Bubble bubble = Assert.Single(Object.FindObjectsByType<Bubble>(FindObjectsSortMode.None));
            var sprite = (SpriteRenderer)bubble.Get("sprite");
            Assert.Equal((new Vector3(1, 2, 3), new Vector3(2, 2, 2)), (bubble.transform.position, bubble.transform.localScale));
            Assert.Same(hello, sprite.sprite);
            // The first stayTime is 0.5 s, so after it the renderer must show the second sprite.
            Driver.RunFor(0.5f);
            Assert.Same(bye, sprite.sprite);
            // After another 1 s, making 1.5 s, the sum of both stay times, the bubble is expected
            // gone; Unity's == reports a destroyed object as null where Assert.Null would not.
            Driver.RunFor(1f);
            Assert.True(bubble == null);
        }

        [Fact]
        public void LightningFlashesEachStrikeThenThunders()
        {
            // Hosting starts the server, which NetworkServer.Spawn below needs.
            TestWorld.Host();
            var flashes = new List<string>();
            var bolt = TestWorld.Scene<LightningBolt>("LightningBolt", b => b.gameObject.AddComponent<NetworkIdentity>());
            // Equal min and max make the wait exactly 1 s and each flash 0.1 s. The strike count
            // may be 2 or 3, yet the test expects two flashes by 1.45 s. The two-second mono clip
            // at 44100 Hz lasts long enough to still be playing when checked.
            bolt.Set("minTimeBetweenLightnings", 1f).Set("maxTimeBetweenLightnings", 1f).Set("minLightningStrikes", 2).Set("maxLightningStrikes", 3)
                .Set("minLightningStickTime", 0.1f).Set("maxLightningStickTime", 0.1f).Set("soundDelay", 0.5f)
                .Set("boltClips", new AudioClipMultiple { clips = new[] { AudioClip.Create("thunder", 44100 * 2, 1, 44100, false) } });
            ((UnityEvent)bolt.Get("lightningOn")).AddListener(() => flashes.Add("on"));
            ((UnityEvent)bolt.Get("lightningOff")).AddListener(() => flashes.Add("off"));
            // The thunder source is read from the bolt's private "source" field.
            var thunder = (AudioSource)bolt.Get("source");

            NetworkServer.Spawn(bolt.gameObject);
            // After 1.45 s the flashes must have come as alternating on/off pairs and the thunder
            // must not have started; with the 0.5 s sound delay it is expected to begin before
            // 1.55 s.
            Driver.RunFor(1.45f);

            Assert.Equal(new[] { "on", "off", "on", "off" }, flashes);
            Assert.False(thunder.isPlaying);
            Driver.RunFor(0.1f);
            Assert.True(thunder.isPlaying);
        }

        [Fact]
        public void SnowEmitterFollowsThePlayerOrStaysPastTheShelter()
        {
            HostedGame game = TestWorld.Host();
            // Each call adds a limiter whose box is 10 wide and deep and 1000 high around center,
            // and returns the emitter it moves.
            Transform Limiter(Vector3 center)
            {
                var emitter = new GameObject("Snow").transform;
                TestWorld.Scene<SnowFallLimiter>("SnowFallLimiter", l => l.gameObject.AddComponent<BoxCollider>().Set("center", center).Set("size", new Vector3(10, 1000, 10)))
                    .Set("snowFallTransform", emitter);
                return emitter;
            }
            // The open box at (100,0,100) is far from the player; the sheltered one at the origin
            // is expected to hold the player.
            Transform open = Limiter(new Vector3(100, 0, 100)), sheltered = Limiter(Vector3.zero);

            Driver.RunFor(0.5f);

            Vector3 player = game.Local.Position;
            Assert.Equal(player + Vector3.up * 3f, open.position);
            // The sheltered emitter keeps the player's x and y + 3, but its z is 18: the box's +z
            // face (0 + 10 / 2) plus 13.
            Assert.Equal(new Vector3(player.x, player.y + 3f, 5f + 13f), sheltered.position);
        }

        [Fact]
        public void SceneHelpersRemoveWhatTheyShould()
        {
            var decal = new GameObject("Decal").AddComponent<DecalDestroyer>();
            decal.lifeTime = 1f;
            var annotated = new GameObject("Annotated");
            annotated.AddComponent<AnnotationLD>();
            var model = new GameObject("Model");
            // Each LOD level gets its own named child holding a MeshRenderer, so the test can
            // check later which children stay active.
            Renderer Lod(string name) => TestWorld.Child(model, name).AddComponent<MeshRenderer>();
            var lods = model.AddComponent<LODGroup>();
            lods.SetLODs(new[] { new LOD(0.5f, new[] { Lod("LOD0") }), new LOD(0.2f, new[] { Lod("LOD1") }) });
            new GameObject("Remover").AddComponent<RemoveLODs>();

            // One frame lets these helpers' start-up code run: AnnotationLD removes only itself,
            // and RemoveLODs deletes the LOD group and keeps only the LOD0 child active.
            Driver.Step();

            Assert.Null(annotated.GetComponent<AnnotationLD>());
            Assert.True(annotated != null);
            Assert.True(lods == null);
            Assert.Equal(new[] { "LOD0" }, model.transform.ChildrenActive().Select(t => t.name));
            // The decal's lifeTime is 1 s, so by now it must be destroyed.
            Driver.RunFor(1f);
            Assert.True(decal == null);
        }
    }
}
