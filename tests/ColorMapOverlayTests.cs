/*
 * Checks that the colour map overlay hands its float array texture, colour scale texture and value
 * range to its shader and covers the array's extent. The shader's recorded uniforms are read back
 * through reflection after one paint.
 */
using System.Drawing;
using System.Reflection;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class ColorMapOverlayTests
    {
        [Fact]
        public void TheFloatArrayIsDrawnThroughTheColourScaleOverTheRange()
        {
            var canvas = new TestCanvas();
            var overlay = new ColorMapOverlay(canvas, true);
            using (var values = new CountedRef<ManagedTexture>(new ManagedTexture(40, 30)))
            using (var scale = new CountedRef<ManagedTexture>(new ManagedTexture(10, 1)))
            {
                overlay.FloatArrayTexture = values;
                overlay.ColorScaleTexture = scale;
            }
            // The range 2 to 5 is expected back as the minValue and maxValue uniforms.
            overlay.SetRange(2f, 5f);

            Bitmap bitmap = canvas.PaintToBitmap();

            // the shader is private: read by reflection
            var uniforms = ((ManagedShader)typeof(ColorMapOverlay).GetField("_shader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(overlay)).Uniforms;
            Assert.Equal(2f, (float)uniforms["minValue"], 3);
            Assert.Equal(5f, (float)uniforms["maxValue"], 3);
            // numColors matches the scale texture's width of 10.
            Assert.Equal(10, uniforms["numColors"]);
            Assert.Equal(true, uniforms["readValuesFromFloatArray"]);
            Assert.Equal(overlay.FloatArrayTexture.Value.Identifier, uniforms["floatArray"]);
            Assert.Equal(overlay.ColorScaleTexture.Value.Identifier, uniforms["colorScale"]);
            // A 40 by 30 array gives grey pixels over 39 by 29, one fewer than the texture each
            // way.
            Assert.Equal(new Rectangle(0, 0, 39, 29), bitmap.BoundsOf(Color.Gray));
        }
    }
}
