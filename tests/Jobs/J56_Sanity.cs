using UnityEngine;
using Xunit;

namespace Tests
{
    public class J56_SanityTests
    {
        readonly HostedGame game;

        public J56_SanityTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            game.Local.data.noclip = true; // (no ground under the player)
            game.Local.Syncer.Sanity = 60f;
            TestWorld.Set(InGameUI.Instance, "insanitySprites", new[] { new Sprite() });
        }

        static SanityInteractions Effects(float interval = 1f)
        {
            var none = new AnimationCurve(new Keyframe(0f, 0f));
            return T11b.Make<SanityInteractions>("SanityInteractions", s =>
            {
                TestWorld.Set(s, "ragdoll", Driver.Prefab("Ragdoll"));
                foreach (string effect in new[] { "ragdoll", "randomUI" })
                {
                    TestWorld.Set(s, effect + "MinInterval", interval);
                    TestWorld.Set(s, effect + "MaxInterval", interval);
                }
                foreach (string curve in new[] { "silhouette", "randomNoise", "randomEye", "manSlender" })
                {
                    TestWorld.Set(s, curve + "FrequencyOverSanity", none);
                }
                TestWorld.Set(s, "disappearanceChanceOverSanity", none);
            });
        }

        static GameObject Ragdoll(SanityInteractions s) => (GameObject)TestWorld.Get(s, "currentRagdoll");

        [Fact]
        public void J56_TicksShowTheInsanityShaderAFakeRagdollBesideThePlayerAndAHudScare()
        {
            T11b.OnMap();
            var effects = Effects();
            Driver.RunFor(1.1f);
            Assert.Equal(0.12f, Shader.GetGlobalFloat(Shader.PropertyToID("_Insanity")), 4);
            GameObject body = Ragdoll(effects);
            Vector3 fromHead = body.transform.position - game.Local.HeadHeight(0.5f);
            Assert.Equal(3.75f, fromHead.magnitude, 3);
            Assert.True(Vector3.Dot(fromHead, game.Local.Forward) <= 0.01f);
            Assert.Same(((Sprite[])TestWorld.Get(InGameUI.Instance, "insanitySprites"))[0], ((UnityEngine.UI.Image)TestWorld.Get(InGameUI.Instance, "insanityImage")).sprite);

            // A curve at zero removes that effect.
            TestWorld.Set(effects, "ragdollFrequencyOverSanity", new AnimationCurve(new Keyframe(0f, 0f)));
            Driver.RunFor(0.5f);
            Assert.True(body == null);
        }

        [Theory]
        [InlineData("untargettable", true)]
        [InlineData("small", false)]
        public void LeavingPlayClearsEverythingAndResetsTimers_SmallClearsButKeepsThem(string state, bool reset)
        {
            T11b.OnMap();
            var effects = Effects(2f);
            Driver.RunFor(1.1f);
            Assert.Null(Ragdoll(effects));
            Driver.RunFor(1f);
            GameObject body = Ragdoll(effects);
            Assert.NotNull(body);
            TestWorld.Set(effects, "ragdollTimer", 1.5f);

            if (state == "small")
            {
                game.Local.data.isSmall = true;
            }
            else
            {
                game.Local.InCutscene = true;
            }
            Driver.RunFor(0.5f);
            Assert.True(body == null);
            Assert.Equal(reset ? 0f : 1.5f, TestWorld.Get(effects, "ragdollTimer"));
        }

        [Fact]
        public void NoEffectsInTheLobby()
        {
            var effects = Effects();
            Driver.RunFor(3f);
            Assert.False(effects.enabled);
            Assert.Null(Ragdoll(effects));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ManSlenderLookedAtCostsParanoiaThenStaredAtCostsSanity(bool stare)
        {
            T11b.OnMap();
            game.Local.Syncer.Sanity = 60f;
            Transform view = game.Local.Cam.transform;
            view.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            GameObject prefab = Driver.Prefab("ManSlender");
            TestWorld.Fill(prefab.AddComponent<ManSlender>(), 0);
            var man = Object.Instantiate(prefab, new Vector3(0f, 0f, 20f), Quaternion.identity).GetComponent<ManSlender>();
            float paranoia = game.Local.Syncer.Paranoia;
            ((IManSlender)man).Initialize();
            Assert.Equal(paranoia + 6f, game.Local.Syncer.Paranoia);
            Driver.RunFor(0.5f);
            if (!stare)
            {
                view.rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            Driver.RunFor(2f);
            Assert.Equal(stare ? 30f : 60f, game.Local.Syncer.Sanity);
            Assert.Equal(stare, man == null);
        }

        [Fact]
        public void FirstSightCostsSanityOncePerPlayer()
        {
            T11b.OnMap();
            game.Local.Syncer.Sanity = 60f;
            var sight = T11b.Make<GetInsaneOnFirstSeenServerSided>("Sight");
            ((Transform)TestWorld.Get(sight, "track")).position = new Vector3(0f, 0f, 10f);
            game.Local.Cam.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            Driver.RunFor(0.4f);
            Assert.Equal(60f, game.Local.Syncer.Sanity);
            Driver.RunFor(0.2f);
            Assert.Equal(45f, game.Local.Syncer.Sanity);
            Driver.RunFor(2f);
            Assert.Equal(45f, game.Local.Syncer.Sanity);
        }

        [Fact]
        public void VanishingPropHidesWhenLookedAwayAndScaresOnTheSecondLook()
        {
            T11b.OnMap();
            game.Local.Syncer.Sanity = 60f;
            Transform view = game.Local.Cam.transform;
            view.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            var prop = T11b.Make<DestroyWhenNotLooking>("Prop", d =>
            {
                TestWorld.Set(d, "sanityLossWhenFirstSeen", 5f);
                TestWorld.Set(d, "sanityLossWhenItsNotThereAnymore", 10f);
                d.transform.position = new Vector3(0f, 0f, 10f);
            });
            var look = prop.gameObject.AddComponent<MeshRenderer>();
            Driver.RunFor(1.2f);
            Assert.Equal(55f, game.Local.Syncer.Sanity);

            view.rotation = Quaternion.Euler(0f, 180f, 0f);
            Driver.Step(2);
            Assert.False(look.enabled);
            view.rotation = Quaternion.identity;
            Driver.Step(2);
            Assert.Equal(45f, game.Local.Syncer.Sanity);
            Assert.True(prop == null);
        }
    }
}
