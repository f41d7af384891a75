/*
 * Paints a 40 by 30 mask through MaskOverlay, reads the overlay's private _shader field by
 * reflection to check its colour, transparency and texture uniforms, and then samples pixel alpha
 * inside and just outside the mask.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class MaskOverlayTests
    {
        [Fact]
        public void TheMaskIsDrawnOverItsTextureInItsColourWithTheOverlayTransparency()
        {
            var canvas = new TestCanvas();
            var overlay = new MaskOverlay(canvas, true) { Color = Color.Blue, Transparency = 0.5f };
            using (var mask = new CountedRef<ManagedTexture>(new ManagedTexture(40, 30)))
            {
                overlay.MaskTexture = mask;
            }

            Bitmap bitmap = canvas.PaintToBitmap();

            // the shader is private: read by reflection
            var uniforms = ((ManagedShader)typeof(MaskOverlay).GetField("_shader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overlay)).Uniforms;
            // Blue as RGBA floats.
            Assert.Equal(new[] { 0f, 0f, 1f, 1f }, uniforms["color"]);
            Assert.Equal(0.5f, uniforms["transparency"]);
            Assert.Equal(overlay.MaskTexture.Value.Identifier, uniforms["mask"]);
            // Transparency 0.5 gives alpha 127 at (38, 28), inside the 40 by 30 mask. (40, 30) is
            // the first pixel past its corner and stays clear.
            Assert.Equal(127, bitmap.GetPixel(38, 28).A);
            Assert.Equal(0, bitmap.GetPixel(40, 30).A);
        }
    }
}
