using System.Linq;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// The world the thrown and used items (J21-J26) run in: a hosted game on a map with the item assets,
    /// the spawn pool, the sounds and the networked effects.
    public static class UsedItemWorld
    {
        public static SpawnPoolScriptable Pool;

        public static HostedGame Play()
        {
            HostedGame game = PlayerWorld.Play();
            TestWorld.OnMap();
            ItemWorld.RegisterItems();
            Pool = ItemWorld.Spawner();
            ItemWorld.Sounds();
            AudioClip[] clips = ((SoundDataScriptable)TestWorld.Get(TelvivanSoundManager.SM, "soundData")).networkedClips;
            for (int i = 0; i < clips.Length; i++)
            {
                clips[i] = TestWorld.Clip("clip");
            }
            foreach (ProjectileInAir projectile in Pool.thrownProjectiles)
            {
                projectile.gameObject.AddComponent<SphereCollider>();
                TestWorld.Child(projectile.gameObject, "Mesh").AddComponent<MeshRenderer>();
            }
            // The networked effects, whose explosion prefab carries its light.
            var go = new GameObject("SpawnManagerNetworked");
            go.SetActive(false);
            var effects = TestWorld.Fill(go.AddComponent<SpawnManagerNetworked>(), 1);
            ((ParticleSystem)TestWorld.Get(effects, "explosionPrefab")).gameObject.AddComponent<Light>();
            go.AddComponent<NetworkIdentity>();
            go.SetActive(true);
            NetworkServer.Spawn(go);
            return game;
        }

        /// Holds Fire1 for the given frames with the item in hand, then lets go.
        public static void Charge(int frames)
        {
            Driver.Hold("Fire1", true);
            Driver.Step(frames);
            Driver.Hold("Fire1", false);
            Driver.Step();
        }

        /// A contact at point, as the physics would report it against collider.
        public static Collision Contact(Collider collider, Vector3 point, Vector3 normal) =>
            new Collision { collider = collider, contacts = new[] { new ContactPoint { point = point, normal = normal } } };

        /// The networked clips played at the remote client, in order.
        public static AudioNetworkedClips[] Sounds(RemoteClient client) =>
            client.Received<Audio3DMessage>().Select(m => (AudioNetworkedClips)m.index).ToArray();

        public static T Only<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single();
    }
}
