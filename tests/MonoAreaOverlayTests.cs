/*
 * Drags one node of a 100-pixel square with the left button, then drags the whole polygon with the
 * middle button, and checks node positions together with the NodeMoved and PolygonSelected events
 * that each drag raises.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class MonoAreaOverlayTests
    {
        [Fact]
        public void DraggingANodeAndMiddleDraggingThePolygonReportsTheNode()
        {
            var canvas = new TestCanvas();
            var overlay = new MonoAreaOverlay(canvas, true);
            var polygon = new ColoredPolygon();
            polygon.Nodes.AddRange(new[] { new PointF(100, 100), new PointF(200, 100), new PointF(200, 200), new PointF(100, 200) }.Select(point => new NodeMarker(point)));
            overlay.ColoredPolygons.Add(polygon);
            var moves = new List<PolygonChangedEventArgs>();
            var selections = new List<PolygonSelectedEventArgs>();
            overlay.NodeMoved += (sender, e) => moves.Add(e);
            overlay.PolygonSelected += (sender, e) => selections.Add(e);
            canvas.PaintToBitmap();

            // Node 2 sits at (200, 200) and is moved to (220, 230).
            canvas.Drag(MouseButtons.Left, new Point(200, 200), new Point(220, 230));
            // A middle drag inside the square moves every node by (10, 20). Traced: node 0 goes
            // from (100, 100) to (110, 120), and node 2 goes from (220, 230) to (230, 250).
            canvas.Drag(MouseButtons.Middle, new Point(150, 150), new Point(160, 170));

            Assert.Equal(2, moves[0].NodeId);
            Assert.Equal(new PointF(220, 230), moves[0].NodePosition);
            // -1 marks a move of the whole polygon instead of one node.
            Assert.Equal(-1, moves[1].NodeId);
            Assert.Equal(new PointF(110, 120), polygon.Nodes[0].Position);
            Assert.Equal(new PointF(230, 250), polygon.Nodes[2].Position);
            Assert.Equal(new[] { 2, -1 }, selections.ConvertAll(selected => selected.NodeId));
        }
    }
}
