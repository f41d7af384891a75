/*
 * Tests how the image overlay takes its size from its texture, which keys toggle its shading
 * flags, and its empty state once the texture is removed. A nested subclass exposes the protected
 * shader's recorded uniforms to the assertions.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class ImageOverlayTests
    {
        private sealed class ProbedImageOverlay : ImageOverlay
        {
            public ProbedImageOverlay(IUserInteractive canvas) : base(canvas, true) { }

            /// <summary>
            /// Exposes the uniforms the overlay set on its protected Shader.
            /// </summary>
            public IReadOnlyDictionary<string, object> Uniforms => Shader.Uniforms;
        }

        [Fact]
        public void TheTextureSizesTheOverlayAndKeysIcAndPToggleItsShading()
        {
            var canvas = new TestCanvas();
            var overlay = new ProbedImageOverlay(canvas);
            int changes = 0;
            overlay.PropertyChanged += (sender, e) => changes++;
            using (var image = new CountedRef<ManagedTexture>(new ManagedTexture(64, 32)))
            using (var colours = new CountedRef<ManagedTexture>(new ManagedTexture(256, 1)))
            {
                overlay.ImageTexture = image;
                overlay.PseudoColorsTexture = colours;
            }

            // The three presses are expected to raise PropertyChanged three times and leave
            // Inverted, Clippings and PseudoColors all set.
            canvas.Press(Keys.I);
            canvas.Press(Keys.C);
            // P takes effect here because a pseudo-colour texture is set; without one, as in the
            // next test, it changes nothing.
            canvas.Press(Keys.P);
            Bitmap bitmap = canvas.PaintToBitmap();

            Assert.True(overlay.Active);
            // A 64 by 32 texture gives a 63 by 31 overlay, one less than the pixel count each way.
            Assert.Equal(new SizeF(63, 31), overlay.OverlaySize);
            Assert.Equal(3, changes);
            Assert.True(overlay.Inverted && overlay.Clippings && overlay.PseudoColors);
            Assert.Equal(true, overlay.Uniforms["invert"]);
            Assert.Equal(true, overlay.Uniforms["clippings"]);
            Assert.Equal(true, overlay.Uniforms["mapPseudoColors"]);
            Assert.Equal(overlay.ImageTexture.Value.Identifier, overlay.Uniforms["image"]);
            Assert.Equal(overlay.PseudoColorsTexture.Value.Identifier, overlay.Uniforms["pseudoColors"]);
            // the quad spans -0.5 .. 63.5; GDI+ fills the pixels whose centres (x + 0.5) fall inside
            Assert.Equal(new Rectangle(0, 0, 63, 31), bitmap.BoundsOf(Color.Gray));
        }

        [Theory]
        [InlineData(Keys.P)]
        [InlineData(Keys.Control | Keys.I)]
        public void KeysThatChangeNothingRaiseNoEvent(Keys key)
        {
            var canvas = new TestCanvas();
            var overlay = new ImageOverlay(canvas, true);
            int changes = 0;
            overlay.PropertyChanged += (sender, e) => changes++;

            canvas.Press(key);

            Assert.Equal(0, changes);
            Assert.False(overlay.Inverted || overlay.PseudoColors);
        }

        [Fact]
        public void RemovingTheTextureEmptiesTheOverlay()
        {
            var canvas = new TestCanvas();
            var overlay = new ImageOverlay(canvas, true);
            using (var image = new CountedRef<ManagedTexture>(new ManagedTexture(64, 32)))
            {
                overlay.ImageTexture = image;
            }

            // Setting the texture to null is expected to deactivate the overlay, empty its size
            // and stop it painting.
            overlay.ImageTexture = null;

            Assert.False(overlay.Active);
            Assert.Equal(SizeF.Empty, overlay.OverlaySize);
            Assert.Equal(Rectangle.Empty, canvas.PaintToBitmap().BoundsOf(Color.Gray));
        }
    }
}
