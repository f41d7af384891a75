/*
 * Tests the lattice overlay on a 3 by 3 grid of points 100 pixels apart. The tests check how
 * SetData colours axis links, limiter links and the other links, that it labels the axes, that it
 * leaves out skipped links, and that it rejects bad arguments. xUnit constructs the class once per
 * test, so each test gets a fresh canvas, overlay and grid.
 */
using System;
using System.Drawing;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class LatticeOverlayTests
    {
        private readonly TestCanvas _canvas = new TestCanvas();
        private readonly LatticeOverlay _overlay;
        private readonly PointF?[,] _points = new PointF?[3, 3];
        /// <summary>
        /// Coordinates -1, 0 and 1 for the three lines, passed for both directions.
        /// </summary>
        private readonly float[] _coordinates = { -1, 0, 1 };

        public LatticeOverlayTests()
        {
            _overlay = new LatticeOverlay(_canvas, true);
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    _points[row, column] = new PointF(50 + 100 * column, 50 + 100 * row);
                }
            }
        }

        [Fact]
        public void SetDataDrawsAxesLimitersAndOtherLinksInTheirColoursWithUnitLabelsUntilCleared()
        {
            // Axes at row 1 and column 1, and a single limiter index 0, given in the second of the
            // four index arrays, which is expected to mark the row 0 links.
            _overlay.SetData(_points, 1, 1, new int[0], new[] { 0 }, new int[0], new int[0], _coordinates, _coordinates, true);

            Bitmap painted = _canvas.PaintToBitmap();
            _overlay.ClearData();
            Bitmap cleared = _canvas.PaintToBitmap();

            // The sampled points are midpoints of links: (100, 150) and (150, 100) on row 1 and
            // column 1, (100, 50) on row 0, and (100, 250) and (50, 100) on row 2 and column 0.
            Assert.Equal(_overlay.PrimaryColor.ToArgb(), painted.GetPixel(100, 150).ToArgb());
            Assert.Equal(_overlay.PrimaryColor.ToArgb(), painted.GetPixel(150, 100).ToArgb());
            Assert.Equal(_overlay.LimiterColor.ToArgb(), painted.GetPixel(100, 50).ToArgb());
            Assert.Equal(_overlay.SecondaryColor.ToArgb(), painted.GetPixel(100, 250).ToArgb());
            Assert.Equal(_overlay.SecondaryColor.ToArgb(), painted.GetPixel(50, 100).ToArgb());
            // (262, 160) is just past the axis point (250, 150), where a unit label is expected to
            // leave a visible pixel.
            Assert.NotEqual(0, painted.GetPixel(262, 160).A);
            // After ClearData, the axis link pixel is transparent.
            Assert.Equal(0, cleared.GetPixel(100, 150).A);
        }

        [Fact]
        public void LimitersOnEveryLineIncludingTheAxesStillRender()
        {
            int[] everyLine = { 0, 1, 2 };
            _overlay.SetData(_points, 1, 1, everyLine, everyLine, new int[0], new int[0], _coordinates, _coordinates, true);

            Bitmap painted = _canvas.PaintToBitmap();

            // Row 1 is both an axis and a limiter and still draws in the primary colour, while row
            // 2 draws as a limiter.
            Assert.Equal(_overlay.PrimaryColor.ToArgb(), painted.GetPixel(100, 150).ToArgb());
            Assert.Equal(_overlay.LimiterColor.ToArgb(), painted.GetPixel(100, 250).ToArgb());
        }

        [Fact]
        public void SkipIndicesLeaveTheLinksToTheirPointsOut()
        {
            // Moving points (0, 1) and (1, 0) off the grid puts the midpoints of their links from
            // (50, 50) at (100, 35) and (35, 100).
            _points[0, 1] = new PointF(150, 20);
            _points[1, 0] = new PointF(20, 150);
            // Axis indices -1 and empty coordinates with false, so the only input besides the
            // points is index 1 in both skip arrays.
            _overlay.SetData(_points, -1, -1, new int[0], new int[0], new[] { 1 }, new[] { 1 }, new float[0], new float[0], false);

            Bitmap painted = _canvas.PaintToBitmap();

            Assert.Equal(0, painted.GetPixel(100, 35).A);
            Assert.Equal(0, painted.GetPixel(35, 100).A);
            // The links to the moved points are expected absent, while the link from (1, 1) to (2,
            // 1), through (150, 200), is still drawn.
            Assert.Equal(_overlay.SecondaryColor.ToArgb(), painted.GetPixel(150, 200).ToArgb());
        }

        [Fact]
        public void SetDataChecksItsArguments()
        {
            int[] none = new int[0];
            float[] noCoordinates = new float[0];

            // Each null array argument raises ArgumentNullException. Axis indices 3 and -2 fall
            // outside the three lines, though -1 is accepted above. Coordinate arrays of 2 or 4
            // entries raise ArgumentException.
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(null, 0, 0, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, null, none, none, none, noCoordinates, noCoordinates, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, none, null, none, none, noCoordinates, noCoordinates, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, none, none, null, none, noCoordinates, noCoordinates, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, none, none, none, null, noCoordinates, noCoordinates, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, null, noCoordinates, false));
            Assert.Throws<ArgumentNullException>(() => _overlay.SetData(_points, 0, 0, noCoordinates, null, false));
            Assert.Throws<ArgumentOutOfRangeException>(() => _overlay.SetData(_points, 3, 0, false));
            Assert.Throws<ArgumentOutOfRangeException>(() => _overlay.SetData(_points, 0, -2, false));
            Assert.Throws<ArgumentException>(() => _overlay.SetData(_points, 0, 0, new float[2], noCoordinates, false));
            Assert.Throws<ArgumentException>(() => _overlay.SetData(_points, 0, 0, noCoordinates, new float[4], false));
        }
    }
}
