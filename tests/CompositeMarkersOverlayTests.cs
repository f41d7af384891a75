/*
 * Checks dragging on a composite marker with width tracking. Moving the main marker carries both
 * width points along. Dragging a width point turns the width line about the marker and stretches
 * only that side. Each drag is reported as one move and one selection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class CompositeMarkersOverlayTests
    {
        [Fact]
        public void DraggingTheMainMarkerAndAWidthMarkerMovesTheWidthLine()
        {
            var canvas = new TestCanvas();
            var overlay = new CompositeMarkersOverlay(canvas, true);
            var marker = new CompositeMarker("C", new PointF(200, 150)) { IsWidthTrackingEnabled = true };
            marker.ForceWidthPoints(new PointF(180, 150), new PointF(220, 150));
            overlay.CompositeMarkers.Add(marker);
            var moves = new List<CompositeMarkerChangedEventArgs>();
            var selections = new List<MarkerSelectedEventArgs>();
            overlay.MarkerMoved += (sender, e) => moves.Add(e);
            overlay.MarkerSelected += (sender, e) => selections.Add(e);
            canvas.PaintToBitmap();

            // The main marker moves by (10, 10), so the width point at (180, 150) is expected at
            // (190, 160).
            canvas.Drag(MouseButtons.Left, new Point(200, 150), new Point(210, 160));
            // (230, 160) is the second width point after the first drag. Dropping it at (210, 200)
            // turns the line vertical through (210, 160), and the first width point is mirrored to
            // (210, 140).
            canvas.Drag(MouseButtons.Left, new Point(230, 160), new Point(210, 200));

            Assert.Equal(new PointF(210, 160), moves[0].MarkerPosition);
            PointAssert.Near(new PointF(190, 160), moves[0].FirstWidthMarkerPosition);
            PointAssert.Near(new PointF(210, 140), moves[1].FirstWidthMarkerPosition);
            PointAssert.Near(new PointF(210, 200), moves[1].SecondWidthMarkerPosition);
            // The second side grows to 200 - 160 = 40 while the first keeps its 20.
            Assert.Equal(40, marker.SecondWidthMarkerDistance, 3);
            Assert.Equal(2, selections.Count);
        }
    }
}
