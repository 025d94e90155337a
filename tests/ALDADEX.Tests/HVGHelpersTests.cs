using System.Windows;
using ALDADEX.HVG;
using Xunit;

namespace ALDADEX.Tests
{
    public class HVGHelpersTests
    {
        /// <summary>
        /// Shift-drawing from (0,0): up to 30° the end goes level, from 60° upright, between them
        /// onto the 45° diagonal on the side of the drag.
        /// </summary>
        [Theory]
        [InlineData(10, -4, 10, 0)]
        [InlineData(10, -8, 10, -10)]
        [InlineData(2, -10, 0, -10)]
        [InlineData(-10, -8, -10, -10)]
        public void ConstrainToWholeAngles_SnapsToLevelDiagonalOrUpright(double x, double y, double expectedX, double expectedY)
        {
            var cur = new Point(x, y);
            var end = cur;

            HVGHelpers.ConstrainToWholeAngles(ref end, cur, new Point(0, 0));

            Assert.Equal(new Point(expectedX, expectedY), end);
        }
    }
}
