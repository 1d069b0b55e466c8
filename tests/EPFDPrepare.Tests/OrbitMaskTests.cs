using Xunit;

namespace EPFDPrepare.Tests
{
    /// <summary>
    /// "Save links" checks masks against each other through OrbitMask.Intersects; the
    /// union is built in a copy, so each mask keeps its own satellites.
    /// </summary>
    public class OrbitMaskTests
    {
        [Fact]
        public void IntersectionOfTwoMasksOnOneOrbitLeavesEachMasksSatellites()
        {
            var first = new OrbitMask(1);
            first.AssignSatInOrbit(2, 1);
            var second = new OrbitMask(2);
            second.AssignSatInOrbit(2, 3);

            Assert.False(first.Intersects(second, out OrbitMask sum));

            Assert.Equal(new[] { 1 }, first.OrbitsSatsSelected[2]);
            Assert.Equal(new[] { 3 }, second.OrbitsSatsSelected[2]);
            Assert.Equal(new[] { 1, 3 }, sum.OrbitsSatsSelected[2]);
        }
    }
}
