/*
 * Asserts that two points agree on each axis separately within a tolerance, naming both points
 * when they don't.
 */
using System.Drawing;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    internal static class PointAssert
    {
        public static void Near(PointF expected, PointF actual, float tolerance = 0.01f)
        {
            // Each axis is checked on its own, inclusively, so a point off by the tolerance on
            // both axes still passes.
            Assert.True(System.Math.Abs(expected.X - actual.X) <= tolerance && System.Math.Abs(expected.Y - actual.Y) <= tolerance,
                $"Expected {expected}, got {actual}");
        }
    }
}
