/*
 * Checks that the X axis of a perspective overlay can be dragged off the shared origin and
 * rejoined by dropping its start near the origin. Three drags through the test canvas move the
 * axis end, shift the whole axis, then return its start, while handlers count change and selection
 * events.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class SeparablePerspectiveOverlayTests
    {
        [Fact]
        public void DraggingAnAxisSeparatesItAndDroppingItsStartOnTheOriginSnapsItBack()
        {
            var canvas = new TestCanvas();
            var overlay = new SeparablePerspectiveOverlay(canvas, true);
            int changes = 0;
            var selections = new List<CanvasMouseEventArgs>();
            overlay.SystemChanged += (sender, e) => changes++;
            overlay.SystemSelected += (sender, e) => selections.Add(e);
            canvas.PaintToBitmap();

            canvas.Drag(MouseButtons.Left, new Point(250, 250), new Point(260, 240));
            canvas.Drag(MouseButtons.Left, new Point(200, 245), new Point(200, 275));
            // These values are read before the third drag, because that drag rejoins the start to
            // the origin and changes both of them.
            bool separated = !overlay.XAxis.StartMarkerShared;
            PointF separatedStart = overlay.XAxis.StartMarker.Position;
            canvas.PaintToBitmap();
            // The drop at (152,252) is two pixels off the origin on each axis, yet the asserts
            // expect the start to become the origin object, which stays at (150,250).
            canvas.Drag(MouseButtons.Left, new Point(150, 280), new Point(152, 252));

            Assert.Equal(new PointF(260, 270), overlay.XAxis.EndMarker.Position);
            Assert.True(separated);
            Assert.Equal(new PointF(150, 280), separatedStart);
            Assert.Same(overlay.Origin, overlay.XAxis.StartMarker);
            Assert.Equal(new PointF(150, 250), overlay.Origin.Position);
            Assert.Equal(4, changes);
            Assert.Equal(3, selections.Count);
        }
    }
}
