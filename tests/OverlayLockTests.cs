/*
 * Puts markers from two overlays on the same point and drags there, checking that only the first
 * overlay's marker moves, that the second raises no events, and that the canvas movement and
 * selection locks are clear after the drag.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class OverlayLockTests
    {
        [Fact]
        public void ASecondOverlayNeitherMovesNorSelectsWhileTheFirstDrags()
        {
            var canvas = new TestCanvas();
            var first = new AnchoredMarkersOverlay(canvas, true);
            var second = new AnchoredMarkersOverlay(canvas, true);
            first.AnchoredMarkers.Add(new AnchoredMarker(new PointF(100, 100)));
            second.AnchoredMarkers.Add(new AnchoredMarker(new PointF(100, 100)));
            int secondEvents = 0;
            second.MarkerMoved += (sender, e) => secondEvents++;
            second.MarkerSelected += (sender, e) => secondEvents++;
            canvas.PaintToBitmap();

            // One press on the shared point (100, 100), moved by (30, 20).
            canvas.Drag(MouseButtons.Left, new Point(100, 100), new Point(130, 120));

            Assert.Equal(new PointF(130, 120), first.AnchoredMarkers[0].Position);
            Assert.Equal(new PointF(100, 100), second.AnchoredMarkers[0].Position);
            Assert.Equal(0, secondEvents);
            // Both locks are null once the drag has ended.
            Assert.Null(canvas.MovementLock);
            Assert.Null(canvas.SelectionLock);
        }
    }
}
