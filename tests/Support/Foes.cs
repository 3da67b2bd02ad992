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

        /// The hosted game moved from the lobby to a map (where players can be hurt), the player kept on the floor.
        public static HostedGame Host()
        {
            HostedGame game = TestWorld.Host();
            game.Local.gameObject.AddComponent<StandsOnFloor>();
            // (the player prefab's camera, with its shaker, sits in its view at eye height, so it looks where the
            // player looks; the sway and lean turn parts below the view, not the view itself)
            game.Local.viewTransform.GetComponent<ItemSway>().enabled = false;
            game.Local.viewTransform.GetComponent<PlayerLean>().enabled = false;
            Transform cam = game.Local.Cam.transform;
            CameraBasics.RemoveShaker(cam.parent.GetComponent<EZCameraShake.CameraShaker>());
            CameraBasics.AddShaker(game.Local.viewTransform.gameObject.AddComponent<EZCameraShake.CameraShaker>());
            cam.SetParent(game.Local.viewTransform);
            game.Local.Cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            game.Local.Cam.transform.localRotation = Quaternion.identity;
            Driver.RegisterScene("Map", () => { });
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Map", 200);
            Driver.RunFor(2f);
            return game;
        }

        /// The spawn pool holding the given prefabs in their slots (SpawnManager's static copy, as its Awake sets it).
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
            TestWorld.CharacterAnimator(go);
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
    }

    /// The floor at y 0 under a body the stand-in's controllers would let fall through: after the frame's
    /// movement, the body is put back on it, a player grounded.
    class StandsOnFloor : MonoBehaviour
    {
        void LateUpdate()
        {
            if (transform.position.y < 0f)
            {
                transform.position = Vector3.Scale(transform.position, new Vector3(1f, 0f, 1f));
            }
            // (a player's own ground check would find it, see PlayerWorld.Ground)
            if (TryGetComponent(out PlayerController p) && p.data.velocityY <= 0f)
            {
                p.data.isGrounded = true;
                p.data.velocityY = 1e-4f;
            }
        }
    }

    /// The players' capsules that a body's controller would stop against (radii summing to 1): after the frame's
    /// movement, the body is put back to the edge.
    class BlockedByPlayers : MonoBehaviour
    {
        void LateUpdate()
        {
            foreach (PlayerController p in PlayerController.AllPlayers)
            {
                Vector3 apart = (transform.position - p.transform.position).WithoutYAxis();
                if (apart.sqrMagnitude < 1f)
                {
                    transform.position = p.transform.position.WithoutYAxis() + apart.normalized + new Vector3(0f, transform.position.y, 0f);
                }
            }
        }
    }
}
