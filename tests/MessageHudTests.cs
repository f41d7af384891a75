/*
 * Checks the MessageHud layout by finding its blue background in the painted bitmap and comparing
 * the result with the measured height of one line of text. Hud turns the background on in blue so
 * BoundsOf can find it, and LineHeight measures "Hello" in the hud's current font through the
 * canvas render service. The tests cover centring and font size, top-left placement, and drawing
 * without a background.
 */
using System.Drawing;
using OpenGLCanvas2DProps.HUDs;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class MessageHudTests
    {
        private static MessageHud Hud(TestCanvas canvas, string message) =>
            new MessageHud(canvas, true) { Message = message, BackgroundEnabled = true, BackgroundColor = Color.Blue };

        /// <summary>
        /// Measures with the hud's font as it is when called, so calls after a font change return
        /// the new height.
        /// </summary>
        private static float LineHeight(TestCanvas canvas, MessageHud hud)
        {
            using (var font = new Font(hud.FontFamilyName, hud.FontEmSize, hud.FontStyle))
            {
                return canvas.RenderService.GetTextSize(font, "Hello").Height;
            }
        }

        [Fact]
        public void TheLinesAreCentredOnTheirBackgroundInTheChosenFont()
        {
            var canvas = new TestCanvas();
            MessageHud hud = Hud(canvas, "Hello\nworld\nagain");
            Rectangle small = canvas.PaintToBitmap().BoundsOf(Color.Blue);
            float smallHeight = LineHeight(canvas, hud);

            // The larger font is measured again after painting, so the two backgrounds are
            // compared with their own line heights.
            hud.FontEmSize = 24;
            Rectangle large = canvas.PaintToBitmap().BoundsOf(Color.Blue);

            foreach (Rectangle background in new[] { small, large })
            { // centred on (200, 150) to within the half pixel GDI+ rounds by
                Assert.InRange((background.Left + background.Right) / 2f, 199.5f, 200.5f);
                Assert.InRange((background.Top + background.Bottom) / 2f, 149.5f, 150.5f);
            }
            // Three lines stack to three line heights, compared at zero decimals.
            Assert.Equal(3 * smallHeight, small.Height, 0);
            Assert.Equal(3 * LineHeight(canvas, hud), large.Height, 0);
            Assert.True(smallHeight < LineHeight(canvas, hud));
        }

        [Fact]
        public void TopLeftLinesStackFromTheCorner()
        {
            var canvas = new TestCanvas();
            MessageHud hud = Hud(canvas, "Hello\nworld");
            hud.Placement = MessagePlacementType.TopLeft;

            Rectangle background = canvas.PaintToBitmap().BoundsOf(Color.Blue);

            // TopLeft puts the background's corner at the canvas origin.
            Assert.Equal(Point.Empty, background.Location);
            Assert.Equal(2 * LineHeight(canvas, hud), background.Height, 0);
        }

        [Fact]
        public void WithoutBackgroundOnlyTheTextIsDrawn()
        {
            var canvas = new TestCanvas();
            MessageHud hud = Hud(canvas, "Hello");
            hud.BackgroundEnabled = false;

            Bitmap bitmap = canvas.PaintToBitmap();

            // An empty rectangle means no blue pixel was painted at all.
            Assert.Equal(Rectangle.Empty, bitmap.BoundsOf(Color.Blue));
            Assert.NotEqual(Rectangle.Empty, bitmap.BoundsOf(MessageHud.DefaultTextColor));
        }
    }
}
