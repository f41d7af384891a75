/*
 * Tests the round colour scale HUD. A shared helper builds one with a ten-colour scale texture,
 * and the tests then drag it by its body or from just outside. Afterwards they check its anchor,
 * its centre and the painted bounds of the grey scale and its labels.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.HUDs;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class CircularColorScaleHudTests
    {
        internal static CircularColorScaleHud Hud(TestCanvas canvas)
        {
            var hud = new CircularColorScaleHud(canvas, true);
            // Disposing the local handle takes one from the shared count; the texture itself is
            // released only when the count reaches zero.
            using (var scale = new CountedRef<ManagedTexture>(new ManagedTexture(10, 1)))
            {
                hud.ColorScaleTexture = scale;
            }
            return hud;
        }

        [Fact]
        public void TheScaleIsDrawnWithItsLabelsAndDraggingItToACornerAnchorsItThere()
        {
            var canvas = new TestCanvas();
            CircularColorScaleHud hud = Hud(canvas);
            Bitmap before = canvas.PaintToBitmap();
            // Gap between the scale's left edge and the labels' left edge with plain numeric
            // labels, kept for comparison with the pi labels.
            int leftLabelInset = before.BoundsOf(ColorScaleHudBase.DefaultLabelColor).Left - before.BoundsOf(Color.Gray).Left;

            hud.LabelsAsPi = true;
            // a quarter of the 300 pixel side, 10 pixels off the top right corner
            canvas.Drag(MouseButtons.Left, new Point(352, 47), new Point(200, 150), new Point(20, 280));
            Bitmap after = canvas.PaintToBitmap();

            // The drop at (20, 280) is near the bottom left corner, so both edges anchor. The
            // centre becomes 10 + 75 / 2 = 47.5 from the left and 300 - 47.5 = 252.5 from the top.
            Assert.Equal(AnchorStyles.Bottom | AnchorStyles.Left, hud.Anchor);
            Assert.Equal(new PointF(47.5f, 252.5f), hud.Position);
            Rectangle scale = after.BoundsOf(Color.Gray);
            Rectangle labels = after.BoundsOf(ColorScaleHudBase.DefaultLabelColor);
            // The scale covers x 10 to 84 and y 215 to 289: 75 pixels square, 10 off the left and
            // bottom.
            Assert.Equal(new Rectangle(10, 215, 75, 75), scale);
            Assert.True(scale.Contains(labels) && labels.Width > scale.Width / 2 && labels.Height > scale.Height / 2);
            Assert.True(labels.Left - scale.Left < leftLabelInset); // "PI" on the left reaches further out than "1"
        }

        [Fact]
        public void ADragFromOutsideTheCircleLeavesItInPlace()
        {
            var canvas = new TestCanvas();
            CircularColorScaleHud hud = Hud(canvas);
            canvas.PaintToBitmap();

            // (318, 13) is inside the scale's 75 pixel square but about 48.8 pixels from its
            // centre (352.5, 47.5), beyond the 37.5 radius, so the drag misses.
            canvas.Drag(MouseButtons.Left, new Point(318, 13), new Point(200, 150));

            Assert.Equal(new PointF(352.5f, 47.5f), hud.Position);
        }
    }
}
