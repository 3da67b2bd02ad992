using System;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// Yozgat scene pieces the J60/J61 rule tests share.
    public static class YozgatScene
    {
        /// The Yozgat map brain with the managers its stage hooks reach: Mudur (off), the giant, the sun and
        /// the zoomie manager (its object left inactive: its spawner setup is not needed).
        public static YozgatThink Map(Action<YozgatThink> setup = null)
        {
            var go = new GameObject("Map");
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var map = go.AddComponent<YozgatThink>();
            var mudur = new GameObject("Mudur").AddComponent<NaberMudurManager>();
            mudur.DisableMudur = true;
            TestWorld.Set(map, "mudurManager", mudur);
            var zoomies = new GameObject("Zoomies");
            zoomies.SetActive(false);
            TestWorld.Set(map, "zoomieManager", zoomies.AddComponent<YozgatZoomieManager>());
            TestWorld.Set(map, "giant", MapScene.Plain<YozgatGiant>("Giant"));
            TestWorld.Set(map, "directionalLight", new GameObject("Sun"));
            foreach (string route in new[] { "giantPatrolRouteNormal", "giantPatrolRouteConcert", "giantPatrolRouteGoAway" })
            {
                var parent = new GameObject(route);
                TestWorld.Child(parent, "point").transform.position = new Vector3(3, 0, 4);
                TestWorld.Set(map, route, parent.transform);
            }
            setup?.Invoke(map);
            go.SetActive(true);
            return map;
        }

        /// The objective list with these objectives, the first one activated.
        public static Objective[] Objectives(params string[] names)
        {
            var all = Array.ConvertAll(names, n => new Objective { name = n, displayName = n });
            all[0].activated = true;
            TestWorld.Set(MapScene.Plain<ObjectiveManager>("Objectives"), "objectives", all);
            return all;
        }

        /// A jumpscare (networked, with its scene parts) and the ambience manager it silences.
        public static JumpscareKiller Jumpscare()
        {
            MapScene.Plain<AmbienceManager>("Ambience");
            return MapScene.Networked<JumpscareKiller>("Jumpscare");
        }
    }
}
