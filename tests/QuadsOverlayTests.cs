/*
 * Checks QuadsOverlay on a zoomed canvas and with an outline quad. Dragging a corner moves only
 * that marker and reports all four corners in canvas coordinates, while the selection reports the
 * screen point. An outline quad moves when dragged by its inside and rotates about its centre with
 * the middle button.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class QuadsOverlayTests
    {
        [Fact]
        public void DraggingACornerMarkerMovesItAndClickSelectsTheQuadInScreenCoordinates()
        {
            // At zoom 2 the screen point (150, 50) lands on MarkerX at (300, 100).
            var canvas = new TestCanvas(zoomFactor: 2f);
            var overlay = new QuadsOverlay(canvas, true);
            overlay.Quads.Add(new MarkerQuad
            {
                Marker0 = { Position = new PointF(100, 100) },
                MarkerX = { Position = new PointF(300, 100) },
                MarkerY = { Position = new PointF(100, 300) },
                MarkerXy = { Position = new PointF(300, 300) }
            });
            var moves = new List<QuadChangedEventArgs>();
            var selections = new List<QuadSelectedEventArgs>();
            overlay.MarkerMoved += (sender, e) => moves.Add(e);
            overlay.QuadSelected += (sender, e) => selections.Add(e);
            canvas.PaintToBitmap();

            // Traced: the release (160, 70) becomes (320, 140) in canvas coordinates, which is
            // MarkerX's new position.
            canvas.Drag(MouseButtons.Left, new Point(150, 50), new Point(160, 70));

            QuadChangedEventArgs moved = Assert.Single(moves);
            Assert.Equal(0, moved.QuadId);
            Assert.Equal(new PointF(100, 100), moved.FirstMarkerPosition);
            Assert.Equal(new PointF(320, 140), moved.SecondMarkerPosition);
            Assert.Equal(new PointF(100, 300), moved.ThirdMarkerPosition);
            Assert.Equal(new PointF(300, 300), moved.FourthMarkerPosition);
            QuadSelectedEventArgs selected = Assert.Single(selections);
            Assert.Equal(0, selected.QuadId);
            // The selection location stays in screen coordinates.
            Assert.Equal(new PointF(160, 70), selected.Location);
        }

        [Fact]
        public void AnOutlineQuadMovesByItsInsideAndRotatesByTheMiddleButton()
        {
            var canvas = new TestCanvas();
            var overlay = new QuadsOverlay(canvas, true);
            var quad = new MarkerQuad
            {
                Mode = QuadDisplayType.Outline,
                Marker0 = { Position = new PointF(100, 100) },
                MarkerX = { Position = new PointF(200, 100) },
                MarkerY = { Position = new PointF(100, 200) },
                MarkerXy = { Position = new PointF(200, 200) }
            };
            overlay.Quads.Add(quad);
            var rotations = new List<QuadRotatedEventArgs>();
            overlay.QuadRotated += (sender, e) => rotations.Add(e);
            canvas.PaintToBitmap();

            // The left drag inside the outline moves every corner by (10, 20), so the centre goes
            // to (160, 170).
            canvas.Drag(MouseButtons.Left, new Point(150, 150), new Point(160, 170));
            // From the centre (160, 170), the press is at (40, 0) and the release at (0, 40), a
            // quarter turn.
            canvas.Drag(MouseButtons.Middle, new Point(200, 170), new Point(160, 210));

            Assert.Equal(System.Math.PI / 2, Assert.Single(rotations).Angle, 3);
            // Traced: Marker0 is (-50, -50) from the centre and turns to (50, -50), which is (210,
            // 120). MarkerXy turns from (50, 50) to (-50, 50), which is (110, 220).
            PointAssert.Near(new PointF(210, 120), quad.Marker0.Position);
            PointAssert.Near(new PointF(110, 220), quad.MarkerXy.Position);
        }
    }
}
