/*
 * Draws a triangulated polygon whose nodes carry values. The polygon is coloured through a
 * colour-mapping shader and can be outlined in a flat mesh colour. Highlighted or auto-selected
 * nodes, vectors and text are drawn on top. The fill and the outline use the same index list,
 * which comes in through SetIndices. DoRender expects the shader to be active when it starts and
 * leaves it active again when it returns.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows;
using OpenGLCanvasBase;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Shaders;

namespace OpenGLCanvas2DProps.Components
{
    public class ValuedPolygon : PolygonComponent
    {
        #region ---------- static variables ----------------------------------------------------

        public static readonly Color DefaultMeshColor = Color.DarkGray;

        #endregion

        #region ---------- properties ----------------------------------------------------------

        public Color MeshColor { get; set; } = DefaultMeshColor;

        public ValuedPolygonDisplayMode DisplayMode { get; set; } = ValuedPolygonDisplayMode.PolygonOnly;

        /// <summary>
        /// Index into Nodes of the node that is drawn as if it were highlighted; the default of -1
        /// matches no index, so no node is chosen.
        /// </summary>
        public int AutoSelectedNodeId { get; set; } = -1;

        public bool AutoNodeSelectionEnabled { get; set; } = true;

        public bool AlwaysShowAutoSelectedNodeValue { get; set; }

        public bool CircularScaleEnabled { get; set; }

        public float ScaleMin { get; set; }

        public float ScaleMax { get; set; }

        #endregion

        #region ---------- variables -----------------------------------------------------------

        /// <summary>
        /// Widens the mapped range on both sides so that equal ScaleMin and ScaleMax still give the
        /// shader a nonzero span: with both at 5, the shader gets 4.9999 and 5.0001.
        /// </summary>
        public const float MinMaxOffset = 0.0001f;

        private uint[] _indices = new uint[0];

        #endregion

        #region ---------- ctor ----------------------------------------------------------------

        public ValuedPolygon()
        {
            VectorDotsVisible = true;
        }

        #endregion

        #region ---------- public methods ------------------------------------------------------

        public void SetIndices(uint[] indices)
        {
            _indices = indices;
        }

        #endregion

        #region ---------- private & internal methods ------------------------------------------

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            // An empty index list or a missing shader ends rendering early, so highlighted nodes,
            // vectors and text are skipped too.
            if (_indices.Length == 0 || activeShader == null)
            {
                return;
            }
            activeShader.SetUniformFloat("minValue", ScaleMin - MinMaxOffset);
            activeShader.SetUniformFloat("maxValue", ScaleMax + MinMaxOffset);
            activeShader.SetUniformBool("circularMapping", CircularScaleEnabled);
            renderService.SetCurrentLayer(LayerType.BackgroundBelow);
            // forward positions to the shader
            var positionArray = ExtractPositionsFromNodes(Nodes, renderService.ZIndex);
            // convert indices to a proper array
            var vertexIndices = _indices.ToArray();
            if (DisplayMode == ValuedPolygonDisplayMode.PolygonWithMesh || DisplayMode == ValuedPolygonDisplayMode.PolygonOnly)
            { // render values
                var valueArray = ExtractValuesFromNodes(Nodes);
                renderService.RenderValuedTriangles(positionArray, valueArray, vertexIndices, activeShader.GetAttributeLocation(ColorMapperShader.ValueAttribute));
            }
            // deactivate the shader
            activeShader.DeactivateShader();
            // The shader is already off here, so the mesh is drawn in flat MeshColor as an outline
            // over the same indices as the fill.
            if (DisplayMode == ValuedPolygonDisplayMode.PolygonWithMesh || DisplayMode == ValuedPolygonDisplayMode.MeshOnly)
            { // render mesh outline
                renderService.RenderColoredTriangles(positionArray, MeshColor, vertexIndices, true);
            }
            // render valid nodes that have been flagged as to be rendered
            var nodesToRender = Nodes.Where((item, id) => item.Appearance == NodeAppearanceType.Highlighted || id == AutoSelectedNodeId);
            // Only nodes flagged Highlighted, or at index AutoSelectedNodeId, are drawn; in Bare
            // mode these, the vectors and the text are all that appear.
            foreach (var item in nodesToRender.ToArray())
            {
                if (item.IsValid)
                {
                    item.Render(renderingSettings, renderService);
                    // The extra label is added for every drawn node, highlighted ones included,
                    // but not where the node already shows its value.
                    if (AlwaysShowAutoSelectedNodeValue && !item.IsValueShown)
                    {
                        item.RenderValueLabel(renderingSettings, renderService);
                    }
                }
            }
            RenderVectors(renderService, renderingSettings);
            // possibly display text
            RenderText(renderService, renderingSettings);
            // and reactivate the shader again
            activeShader.ActivateShader();
        }

        /// <summary>
        /// Tests against the axis-aligned box of the valid nodes, rounded outward to whole units.
        /// Nodes with X from 1.2 to 3.7 give a box from 1 to 4, so X = 3.9 still hits. With no
        /// valid node it reports a miss.
        /// </summary>
        internal bool HitTest(PointF location)
        {
            var realNodes = Nodes.Where(item => item.IsValid).ToArray();
            if (realNodes.Length == 0)
            {
                return false;
            }
            var minX = (float)Math.Floor(realNodes.Min(item => item.Position.X));
            var maxX = (float)Math.Ceiling(realNodes.Max(item => item.Position.X));
            var minY = (float)Math.Floor(realNodes.Min(item => item.Position.Y));
            var maxY = (float)Math.Ceiling(realNodes.Max(item => item.Position.Y));
            return location.X >= minX && location.X <= maxX && location.Y >= minY && location.Y <= maxY;
        }

        #endregion
    }
}
