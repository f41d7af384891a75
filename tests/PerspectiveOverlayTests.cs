/*
 * Checks PerspectiveOverlay drags: moving a marker reports its id and position and selects the
 * perspective, dropping a marker onto another marker is refused, and the axis label moves from the
 * X to the Y axis when the view is rotated. Each instance gets a fresh canvas and overlay and
 * collects the MarkerMoved events.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class PerspectiveOverlayTests
    {
        private readonly TestCanvas _canvas = new TestCanvas();
        private readonly PerspectiveOverlay _overlay;
        private readonly List<PerspectiveChangedEventArgs> _moves = new List<PerspectiveChangedEventArgs>();

        public PerspectiveOverlayTests()
        {
            _overlay = new PerspectiveOverlay(_canvas, true);
            _overlay.MarkerMoved += (sender, e) => _moves.Add(e);
        }

        [Fact]
        public void DraggingAMarkerReportsItsIdAndClickSelectsThePerspective()
        {
            var selections = new List<CanvasMouseEventArgs>();
            _overlay.PerspectiveSelected += (sender, e) => selections.Add(e);
            _canvas.PaintToBitmap();

            // The press lands on the marker the overlay reports as id 1.
            _canvas.Drag(MouseButtons.Left, new Point(250, 250), new Point(300, 260));

            PerspectiveChangedEventArgs moved = Assert.Single(_moves);
            Assert.Equal(1, moved.MarkerId);
            Assert.Equal(new PointF(300, 260), moved.MarkerPosition);
            // The selection event carries the release point.
            Assert.Equal(new PointF(300, 260), Assert.Single(selections).Location);
        }

        [Fact]
        public void AMarkerIsNotDroppedOntoAnotherMarker()
        {
            _canvas.PaintToBitmap();

            // The drop point (150, 150) holds another marker. No move is reported, and MarkerXy
            // stays at (250, 150).
            _canvas.Drag(MouseButtons.Left, new Point(250, 150), new Point(150, 150));

            Assert.Empty(_moves);
            Assert.Equal(new PointF(250, 150), _overlay.MarkerXy.Position);
        }

        [Fact]
        public void TheAxisLabelMovesToTheYAxisWhenTheViewIsRotated()
        {
            _overlay.AxisLabel = "axis";

            _canvas.PaintToBitmap();
            // Read after the first paint, before rotation.
            string unrotatedLabel = _overlay.Markers.AxisXLabel;
            // With the view rotated, the next paint moves the label to the Y axis and leaves an
            // empty X label.
            _canvas.RenderingSettings.IsRotated = true;
            _canvas.PaintToBitmap();

            Assert.Equal("axis", unrotatedLabel);
            Assert.Equal("", _overlay.Markers.AxisXLabel);
            Assert.Equal("axis", _overlay.Markers.AxisYLabel);
        }
    }
}
