/*
 * Checks that HeightMapInfo, set at (100,5,100) with 32 units between points, blends grid heights
 * and tells which positions lie on it.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace StarCrossII.Tests
{
    public class OwnClassTests
    {
        [Fact]
        public void AHeightIsBlendedBetweenGridPoints()
        {
            HeightMapInfo heights = new HeightMapInfo(32, new float[,] { { 0, 20 }, { 10, 30 } });
            heights.Set(new Vector3(100, 5, 100));

            // The four points average 15, and the expected 20 fits that mean plus the set Y of 5.
            Assert.Equal(20f, heights.GetHeight(new Vector3(116, 0, 116)));
            Assert.Equal(15f, heights.GetHeight(new Vector3(132, 0, 100)));
            Assert.Equal(25f, heights.GetHeight(new Vector3(100, 0, 132)));
            Assert.True(heights.IsOnHeightmap(new Vector3(132, 0, 132)));
            Assert.False(heights.IsOnHeightmap(new Vector3(99, 0, 116)));
        }
    }
}
