using System;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// The hosted game and prefabs the enemy jobs J39–J47 share.
    static class Foes
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// The hosted game moved from the lobby to a map (where players can be hurt), its sound manager's clip
        /// lists as long as the sounds they name.
        public static HostedGame Host()
        {
            HostedGame game = TestWorld.Host();
            game.Local.playback = null;
            Driver.RegisterScene("Map", () => { });
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Map", 200);
            Driver.RunFor(2f);
            var data = (SoundDataScriptable)TestWorld.Get(TelvivanSoundManager.SM, "soundData");
            data.networkedClips = new AudioClip[Enum.GetValues<AudioNetworkedClips>().Length];
            data.footstepSounds = new AudioClipMultiple[Enum.GetValues<SurfaceType>().Length];
            data.physicsSounds = new AudioClipMultiple[Enum.GetValues<PhysicsBodyType>().Length];
            return game;
        }

        /// The SpawnManager (scene object) whose pool holds the given prefabs in their slots.
        public static SpawnPoolScriptable Pool(params Component[] prefabs)
        {
            var pool = new SpawnPoolScriptable();
            foreach (Component prefab in prefabs)
            {
                Array.Find(typeof(SpawnPoolScriptable).GetFields(), f => f.FieldType == prefab.GetType()).SetValue(pool, prefab);
            }
            typeof(SpawnManager).GetProperty("Pool", Any).SetValue(null, pool);
            return pool;
        }

        /// A character prefab (skinwalker kind): controller, T with its move data, and an animator rig as the player's.
        public static T Character<T>(string name) where T : SkinwalkerBase
        {
            GameObject go = Driver.Prefab(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<CharacterController>();
            var anims = TestWorld.Fill(TestWorld.Child(go, "Animator").AddComponent<PlayerAnimator>(), 1);
            TestWorld.Set(anims, "itemsParent", HandItems(anims.gameObject));
            TestWorld.Set(anims, "itemsLeftHandParent", HandItems(anims.gameObject));
            var rig = (UnityEngine.Animations.Rigging.RigBuilder)TestWorld.Get(anims, "rigBuilder");
            for (int i = 0; i < 4; i++)
            {
                rig.layers.Add(new UnityEngine.Animations.Rigging.RigLayer(rig.gameObject.AddComponent<UnityEngine.Animations.Rigging.Rig>()));
            }
            T sk = go.AddComponent<T>();
            sk.config = new MoveConfig();
            sk.data = new PlayerMoveData();
            TestWorld.Set(sk, "groundCheckTransform", go.transform);
            TestWorld.Set(sk, "footstepSource", go.AddComponent<AudioSource>());
            return sk;
        }

        /// The friendly skinwalker prefab: the walker rig (its head bone reaches 1.25 ahead of the walker's aim) and the mimic voice.
        public static FriendlySkinwalker Friendly()
        {
            var sk = Character<FriendlySkinwalker>("Skinwalker");
            GameObject go = sk.gameObject;
            var walker = TestWorld.Child(go, "Walker").transform;
            walker.localPosition = new Vector3(0f, 2f, 0f);
            var head = TestWorld.Child(walker.gameObject, "Head").transform;
            head.localPosition = new Vector3(0f, 0f, 1.25f);
            var mimic = TestWorld.Child(go, "Mimic");
            mimic.AddComponent<AudioOcclusion>();
            mimic.AddComponent<AudioReverbFilter>();
            mimic.AddComponent<AudioDistortionFilter>();
            TestWorld.Set(sk, "walkerAnimator", walker.gameObject.AddComponent<Animator>());
            TestWorld.Set(sk, "walkerSource", walker.gameObject.AddComponent<AudioSource>());
            TestWorld.Set(sk, "walkerTransform", walker);
            TestWorld.Set(sk, "walkerHeadBone", head);
            TestWorld.Set(sk, "walkerHeadSpawnpoint", head);
            TestWorld.Set(sk, "mimicSource", mimic.AddComponent<AudioSource>());
            TestWorld.Set(sk, "behaviourFrequencyOverDistance", AnimationCurve.Linear(0f, 1f, 100f, 1f));
            TestWorld.Set(sk, "onNotAloneTrustFactorCurve", AnimationCurve.Linear(0f, 0f, 100f, 50f));
            return sk;
        }

        static Transform HandItems(GameObject parent)
        {
            GameObject items = TestWorld.Child(parent, "Items");
            foreach (string name in Enum.GetNames(typeof(AllItems)))
            {
                TestWorld.Child(items, name).AddComponent<JustHoldItem>();
            }
            return items.transform;
        }

        /// Runs frames on a floor at y 0 under the character and the players (what the physics' ground check and
        /// the controllers' collisions would give).
        public static void RunGrounded(SkinwalkerBase sk, float seconds)
        {
            for (int i = 0; i < seconds / Driver.FrameTime; i++)
            {
                if (sk != null)
                {
                    sk.data.isGrounded = true;
                    sk.data.velocityY = 1e-4f;
                    sk.transform.position = Vector3.Scale(sk.transform.position, new Vector3(1f, 0f, 1f));
                }
                foreach (PlayerController p in PlayerController.AllPlayers)
                {
                    p.data.isGrounded = true;
                    p.data.velocityY = 1e-4f;
                    p.transform.position = Vector3.Scale(p.transform.position, new Vector3(1f, 0f, 1f));
                }
                Driver.Step();
            }
        }

        /// The map's VentManager with a vent at each position.
        public static VentManager Vents(params Vector3[] positions)
        {
            var parent = new GameObject("Vents").transform;
            foreach (Vector3 p in positions)
            {
                TestWorld.Child(parent.gameObject, "Vent").transform.position = p;
            }
            var vents = new GameObject("VentManager").AddComponent<VentManager>();
            vents.SetVentsParent(parent);
            return vents;
        }

        /// Calls a method the network layer or a sibling would call.
        public static object Call(object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, Any | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }
    }
}
