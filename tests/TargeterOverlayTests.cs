/*
 * Checks that the targeter overlay's guide lines follow mouse drags and raise one move event per
 * drag, and that equidistant mode moves a line's partner the opposite way. xUnit builds a new
 * instance for each test, so the overlay, the canvas and the move count start fresh.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class TargeterOverlayTests
    {
        private readonly TestCanvas _canvas = new TestCanvas();
        private readonly TargeterOverlay _overlay;
        private int _moves;

        public TargeterOverlayTests()
        {
            _overlay = new TargeterOverlay(_canvas, true);
            _overlay.TargeterMoved += (sender, e) => _moves++;
        }

        [Fact]
        public void DraggingALineMovesItWithinTheBoundingRectangle()
        {
            _overlay.VerticalLineOrigins.Add(new PointF(100, 0));
            _overlay.HorizontalLineOrigins.Add(new PointF(0, 100));
            _canvas.PaintToBitmap();

            // x=500 lies past the 400-pixel-wide test canvas, and the assert expects the line to
            // stop at x=401.
            _canvas.Drag(MouseButtons.Left, new Point(100, 50), new Point(500, 50));
            _canvas.Drag(MouseButtons.Left, new Point(50, 100), new Point(50, 120));

            Assert.Equal(new PointF(401, 0), _overlay.VerticalLineOrigins[0]);
            Assert.Equal(new PointF(0, 120), _overlay.HorizontalLineOrigins[0]);
            Assert.Equal(2, _moves);
        }

        [Fact]
        public void EquidistantLinesMoveSymmetricallyAboutTheCenter()
        {
            _overlay.AreLinesEquidistantFromCenter = true;
            _overlay.VerticalLineOrigins.Add(new PointF(150, 0));
            _overlay.VerticalLineOrigins.Add(new PointF(251, 0));
            _canvas.PaintToBitmap();

            // Only the line at 150 is grabbed, and moving it 30 left should move the other one 30
            // right, so their sum stays 401 (150+251, then 120+281).
            _canvas.Drag(MouseButtons.Left, new Point(150, 50), new Point(120, 50));

            Assert.Equal(new PointF(120, 0), _overlay.VerticalLineOrigins[0]);
            Assert.Equal(new PointF(281, 0), _overlay.VerticalLineOrigins[1]);
        }
    }
}
