/*
 * Tests YozgatRatholeLight, a Drill whose cart follows two chained splines, each 10 units along z,
 * from z 0 to z 20. Cart builds the drill inactive, gives it a sound, the spline container
 * (optionally offset), an end of 1 for each spline and at most one complication, and then
 * activates it. Push calls LookUpdate with both hold flags, acting as a player holding or
 * releasing interact.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Xunit;

namespace Tests
{
    public class J59_DrillCartTests
    {
        public J59_DrillCartTests() => TestWorld.Fresh();

        static YozgatRatholeLight Cart(Drill.DrillComplication complication, Vector3 offset = default)
        {
            var go = new GameObject("Drill");
            go.SetActive(false);
            go.AddComponent<Mirror.NetworkIdentity>();
            var drill = go.AddComponent<YozgatRatholeLight>();
            GameObject sound = TestWorld.Child(go, "sound");
            TestWorld.Set(drill, "drillMovementSource", sound.AddComponent<AudioSource>());
            sound.AddComponent<VolumeMultiple>();
            TestWorld.Set(drill, "drillMovement", sound.AddComponent<VolumeMultiplier>());
            TestWorld.Fill(drill, 1);
            var container = TestWorld.Child(go, "splines").AddComponent<SplineContainer>();
            container.transform.position = offset;
            container.Splines = new[]
            {
                new Spline(new[] { new BezierKnot(new float3(0, 0, 0)), new BezierKnot(new float3(0, 0, 10)) }),
                new Spline(new[] { new BezierKnot(new float3(0, 0, 10)), new BezierKnot(new float3(0, 0, 20)) })
            };
            TestWorld.Set(drill, "splineContainer", container);
            // An end of 1 for each spline lets the cart run the full length of both.
            TestWorld.Set(drill, "splineEnds", new[] { 1f, 1f });
            // A null complication becomes an empty array.
            TestWorld.Set(drill, "complications", complication == null ? new Drill.DrillComplication[0] : new[] { complication });
            go.SetActive(true);
            return drill;
        }

        /// <summary>
        /// The cast calls the interface's LookUpdate explicitly.
        /// </summary>
        static void Push(Drill drill, bool hold) => ((IInteractable)drill).LookUpdate(default, hold, hold, default);

        [Fact]
        public void J59_PushedCartRunsBothSplinesAndActivates()
        {
            var drill = Cart(null, new Vector3(100f, 0f, 0f));
            // Awake places the cart at the spline's start in world space (the container's transform applied).
            Assert.Equal(100f, drill.Cart.position.x, 3);
            int activated = 0;
            drill.OnActivate += () => activated++;
            var game = TestWorld.Host();
            Assert.True(drill.CanInteract(game.Local));

            Push(drill, true);
            Driver.RunFor(2f);
            // Held for 2 s, the cart reaches z 5 to 7. Released for 2 s, it stays there, so it
            // moves only while pushed.
            Assert.InRange(drill.Cart.position.z, 5f, 7f);
            Push(drill, false);
            Driver.RunFor(2f);
            Assert.InRange(drill.Cart.position.z, 5f, 7f);

            Push(drill, true);
            // Six more seconds of pushing bring it to z 20. It activates once there and no longer
            // accepts interaction.
            Driver.RunFor(6f);
            Assert.True(drill.IsActivated);
            Assert.Equal(1, activated);
            Assert.Equal(20f, drill.Cart.position.z, 3);
            Assert.False(drill.CanInteract(game.Local));
        }

        [Fact]
        public void J59_BlockingComplicationHoldsCartUntilResolved()
        {
            var complication = new Drill.DrillComplication
            {
                cantMoveUntilResolved = true,
                position = 0.5f,
                OnReachedComplication = new UnityEngine.Events.UnityEvent<Drill.DrillComplication>(),
                OnComplicationResolved = new UnityEngine.Events.UnityEvent()
            };
            int reached = 0;
            complication.OnReachedComplication.AddListener(_ => reached++);
            var drill = Cart(complication);
            TestWorld.Host();

            Push(drill, true);
            Driver.RunFor(4f);
            Assert.Equal(1, reached);
            // Position 0.5 stops the cart at z 5, halfway along the first 10-unit spline, and the
            // reached event fires once.
            Assert.Equal(5f, drill.Cart.position.z, 1);
            // The flag is set directly. Within 1 s the cart moves past z 5.5.
            complication.resolved = true;
            Driver.RunFor(1f);
            Assert.True(drill.Cart.position.z > 5.5f);
        }
    }
}
