using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J32_TrapsAndHazardsTests
    {
        public J32_TrapsAndHazardsTests() => TestWorld.Fresh();

        [Fact]
        public void J32_HitTrigger_Deals22WithForce_ToTheCharacterEntering()
        {
            SaveSocket.Load();
            PlayerController me = T10.Host().Local;
            T10.OnMap();
            var box = new GameObject("Teeth");
            box.SetActive(false);
            box.AddComponent<BoxCollider>().isTrigger = true;
            var hit = box.AddComponent<HitTrigger>();
            var hurt = new System.Collections.Generic.List<IDamagable>();
            var given = new UnityEvent<IDamagable>();
            given.AddListener(hurt.Add);
            hit.Set("OnGivenDamage", given);
            box.SetActive(true);

            Driver.Send(box, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Assert.Equal(new IDamagable[] { me }, hurt);
            Assert.Equal(78, me.Health);
        }
    }
}
