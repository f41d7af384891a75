/*
 * Checks the histogram HUD's bars drawn from its byte data, and that dragging moves its top left
 * corner while keeping it on the canvas.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.HUDs;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class HistogramHudTests
    {
        [Fact]
        public void TheImageDataIsDrawnAsBarsAndTheHudFollowsADrag()
        {
            var canvas = new TestCanvas();
            var hud = new HistogramHud(canvas, true) { TopLeft = new PointF(10, 10), ImageData = new byte[] { 0, 0, 128, 255, 255 } };

            Bitmap bitmap = canvas.PaintToBitmap();
            canvas.Drag(MouseButtons.Left, new Point(50, 50), new Point(80, 90));

            // bars 184 / 255 pixels apart from x = 18, lines from y = 122 up by count / 2 * 104
            Assert.Equal(new Rectangle(18, 18, 1, 105), bitmap.BoundsOf(Color.Blue));
            // Value 128 sits at 18 + 128 * 184 / 255 ≈ 110. Its single count gives a bar 52 pixels
            // up from 122, while the doubled 0 and 255 reach the full 104.
            Assert.Equal(new Rectangle(110, 70, 1, 53), bitmap.BoundsOf(Color.White));
            Assert.Equal(new Rectangle(202, 18, 1, 105), bitmap.BoundsOf(Color.Red));
            // The drag moves the HUD by (30, 40) from (10, 10).
            Assert.Equal(new PointF(40, 50), hud.TopLeft);
        }

        [Theory]
        [InlineData(-100, -100, 0, 0)]
        [InlineData(500, 400, 200, 180)]
        public void ADragPastTheCanvasKeepsTheHudInside(int x, int y, float left, float top)
        {
            var canvas = new TestCanvas();
            var hud = new HistogramHud(canvas, true) { TopLeft = new PointF(100, 100), ImageData = new byte[] { 1 } };

            canvas.Drag(MouseButtons.Left, new Point(150, 150), new Point(x, y));

            Assert.Equal(new PointF(left, top), hud.TopLeft);
        }
    }
}
