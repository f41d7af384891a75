/*
 * Checks the CanvasUtils geometry helpers against a 10 by 10 square: point-in-polygon with whole
 * and cut node lists, point-on-line within a width, and clipping a line or half line to a
 * rectangle.
 */
using System.Drawing;
using System.Windows;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class CanvasUtilsTests
    {
        private static readonly PointF[] Square = { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(0, 10) };

        [Theory]
        [InlineData(5, 5, 4, true)]
        [InlineData(15, 5, 4, false)]
        [InlineData(5, 0, 2, false)]
        public void PointInPolygonTestNeedsThreeNodesAndThePointInside(float x, float y, int nodeCount, bool inside)
        {
            // Takes the first nodeCount corners. With two nodes, (5, 0) lies on the only edge and
            // is still expected outside, so fewer than three nodes count as no polygon.
            var polygon = new PointF[nodeCount];
            System.Array.Copy(Square, polygon, nodeCount);

            Assert.Equal(inside, CanvasUtils.PointInPolygonTest(new PointF(x, y), polygon));
        }

        [Theory]
        [InlineData(5, 2.5f, true)]
        [InlineData(5, 3.5f, false)]
        [InlineData(12, 0, false)]
        public void PointOnLineTestAcceptsPointsWithinTheWidthBetweenTheEnds(float x, float y, bool onLine)
        {
            // With width 2 along (0,0)-(10,0), y = 2.5 is expected on the line and 3.5 off it. x =
            // 12 lies past the end and is rejected.
            Assert.Equal(onLine, CanvasUtils.PointOnLineTest(new PointF(x, y), new PointF(0, 0), new PointF(10, 0), 2));
        }

        [Fact]
        public void IntersectLineWithRectangleFindsBothSidesForALineAndOneForAHalfLine()
        {
            var rectangle = new RectangleF(0, 0, 10, 10);

            // From (5, 5), the full line along x meets both vertical sides, while the half line
            // along y meets only the side it points at, y = 10.
            PointF[] line = CanvasUtils.IntersectLineWithRectangle(new PointF(5, 5), new Vector(1, 0), rectangle, false);
            PointF[] halfLine = CanvasUtils.IntersectLineWithRectangle(new PointF(5, 5), new Vector(0, 1), rectangle, true);

            Assert.Equal(new[] { new PointF(0, 5), new PointF(10, 5) }, line);
            Assert.Equal(new[] { new PointF(5, 10) }, halfLine);
        }
    }
}
