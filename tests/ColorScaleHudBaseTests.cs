/*
 * Drags the round scale from its start at the top right to points near each edge and to the
 * middle, then checks the resulting anchor and centre.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.HUDs;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    /// <summary>
    /// Re-anchoring after a drag, through the round scale: 75 pixels wide, kept 10 pixels off the edges.
    /// </summary>
    public class ColorScaleHudBaseTests
    {
        /// <summary>
        /// Near an edge, the centre lands 47.5 from that edge, the 10 pixel margin plus half of 75,
        /// while the free coordinate is the drop point plus 0.5. For example, dropping at (20, 150)
        /// gives (47.5, 150.5). In the middle nothing anchors and only the 0.5 offset remains.
        /// </summary>
        [Theory]
        [InlineData(20, 150, AnchorStyles.Left, 47.5f, 150.5f)]
        [InlineData(380, 150, AnchorStyles.Right, 352.5f, 150.5f)]
        [InlineData(200, 20, AnchorStyles.Top, 200.5f, 47.5f)]
        [InlineData(200, 280, AnchorStyles.Bottom, 200.5f, 252.5f)]
        [InlineData(200, 150, AnchorStyles.None, 200.5f, 150.5f)]
        public void ADragCloseToAnEdgeAnchorsTheScaleToIt(int x, int y, AnchorStyles anchor, float anchoredX, float anchoredY)
        {
            var canvas = new TestCanvas();
            CircularColorScaleHud hud = CircularColorScaleHudTests.Hud(canvas);
            canvas.PaintToBitmap();

            canvas.Drag(MouseButtons.Left, new Point(352, 47), new Point(x, y));
            canvas.PaintToBitmap();

            Assert.Equal(anchor, hud.Anchor);
            Assert.Equal(anchoredX, hud.Position.X, 3);
            Assert.Equal(anchoredY, hud.Position.Y, 3);
        }
    }
}
