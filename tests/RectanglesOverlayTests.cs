/*
 * Exercises RectanglesOverlay on one CompositeRect centred at (200, 150), whose dividing line runs
 * from (200, 100) to (200, 200) and whose edges the drags show at x 150 and 250. The tests check
 * moving the dividing marker, resizing from an edge, middle-dragging the whole rectangle, and
 * dragging width markers that stop at the dividing line. A theory calls ModifyRectangle directly
 * on a TransparentRect to pin down resizing from each hit edge, with and without symmetry and a
 * minimum size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class RectanglesOverlayTests
    {
        private readonly TestCanvas _canvas = new TestCanvas();
        private readonly RectanglesOverlay _overlay;
        private readonly CompositeRect _rect = new CompositeRect(new PointF(200, 150));

        public RectanglesOverlayTests()
        {
            _overlay = new RectanglesOverlay(_canvas, true);
            _overlay.Rectangles.Add(_rect);
        }

        [Fact]
        public void DraggingTheDividingMarkerAndAnEdgeMovesAndExpandsTheRectangle()
        {
            var moves = new List<RectangleChangedEventArgs>();
            var expansions = new List<RectangleExpandedEventArgs>();
            var selections = new List<RectangleSelectedEventArgs>();
            _overlay.RectangleMoved += (sender, e) => moves.Add(e);
            _overlay.RectangleExpanded += (sender, e) => expansions.Add(e);
            _overlay.RectangleSelected += (sender, e) => selections.Add(e);
            _canvas.PaintToBitmap();

            // The dividing line's top marker is dragged to x 300 but is reported at x 250, the
            // rectangle's right edge.
            _canvas.Drag(MouseButtons.Left, new Point(200, 100), new Point(300, 100));
            // Grabbing the right edge at x 250 and moving it 20 pixels widens the rectangle from
            // 100 to 140, 20 pixels on each side.
            _canvas.Drag(MouseButtons.Left, new Point(250, 150), new Point(270, 150));

            RectangleChangedEventArgs moved = Assert.Single(moves);
            Assert.Equal(new PointF(250, 100), moved.DivLineStartPosition);
            Assert.Equal(new PointF(200, 200), moved.DivLineEndPosition);
            RectangleExpandedEventArgs expanded = Assert.Single(expansions);
            Assert.Equal(0, expanded.RectangleId);
            Assert.Equal(140, expanded.RectangleSize);
            Assert.Equal(140, _rect.Width);
            Assert.Equal(2, selections.Count);
            Assert.Equal(new PointF(270, 150), selections[1].Location);
            // -1 means the edge drag selected no width line.
            Assert.Equal(-1, selections[1].WidthLineId);
        }

        [Fact]
        public void MiddleDraggingTheInsideMovesTheRectangleWithItsDividingLine()
        {
            var moves = new List<RectangleChangedEventArgs>();
            _overlay.RectangleMoved += (sender, e) => moves.Add(e);
            _canvas.PaintToBitmap();

            // The middle drag moves the centre and both ends of the dividing line by the same (20,
            // 20).
            _canvas.Drag(MouseButtons.Middle, new Point(210, 150), new Point(230, 170));

            Assert.Equal(new PointF(220, 170), Assert.Single(moves).RectanglePosition);
            Assert.Equal(new PointF(220, 120), _rect.DividingLine.StartMarker.Position);
            Assert.Equal(new PointF(220, 220), _rect.DividingLine.EndMarker.Position);
        }

        [Fact]
        public void WidthMarkersStopAtTheDividingLineAndTheWidthLineDragsSideways()
        {
            var anchor = new CompositeMarker(new PointF(200, 150)) { IsWidthTrackingEnabled = true };
            // The width line runs from (180, 150) to (220, 150) across the dividing line at x 200.
            anchor.ForceWidthPoints(new PointF(180, 150), new PointF(220, 150));
            _rect.AnchorMarkers.Add(anchor);
            var widthMoves = new List<WidthLineChangedEventArgs>();
            var selections = new List<RectangleSelectedEventArgs>();
            _overlay.WidthMarkerMoved += (sender, e) => widthMoves.Add(e);
            _overlay.RectangleSelected += (sender, e) => selections.Add(e);
            _canvas.PaintToBitmap();

            // The start width marker is dragged past the dividing line and stops at x 199, one
            // pixel short of it.
            _canvas.Drag(MouseButtons.Left, new Point(180, 150), new Point(230, 150));
            // Grabbing the width line at (210, 150) moves it sideways by -15: start 199 to 184 and
            // end 220 to 205. The 10-pixel vertical part of the drag is dropped.
            _canvas.Drag(MouseButtons.Left, new Point(210, 150), new Point(195, 160));

            Assert.Equal(new PointF(199, 150), widthMoves[0].StartMarkerPosition);
            Assert.Equal(new PointF(184, 150), widthMoves[1].StartMarkerPosition);
            Assert.Equal(new PointF(205, 150), widthMoves[1].EndMarkerPosition);
            Assert.All(selections, selected => Assert.Equal(0, selected.WidthLineId));
        }

        /// <summary>
        /// Arguments per row are the hit, old and new mouse points, symmetry, minimum size, then
        /// the expected position and size. Traced for the first row: the top edge moves from -50 to
        /// -60, so the height goes from 100 to 110 and the centre moves up 5. With symmetry the
        /// opposite edge moves too, giving a height of 120 with the centre unchanged. With minimum
        /// 60, a left edge dragged to 0 gives a width of 60. Inside moves the rectangle by the
        /// drag, (20, 30).
        /// </summary>
        [Theory]
        [InlineData(HitResult.EdgeTop, 0, -50, 0, -60, false, 0, 0, -5, 100, 110)]
        [InlineData(HitResult.EdgeBottom, 0, 50, 0, 70, false, 0, 0, 10, 100, 120)]
        [InlineData(HitResult.EdgeLeft, -50, 0, -40, 0, false, 0, 5, 0, 90, 100)]
        [InlineData(HitResult.EdgeLeft, -50, 0, 60, 0, false, 0, 47.5f, 0, 5, 100)]
        [InlineData(HitResult.EdgeRight, 50, 0, 80, 0, false, 0, 15, 0, 130, 100)]
        [InlineData(HitResult.EdgeTop | HitResult.EdgeLeft, -50, -50, -60, -40, false, 0, -5, 5, 110, 90)]
        [InlineData(HitResult.EdgeTop, 0, -50, 0, -60, true, 0, 0, 0, 100, 120)]
        [InlineData(HitResult.EdgeLeft, -50, 0, 10, 0, true, 0, 0, 0, 5, 100)]
        [InlineData(HitResult.EdgeLeft, -50, 0, 0, 0, true, 60, 0, 0, 60, 100)]
        [InlineData(HitResult.Inside, 10, 10, 30, 40, false, 0, 20, 30, 100, 100)]
        public void ModifyRectangleResizesFromTheHitEdge(HitResult hit, float oldX, float oldY, float newX, float newY,
            bool symmetric, float minimum, float x, float y, float width, float height)
        {
            // Centred at the origin, so each expected position is the centre's offset.
            var rect = new TransparentRect(PointF.Empty);

            rect.ModifyRectangle(hit, new PointF(-10, -10), new PointF(oldX, oldY), new PointF(newX, newY), symmetric, symmetric, minimum, minimum);

            Assert.Equal(new PointF(x, y), rect.Position);
            Assert.Equal(width, rect.Width);
            Assert.Equal(height, rect.Height);
        }
    }
}
