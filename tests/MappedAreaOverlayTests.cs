/*
 * Renders a valued triangle through MappedAreaOverlay, with a polygon subclass that records the
 * shader handed to DoRender so the colour-scale uniforms can be checked after painting. The same
 * test then hovers near a node and drags the polygon's interior. A second test shows that hovering
 * near a node marked invalid clears the auto-selection.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class MappedAreaOverlayTests
    {
        [Fact]
        public void RenderingMapsTheValuesAndHoveringAndDraggingWorkOnValidNodes()
        {
            var canvas = new TestCanvas();
            // GrabInteriors lets a press inside the triangle drag the polygon.
            var overlay = new MappedAreaOverlay(canvas, true) { GrabInteriors = true };
            var texture = new CountedRef<ManagedTexture>(new ManagedTexture(16, 1));
            overlay.ColorScaleTexture = texture;
            // The scale limits 1 and 3 match the smallest and largest node values.
            var polygon = new ShaderRecordingPolygon { ScaleMin = 1, ScaleMax = 3 };
            polygon.Nodes.AddRange(new[] { new NodeMarker(new PointF(100, 100), 1), new NodeMarker(new PointF(200, 100), 2), new NodeMarker(new PointF(150, 200), 3) });
            polygon.SetIndices(new uint[] { 0, 1, 2 });
            overlay.ValuedPolygons.Add(polygon);
            var events = new List<PolygonChangedOrSelectedEventArgs>();
            overlay.PolygonMovedOrSelected += (sender, e) => events.Add(e);

            Bitmap painted = canvas.PaintToBitmap();
            // (205, 105) is 5 pixels along each axis from node 1 at (200, 100); hovering there
            // auto-selects that node.
            canvas.Hover(205, 105);
            // (150, 130) is inside the triangle. The (20, 20) drag moves node 0 from (100, 100) to
            // (120, 120).
            canvas.Drag(MouseButtons.Left, new Point(150, 130), new Point(170, 150));

            Assert.Equal(Color.Gray.ToArgb(), painted.GetPixel(150, 130).ToArgb());
            // numColors matches the 16-entry texture.
            Assert.Equal(16, polygon.Shader.Uniforms["numColors"]);
            Assert.Equal(texture.Value.Identifier, polygon.Shader.Uniforms["colorScale"]);
            Assert.Equal(3.0001f, polygon.Shader.Uniforms["maxValue"]);
            Assert.Equal(1, polygon.AutoSelectedNodeId);
            Assert.Equal(new PointF(120, 120), polygon.Nodes[0].Position);
            Assert.Equal(2, events.Count);
            // Two events come from the drag, and the second carries the release point.
            Assert.Equal(new PointF(170, 150), events[1].Location);
        }

        [Fact]
        public void HoveringNearAnInvalidNodeSelectsNone()
        {
            var canvas = new TestCanvas();
            var overlay = new MappedAreaOverlay(canvas, true);
            // Starting at 0 shows that the hover resets the selection to -1 instead of leaving it
            // as it was.
            var polygon = new ValuedPolygon { AutoSelectedNodeId = 0 };
            polygon.Nodes.AddRange(new[] { new NodeMarker(new PointF(100, 100)), new NodeMarker(new PointF(200, 100)) { IsValid = false } });
            overlay.ValuedPolygons.Add(polygon);

            canvas.Hover(205, 105);

            Assert.Equal(-1, polygon.AutoSelectedNodeId);
        }

        /// <summary>
        /// Keeps the shader from the latest DoRender call, then renders as the base class does.
        /// </summary>
        private sealed class ShaderRecordingPolygon : ValuedPolygon
        {
            public ManagedShader Shader { get; private set; }

            protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
            {
                Shader = activeShader;
                base.DoRender(renderingSettings, renderService, activeShader);
            }
        }
    }
}
