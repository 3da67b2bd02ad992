/*
 * Covers the sanity effects of a hosted game: the insanity shader, fake ragdolls and HUD scares
 * from SanityInteractions, random noises, peeking silhouettes, eyes, staring figures, first-sight
 * sanity losses, the vanishing prop, the boat-only heads timer and the jumpscare. The constructor
 * gives the host noclip, 60 sanity and a single HUD sprite. Effects builds a SanityInteractions
 * whose ragdoll and random-UI intervals are fixed, with every other effect curve at 0, so each
 * test switches on only what it checks. Most tests call EnemyScene.OnMap first;
 * NoEffectsInTheLobby leaves it out.
 */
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
            // With one sprite, the HUD scare can only show that sprite.
            TestWorld.Set(InGameUI.Instance, "insanitySprites", new[] { new Sprite() });
        }

        static SanityInteractions Effects(float interval = 1f)
        {
            // A single key at 0 makes the curve evaluate to 0 at any sanity, which switches the
            // effect off.
            var none = new AnimationCurve(new Keyframe(0f, 0f));
            return EnemyScene.Make<SanityInteractions>("SanityInteractions", s =>
            {
                TestWorld.Set(s, "ragdoll", Driver.Prefab("Ragdoll"));
                // Minimum and maximum are set equal, so ragdoll and random-UI events come at exact
                // times.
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
            EnemyScene.OnMap();
            var effects = Effects();
            Driver.RunFor(1.1f);
            // The global _Insanity shader value at 60 sanity is 0.12, to 4 decimals.
            Assert.Equal(0.12f, Shader.GetGlobalFloat(Shader.PropertyToID("_Insanity")), 4);
            GameObject body = Ragdoll(effects);
            Vector3 fromHead = body.transform.position - game.Local.HeadHeight(0.5f);
            // The ragdoll lies 3.75 units from the player's head, and the dot product of at most
            // 0.01 shows it is not in front of the view.
            Assert.Equal(3.75f, fromHead.magnitude, 3);
            Assert.True(Vector3.Dot(fromHead, game.Local.Forward) <= 0.01f);
            Assert.Same(((Sprite[])TestWorld.Get(InGameUI.Instance, "insanitySprites"))[0], ((UnityEngine.UI.Image)TestWorld.Get(InGameUI.Instance, "insanityImage")).sprite);

            // A curve at zero removes that effect.
            TestWorld.Set(effects, "ragdollFrequencyOverSanity", new AnimationCurve(new Keyframe(0f, 0f)));
            // Within 0.5 s of its curve reaching zero, the existing ragdoll is removed.
            Driver.RunFor(0.5f);
            Assert.True(body == null);
        }

        [Theory]
        [InlineData("untargettable", true)]
        [InlineData("small", false)]
        public void LeavingPlayClearsEverythingAndResetsTimers_SmallClearsButKeepsThem(string state, bool reset)
        {
            EnemyScene.OnMap();
            var effects = Effects(2f);
            // With a 2 s interval there is no ragdoll at 1.1 s, and one appears by 2.1 s.
            Driver.RunFor(1.1f);
            Assert.Null(Ragdoll(effects));
            Driver.RunFor(1f);
            GameObject body = Ragdoll(effects);
            Assert.NotNull(body);
            // 1.5 differs from both 0 and the interval, so a reset can be told apart from a kept
            // timer.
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
            // A cutscene resets the timer to 0. Being small keeps 1.5, although both clear the
            // ragdoll.
            Assert.Equal(reset ? 0f : 1.5f, TestWorld.Get(effects, "ragdollTimer"));
        }

        [Fact]
        public void FullChaosBringsA2sRagdollWithinTheFirstHalfSecond()
        {
            // Full chaos brings the first ragdoll before 0.6 s, even though the interval is 2 s.
            WorldServer.ChaosValueNormalized = 1f;
            EnemyScene.OnMap();
            var effects = Effects(2f);
            Driver.RunFor(0.6f);
            Assert.NotNull(Ragdoll(effects));
        }

        [Fact]
        public void NoEffectsInTheLobby()
        {
            var effects = Effects();
            Driver.RunFor(3f);
            // With no EnemyScene.OnMap, the game is in the lobby: the component is disabled and no
            // ragdoll appears.
            Assert.False(effects.enabled);
            Assert.Null(Ragdoll(effects));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ManSlenderLookedAtCostsParanoiaThenStaredAtCostsSanity(bool stare)
        {
            EnemyScene.OnMap();
            game.Local.Syncer.Sanity = 60f;
            Transform view = game.Local.Cam.transform;
            // The view is at the origin facing +z, so the figure placed at z = 20 is straight
            // ahead.
            view.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            GameObject prefab = Driver.Prefab("ManSlender");
            TestWorld.Fill(prefab.AddComponent<ManSlender>(), 0);
            var man = Object.Instantiate(prefab, new Vector3(0f, 0f, 20f), Quaternion.identity).GetComponent<ManSlender>();
            float paranoia = game.Local.Syncer.Paranoia;
            ((IManSlender)man).Initialize();
            // Initialize adds 6 paranoia at once, before any time passes.
            Assert.Equal(paranoia + 6f, game.Local.Syncer.Paranoia);
            Driver.RunFor(0.5f);
            if (!stare)
            {
                // After 0.5 s the view turns 180°, so the figure is out of sight.
                view.rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            Driver.RunFor(2f);
            // Staring costs 30 sanity (60 to 30) and removes the figure; looking away keeps 60 and
            // the figure stays.
            Assert.Equal(stare ? 30f : 60f, game.Local.Syncer.Sanity);
            Assert.Equal(stare, man == null);
        }

        [Fact]
        public void FirstSightCostsSanityOncePerPlayer()
        {
            EnemyScene.OnMap();
            game.Local.Syncer.Sanity = 60f;
            var sight = EnemyScene.Make<GetInsaneOnFirstSeenServerSided>("Sight");
            ((Transform)TestWorld.Get(sight, "track")).position = new Vector3(0f, 0f, 10f);
            game.Local.Cam.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            // No loss at 0.4 s and a 15-point loss by 0.6 s put the sighting delay between those
            // times; the further 2 s shows it happens once.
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
            EnemyScene.OnMap();
            game.Local.Syncer.Sanity = 60f;
            Transform view = game.Local.Cam.transform;
            view.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            var prop = EnemyScene.Make<DestroyWhenNotLooking>("Prop", d =>
            {
                TestWorld.Set(d, "sanityLossWhenFirstSeen", 5f);
                TestWorld.Set(d, "sanityLossWhenItsNotThereAnymore", 10f);
                d.transform.position = new Vector3(0f, 0f, 10f);
            });
            // The renderer is added so the test can watch the prop hide.
            var look = prop.gameObject.AddComponent<MeshRenderer>();
            Driver.RunFor(1.2f);
            // Seeing it first costs 5 sanity (60 to 55).
            Assert.Equal(55f, game.Local.Syncer.Sanity);

            view.rotation = Quaternion.Euler(0f, 180f, 0f);
            Driver.Step(2);
            // Two steps with the view turned away disable the renderer.
            Assert.False(look.enabled);
            view.rotation = Quaternion.identity;
            Driver.Step(2);
            // Looking back where it was costs the further 10 (55 to 45) and destroys the prop.
            Assert.Equal(45f, game.Local.Syncer.Sanity);
            Assert.True(prop == null);
        }

        [Fact]
        public void RandomNoisePlaysFiveToFifteenUnitsAroundThePlayer()
        {
            EnemyScene.OnMap();
            AudioClip noise = TestWorld.Clip("noise");
            var effects = Effects();
            TestWorld.Set(effects, "randomNoises", new AudioClipMultiple { clips = new[] { noise } });
            TestWorld.Set(effects, "randomNoiseFrequencyOverSanity", new AnimationCurve(new Keyframe(0f, 1f)));
            // The noise curve is 1 and the next noise falls at 1 s, so a noise plays by 1.1 s.
            TestWorld.Set(effects, "nextRandomNoiseTime", 1f);
            Driver.RunFor(1.1f);
            AudioSource played = System.Array.Find(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), a => a.clip == noise);
            Vector3 offset = played.transform.position - game.Local.Position;
            // The source sits 5 to 15 units from the player on the ground plane, within 0.5 of the
            // player's height.
            Assert.InRange(offset.WithoutYAxis().magnitude, 5f, 15f);
            Assert.InRange(offset.y, -0.5f, 0.5f);
        }

        [Fact]
        public void SilhouettePeeksFromAValidPeekPointAndLeavesWhenThePlayerComesClose()
        {
            EnemyScene.OnMap();
            Vector3 at = game.Local.Position;
            var parent = new GameObject("Peeks").transform;
            // Places a point z ahead of the player, yawed 90°, under side `side`. At most one side
            // object is created per call, so sides must be requested in order 0, 1 and so on.
            Transform Point(int side, float z)
            {
                if (parent.childCount <= side)
                {
                    new GameObject("Side").transform.SetParent(parent);
                }
                var t = new GameObject("Point").transform;
                t.SetParent(parent.GetChild(side));
                t.SetPositionAndRotation(at + new Vector3(0f, 0f, z), Quaternion.Euler(0f, 90f, 0f));
                return t;
            }
            Point(0, 20f); // (peeks away from the player)
            Point(1, 5f); // (too close)
            Transform good = Point(1, 20f);
            EnemyScene.Make<PeekManager>("PeekManager").SetPeekParent(parent);
            var effects = Effects();
            TestWorld.Set(effects, "silhouetteFrequencyOverSanity", new AnimationCurve(new Keyframe(0f, 1f)));
            TestWorld.Set(effects, "nextSilhouetteTime", 1f);
            TestWorld.Set(effects, "maxAmountOfSilhouettes", 1);
            Driver.RunFor(3.1f);
            // Exactly one silhouette stands at the good point. Its forward equals the point's
            // right: yaw 90° turns right to -z, facing back toward the player 20 units away.
            Silhouette sil = Assert.Single(SanityInteractions.activeSilhouettes);
            Assert.Equal(good.position, sil.transform.position);
            Assert.True((good.right - sil.transform.forward).magnitude < 0.001f);

            // Moving the player 15 ahead brings them within 5 units. The silhouette then leaves
            // within 1 s and the static list empties.
            game.Local.transform.position = at + new Vector3(0f, 0f, 15f);
            Driver.RunFor(1f);
            Assert.True(sil == null);
            Assert.Empty(SanityInteractions.activeSilhouettes);
        }

        [Fact]
        public void EyeWatchesTheCameraBlinksAndClosesWithinThirtySeconds()
        {
            var eye = EnemyScene.Make<Eye>("Eye", e => TestWorld.Set(e, "blinkMinTime", 1f).Set("blinkMaxTime", 1f));
            // The eye is added to the static list by hand, so its removal can be checked.
            SanityInteractions.activeEyes.Add(eye);
            eye.transform.position = CameraBasics.Current.transform.position + new Vector3(3f, 4f, 5f);
            Driver.RunFor(1.1f);
            Transform pupil = (Transform)TestWorld.Get(eye, "pupil");
            // The pupil points straight at the camera: the dot product with the direction to the
            // camera is 1 to 3 decimals.
            Assert.Equal(1f, Vector3.Dot(pupil.forward, (CameraBasics.Current.transform.position - eye.transform.position).normalized), 3);
            var animator = (Animator)TestWorld.Get(eye, "eyeAnimator");
            Assert.Equal(Animator.StringToHash("Blink"), animator.GetCurrentAnimatorStateInfo(0).shortNameHash);

            // The eye is still there at 15.1 s and gone by 34.1 s, at which point it has also left
            // activeEyes.
            Driver.RunFor(14f);
            Assert.False(eye == null);
            Driver.RunFor(19f);
            Assert.True(eye == null);
            Assert.Empty(SanityInteractions.activeEyes);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ManSlenderOnBoatSeenAddsParanoiaAndAStareCostsSanityElseItLeaves(bool stare)
        {
            EnemyScene.OnMap();
            Transform view = game.Local.Cam.transform;
            view.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            GameObject prefab = Driver.Prefab("BoatMan");
            TestWorld.Fill(prefab.AddComponent<ManSlenderOnBoat>(), 0);
            var man = Object.Instantiate(prefab, new Vector3(0f, 0f, 20f), Quaternion.identity).GetComponent<ManSlenderOnBoat>();
            float paranoia = game.Local.Syncer.Paranoia;
            ((IManSlender)man).Initialize();
            // As with ManSlender, Initialize adds 6 paranoia at once.
            Assert.Equal(paranoia + 6f, game.Local.Syncer.Paranoia);
            if (!stare)
            {
                view.rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            Driver.RunFor(2.5f);
            Assert.Equal(stare ? 30f : 60f, game.Local.Syncer.Sanity);
            Assert.Equal(stare, man == null);
            if (!stare)
            {
                // When unseen, it moves from z = 20 to about 27.5 in 2.5 s, about 3 units per
                // second away from the view.
                Assert.InRange(man.transform.position.z, 27.4f, 27.6f);
                // Within another 6 s it is gone, without any sanity cost.
                Driver.RunFor(6f);
                Assert.True(man == null);
                Assert.Equal(60f, game.Local.Syncer.Sanity);
            }
        }

        [Fact]
        public void SeagateHeadsTimerRunsOnlyAboardAndWhileTheCurveIsAboveZero()
        {
            EnemyScene.OnMap();
            var heads = EnemyScene.Make<SeagateInsanityManager>("SeagateInsanity");
            // A next time of 100 keeps the heads from firing, so only the timer's growth is
            // observed.
            TestWorld.Set(heads, "randomHeadsTimer", 0f).Set("nextRandomHeadsTime", 100f);
            Driver.RunFor(1.1f);
            // Off the boat, the timer does not advance.
            Assert.Equal(0f, TestWorld.Get(heads, "randomHeadsTimer"));

            var boat = new GameObject("Boat").AddComponent<SafeTrigger>();
            boat.SafeFlags = SafeFlags.OnBoat;
            // Entering an OnBoat trigger puts the player aboard; the timer then gains 1 per
            // second.
            Driver.Send(boat.gameObject, "OnTriggerEnter", game.Local.GetComponent<Collider>());
            Driver.RunFor(1f);
            Assert.Equal(1f, TestWorld.Get(heads, "randomHeadsTimer"));

            // A zero curve freezes the timer at 1.
            TestWorld.Set(heads, "randomHeadsFrequencyOverSanity", new AnimationCurve(new Keyframe(0f, 0f)));
            Driver.RunFor(1f);
            Assert.Equal(1f, TestWorld.Get(heads, "randomHeadsTimer"));
        }

        [Fact]
        public void ClientSightCostsSanityAfterTheDelayOnceItIsInView()
        {
            EnemyScene.OnMap();
            Transform view = game.Local.Cam.transform;
            // The view faces -z while the tracked point is 8 units toward +z, behind the player.
            view.SetPositionAndRotation(Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
            var track = new GameObject("Track").transform;
            track.position = new Vector3(0f, 0f, 8f);
            var sight = new GameObject("Sight").AddComponent<GetInsaneOnFirstSeenClientSided>();
            sight.Initialize(track, 0.5f, 15f, false);
            Driver.RunFor(1f);
            // A full second with the point out of view costs nothing.
            Assert.Equal(60f, game.Local.Syncer.Sanity);

            view.rotation = Quaternion.identity;
            Driver.RunFor(0.3f);
            // Once the point is in view, the sight object is destroyed within 0.3 s, before any
            // loss. The 15-point loss lands by 0.8 s and happens only once.
            Assert.True(sight == null);
            Assert.Equal(60f, game.Local.Syncer.Sanity);
            Driver.RunFor(0.5f);
            Assert.Equal(45f, game.Local.Syncer.Sanity);
            Driver.RunFor(2f);
            Assert.Equal(45f, game.Local.Syncer.Sanity);
        }

        [Fact]
        public void JumpscareShowsTheSceneKillsAfterKillTimeAndRestoresAfterItsDuration()
        {
            EnemyScene.OnMap();
            EnemyScene.Make<AmbienceManager>("Ambience");
            var killer = EnemyScene.Spawn<JumpscareKiller>("Jumpscare");
            var scare = (GameObject)TestWorld.Get(killer, "jumpscareObject");
            var hidden = (GameObject)TestWorld.Get(killer, "disableWhen");
            scare.SetActive(false);
            // The listener is added so the test can check that the kill removes it.
            scare.AddComponent<AudioListener>();
            var source = (AudioSource)TestWorld.Get(killer, "tempSource");

            killer.Jumpscare(game.Local);
            Driver.Step();
            // One step after Jumpscare, the scare is shown, disableWhen is hidden, the temporary
            // source is muted and the player is in a cutscene.
            Assert.True(scare.activeSelf && !hidden.activeSelf && source.mute && game.Local.InCutscene);
            Driver.RunFor(3.1f);
            // The kill comes within 3.1 s.
            Assert.True(game.Local.IsDead);
            Assert.Null(scare.GetComponent<AudioListener>());
            Driver.RunFor(9f);
            // By 12.1 s everything is restored, and the player is out of the cutscene.
            Assert.True(!scare.activeSelf && hidden.activeSelf && !source.mute && !game.Local.InCutscene);
        }
    }
}
