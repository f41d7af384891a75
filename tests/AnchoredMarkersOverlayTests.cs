/*
 * Checks that dragging on the anchored markers overlay moves whichever item is hit and reports it.
 * A marker with two anchors is set up and painted once. Then one anchor and the main marker are
 * each dragged, and the recorded move and selection events are compared with the drag targets.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class AnchoredMarkersOverlayTests
    {
        [Fact]
        public void DraggingAnAnchorAndTheMainMarkerReportsTheirIds()
        {
            var canvas = new TestCanvas();
            var overlay = new AnchoredMarkersOverlay(canvas, true);
            var marker = new AnchoredMarker("A", new PointF(100, 100));
            // Two anchors take indices 0 and 1; the first drag starts on index 1 at (100, 200).
            marker.ChangeAnchors(2);
            marker[0].Position = new PointF(200, 100);
            marker[1].Position = new PointF(100, 200);
            overlay.AnchoredMarkers.Add(marker);
            var moves = new List<AnchoredMarkerChangedEventArgs>();
            var selections = new List<AnchoredMarkerSelectedEventArgs>();
            overlay.MarkerMoved += (sender, e) => moves.Add(e);
            overlay.MarkerSelected += (sender, e) => selections.Add(e);
            canvas.PaintToBitmap();

            canvas.Drag(MouseButtons.Left, new Point(100, 200), new Point(120, 220));
            canvas.Drag(MouseButtons.Left, new Point(100, 100), new Point(90, 90));

            // An anchor drag reports that anchor's index, while a main-marker drag reports -1. The
            // first anchor line's start marker follows the main marker to (90, 90).
            Assert.Equal(1, moves[0].AnchorId);
            Assert.Equal(new PointF(120, 220), moves[0].AnchorPosition);
            Assert.Equal(-1, moves[1].AnchorId);
            Assert.Equal(new PointF(90, 90), moves[1].MarkerPosition);
            Assert.Equal(new PointF(90, 90), marker.AnchorLines[0].StartMarker.Position);
            Assert.Equal(new[] { 1, -1 }, selections.ConvertAll(selected => selected.AnchorId));
        }
    }
}
