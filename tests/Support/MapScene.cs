/*
 * Builds scene objects and prefabs for the map tests. Networked and Plain add a component to an
 * inactive object, fill its serialized references through TestWorld, then activate it so Awake
 * sees the filled fields. Pool puts a placeholder prefab in every non-array spawn slot and hands
 * the pool to a new SpawnManager before it wakes. Seagate builds the player boat with its fuel
 * collider, a two-knot spline and three damage spots, activates it, then adds a SeagateThink with
 * defaults only and its water surface.
 */
using System;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// Scene pieces the map jobs (J57–J64) share.
    public static class MapScene
    {
        /// A scene object carrying T and a NetworkIdentity (spawned with the scene when the host starts).
        public static T Networked<T>(string name, int fill = 1) where T : Component
        {
            var go = new GameObject(name);
            // The object stays inactive until the component is filled, so Awake and OnEnable see
            // the references, not nulls.
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            // A negative fill skips the child objects and only gives defaults such as arrays,
            // lists and events; Seagate passes -1 for the map brain.
            T c = fill < 0 ? TestWorld.Defaults(go.AddComponent<T>()) : TestWorld.Fill(go.AddComponent<T>(), fill);
            go.SetActive(true);
            return c;
        }

        /// A scene object carrying T (no NetworkIdentity), filled like Networked.
        public static T Plain<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            T c = TestWorld.Fill(go.AddComponent<T>(), 1);
            go.SetActive(true);
            return c;
        }

        /// A SpawnManager whose pool holds a placeholder prefab per slot (the friendly skinwalker with what it reads).
        public static SpawnPoolScriptable Pool()
        {
            // The loop skips array slots, so the projectile array is set here, as empty.
            var pool = new SpawnPoolScriptable { thrownProjectiles = new ProjectileInAir[0] };
            foreach (FieldInfo f in typeof(SpawnPoolScriptable).GetFields())
            {
                if (f.FieldType.IsArray)
                {
                    continue;
                }
                GameObject prefab = Driver.Prefab(f.Name);
                prefab.AddComponent<NetworkIdentity>();
                if (f.FieldType == typeof(FriendlySkinwalker))
                {
                    // These are added before the FriendlySkinwalker component, so its Awake finds
                    // the controller and the animator rig.
                    prefab.AddComponent<CharacterController>();
                    TestWorld.CharacterAnimator(prefab);
                }
                // Transform slots take the prefab's own transform; the others get the slot's
                // component type added by reflection and filled one level deep.
                f.SetValue(pool, f.FieldType == typeof(Transform) ? prefab.transform
                    : TestWorld.Fill((Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(f.FieldType).Invoke(prefab, null), 1));
                foreach (PlayerController stray in prefab.GetComponentsInChildren<PlayerController>(true))
                {
                    UnityEngine.Object.DestroyImmediate(stray.gameObject); // a target is set at run time, not in the prefab
                }
            }
            var go = new GameObject("SpawnManager");
            // The pool is set while the object is inactive, so SpawnManager's Awake reads it.
            go.SetActive(false);
            TestWorld.Set(go.AddComponent<SpawnManager>(), "pool", pool);
            go.SetActive(true);
            return pool;
        }

        /// The Seagate scene: the water, the map brain (no raid boats) and the player boat on a straight 100-unit course.
        public static (SeagateThink map, PlayerBoat boat) Seagate(float fuel, bool pushedToTheSea, Vector3 position, Action<PlayerBoat> setup = null)
        {
            new GameObject("Grappling").AddComponent<GrapplingHookManager>();
            var go = new GameObject("PlayerBoat");
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var boat = go.AddComponent<PlayerBoat>();
            TestWorld.Set(boat, "fuelCollider", TestWorld.Child(go, "fuel").AddComponent<BoxCollider>());
            // At this point the fuel child holds the only BoxCollider, so the interaction
            // component lands on it.
            boat.GetComponentInChildren<BoxCollider>(true).gameObject.AddComponent<InteractWithCorrectItem>();
            TestWorld.Fill(boat, 1);
            // The two knots run from the origin to z = 100, a straight 100-unit course.
            boat.GetComponentInChildren<UnityEngine.Splines.SplineContainer>(true).Spline = new UnityEngine.Splines.Spline(new[]
            {
                new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 0)), new UnityEngine.Splines.BezierKnot(new Unity.Mathematics.float3(0, 0, 100))
            });
            var damages = TestWorld.Child(go, "damages").transform;
            for (int i = 0; i < 3; i++)
            {
                TestWorld.Child(damages.gameObject, "spot").SetActive(false);
            }
            TestWorld.Set(boat, "damagesParent", damages);
            TestWorld.Set(boat, "fuelReserve", fuel);
            TestWorld.Set(boat, "pushedToTheSea", pushedToTheSea);
            go.transform.position = position;
            // Setup runs before activation, so its changes are in place when the boat wakes.
            setup?.Invoke(boat);
            go.SetActive(true);
            var map = Networked<SeagateThink>("Seagate", -1);
            TestWorld.Set(map, "water", new GameObject("Water").AddComponent<UnityEngine.Rendering.HighDefinition.WaterSurface>());
            TestWorld.Set(map, "disableAllThings", true);
            return (map, boat);
        }
    }
}
