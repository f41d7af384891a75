/*
 * Draws a polygon built from its valid nodes: node markers first, then a translucent fill on the
 * opaque-fill layer, then black edges on the lines layer, and finally vectors and text. When
 * IsUnfinished is set, the closing edge is skipped, the edge into the last node is drawn at half
 * width, and the first and last nodes get their own appearances. Invalid nodes are left out of the
 * fill and the hit test, and no edge touching one is drawn.
 */
using System;
using System.Drawing;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Components
{
    public class ColoredPolygon : PolygonComponent
    {
        public const float LineWidth = 2.5f;
        public static readonly Color DefaultBaseColor = Color.Gray;
        public static readonly Color DefaultLineColor = System.Drawing.Color.Black;

        public ColoredPolygon()
            : this(DefaultBaseColor, 0.5f)
        { }

        /// <summary>
        /// Opacity is a fraction from 0 to 1 and is multiplied by 255 to give the fill alpha, so
        /// 0.5 gives 127. It must stay in that range, because Color.FromArgb throws for an alpha
        /// outside 0..255.
        /// </summary>
        public ColoredPolygon(Color baseColor, float opacity = 0.5f)
        {
            BaseColor = baseColor;
            Opacity = opacity;
            VectorDotsVisible = false;
        }

        public Color BaseColor { get; set; }

        public float Opacity { get; set; }

        public bool IsUnfinished { get; set; }

        public bool HideNodes { get; set; }

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService,
            ManagedShader activeShader)
        {
            // Invalid nodes are dropped, so in the fill the neighbours on either side of one are
            // joined directly.
            var positionData = Nodes.Where(item => item.IsValid).Select(item => item.Position).ToArray();

            // First everything on nodes layer
            if (!HideNodes)
            {
                foreach (var node in Nodes)
                {
                    if (node.IsValid)
                    {
                        // Last is checked before First, so a single node under IsUnfinished gets
                        // the Last appearance. Appearance is rewritten on every render for each
                        // node that is drawn.
                        if (IsUnfinished && node == Nodes.Last())
                        {
                            node.Appearance = NodeAppearanceType.Last;
                        }
                        else if (IsUnfinished && node == Nodes.First())
                        {
                            node.Appearance = NodeAppearanceType.First;
                        }
                        else
                        {
                            node.Appearance = NodeAppearanceType.Normal;
                        }

                        node.Render(renderingSettings, renderService);
                    }
                }
            }

            // Then fill on fill layer
            renderService.SetCurrentLayer(LayerType.OpaqueFill);

            renderService.RenderPolygon(positionData, Color.FromArgb((int)(255*Opacity), BaseColor));

            // Then lines on lines layer
            renderService.SetCurrentLayer(LayerType.Lines);
            // Edge ii joins node ii to node ii+1, and the modulo wraps the last node back to node
            // 0. For example, 4 nodes with IsUnfinished give full-width edges 0-1 and 1-2, a
            // half-width edge 2-3 (ii == Count-2), and no edge 3-0.
            for (int ii = 0; ii < Nodes.Count; ++ii)
            {
                if (ii != Nodes.Count-1 || !IsUnfinished)
                {
                    if (Nodes[ii].IsValid && Nodes[(ii + 1) % Nodes.Count].IsValid)
                    {
                        renderService.RenderLine(Nodes[ii].Position, Nodes[(ii + 1)%Nodes.Count].Position,
                            DefaultLineColor, ii == Nodes.Count-2 && IsUnfinished ? LineWidth / 2f : LineWidth, false);
                    }
                }
            }

            RenderVectors(renderService, renderingSettings);
            RenderText(renderService, renderingSettings);
        }

        internal NodeMarker GetHitNodeIfAny(PointF location)
        {
            if (HideNodes)
            {
                return null;
            }

            // Walks the nodes in reverse, so where nodes overlap, the one later in the list wins.
            foreach (var node in Nodes.AsEnumerable().Reverse())
            {
                if (node.IsValid && node.HitTest(location))
                {
                    return node;
                }
            }
            return null;
        }

        internal bool HitTest(PointF location)
        {
            // Uses the same valid-node polygon the fill draws, and ignores HideNodes.
            var positionData = Nodes.Where(item => item.IsValid).Select(item => item.Position).ToArray();
            return CanvasUtils.PointInPolygonTest(location, positionData);
        }
    }
}
