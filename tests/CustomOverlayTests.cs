/*
 * Paints a custom overlay with one dot, a template size and a labelled line, then samples single
 * pixels.
 */
using System.Drawing;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class CustomOverlayTests
    {
        [Fact]
        public void RendersDotsTemplatesAndLinesWithTheirText()
        {
            var canvas = new TestCanvas();
            var overlay = new CustomOverlay(canvas, true)
            {
                Dots = new[] { new PointF(50, 50) },
                DotSize = 10,
                TemplateSize = new SizeF(30, 30)
            };
            overlay.Lines.Add(new SimpleLine(new SimpleMarker(new PointF(100, 100)), new SimpleMarker(new PointF(300, 100))) { Text = "L" });

            Bitmap painted = canvas.PaintToBitmap();

            // (50, 50) is on the dot. (60, 60) lies outside the 10 pixel dot and is expected at
            // alpha 100.
            Assert.Equal(overlay.DotColor.ToArgb(), painted.GetPixel(50, 50).ToArgb());
            Assert.Equal(100, painted.GetPixel(60, 60).A);
            Assert.Equal(SimpleLine.DefaultLineColor.ToArgb(), painted.GetPixel(150, 100).ToArgb());
            // (200, 108) is 8 pixels below the line's middle, where its text "L" is expected to
            // leave a visible pixel.
            Assert.NotEqual(0, painted.GetPixel(200, 108).A);
        }
    }
}
