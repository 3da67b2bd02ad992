/*
 * Checks two shared data types: Predator's value equality as seen by a HashSet, and that Boid's
 * marshalled size matches its STRIDE_SIZE constant.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J72_SharedDataTests
    {
        public J72_SharedDataTests() => TestWorld.Fresh();

        [Fact]
        public void J72_PredatorsCompareByValueAndBoidsMatchTheirStride()
        {
            Transform a = new GameObject("A").transform, b = new GameObject("B").transform;

            // The two identical (a, 2) predators collapse into one, while 2.0001 and transform b
            // stay distinct, leaving 3.
            var set = new HashSet<Predator> { new Predator(a, 2f), new Predator(a, 2f), new Predator(a, 2.0001f), new Predator(b, 2f) };

            Assert.Equal(3, set.Count);
            // Comparing a predator with a bare Transform through Equals(object) must give false.
            Assert.False(new Predator(a, 2f).Equals((object)a));
            Assert.Equal(Boid.STRIDE_SIZE, Marshal.SizeOf<Boid>());
        }
    }
}
