/*
 * These are drawable 2D canvas items, all drawn through GLRenderingService2D: a labelled cross
 * marker with an optional vector, a small node marker, a polygon base that holds node markers plus
 * vectors for each node, and a translucent rectangle that can be hit-tested, resized and moved.
 * NamedMarker, NodeMarker and TransparentRect each draw in DoRender, which first copies the zoom
 * factor from GLRenderingSettings into the item so that sizes and offsets computed later scale
 * with it. Each draw call lands on the layer most recently chosen with SetCurrentLayer. Labels are
 * skipped when HideLabels is set, unless AlwaysShowLabels is true. For the rectangle, HitTest
 * feeds both MapHitResultToCursor and ModifyRectangle, and it uses the zoom stored by the previous
 * render.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OpenGLCanvas2DProps.Components
{
    /// <summary>
    /// A cross-shaped marker with an optional Name and Info label and an optional vector. When
    /// ArrowDirectionVector is set, an arrow tip is drawn instead of the cross.
    /// </summary>
    public class NamedMarker : MarkerComponent
    {
        public static readonly float DefaultSize = 30f;
        /// <summary>
        /// Used both as the stroke Width of the cross and as the initial VectorWidth.
        /// </summary>
        public static readonly float DefaultWidth = 5f;
        public static readonly float DefaultVectorArrowSize = 15f;

        public static readonly Color DefaultColor = Color.BlueViolet;
        public static readonly Color DefaultTextColor = Color.Gold;
        public static readonly Color DefaultVectorColor = Color.LightBlue;

        /// <summary>
        /// One static Font instance is shared by every NamedMarker. PolygonComponent also uses it
        /// for its name label.
        /// </summary>
        public static readonly Font DefaultFontType = new Font("Verdana", 12.0f, FontStyle.Bold);


        /// <summary>
        /// Every shorter constructor forwards to the four-argument one. A missing name or info
        /// becomes null, a missing position becomes PointF.Empty and a missing colour becomes
        /// DefaultColor.
        /// </summary>
        public NamedMarker()
            : this(null, null, PointF.Empty, NamedMarker.DefaultColor) { }
        public NamedMarker(string name)
            : this(name, null, PointF.Empty, NamedMarker.DefaultColor) { }
        public NamedMarker(PointF position)
            : this(null, null, position, NamedMarker.DefaultColor) { }
        public NamedMarker(string name, PointF position)
            : this(name, null, position, NamedMarker.DefaultColor) { }
        public NamedMarker(string name, PointF position, Color color)
            : this(name, null, position, color) { }
        public NamedMarker(string name, string info)
            : this(name, info, PointF.Empty, NamedMarker.DefaultColor) { }
        public NamedMarker(string name, string info, PointF position)
            : this(name, info, position, NamedMarker.DefaultColor) { }
        /// <summary>
        /// Vector and ArrowDirectionVector stay empty, so a new marker draws a plain cross with no
        /// vector. Zoom starts at 1 and is replaced on the first render.
        /// </summary>
        public NamedMarker(string name, string info, PointF position, Color color)
        {
            IsEnabled = true;
            Name = name;
            Info = info;
            Position = position;
            Size = NamedMarker.DefaultSize;
            Width = NamedMarker.DefaultWidth;
            Zoom = 1.0f;
            GrabFactor = 1.0f;
            MarkerColor = color;
            TextColor = NamedMarker.DefaultTextColor;
            VectorColor = NamedMarker.DefaultVectorColor;
            VectorWidth = NamedMarker.DefaultWidth;
            VectorArrowSize = NamedMarker.DefaultVectorArrowSize;
        }

        public bool IsEnabled { get; set; }

        public string Name { get; set; }

        public string Info { get; set; }

        public float Width { get; set; }
        public Color TextColor { get; set; }
        /// <summary>
        /// Given in canvas units before VectorMultiplier is applied. An empty vector, or one that
        /// scales to empty, draws nothing.
        /// </summary>
        public PointF Vector { get; set; }
        public Color VectorColor { get; set; }
        public float VectorWidth { get; set; }
        public float VectorArrowSize { get; set; }
        /// <summary>
        /// When true, a faded copy of the marker is drawn at Position minus the vector, and the
        /// vector is drawn from that copy toward the marker.
        /// </summary>
        public bool VectorReversed { get; set; }
        public PointF ArrowDirectionVector { get; set; }


        /// <summary>
        /// For example, Width 5 at zoom 2 gives a stroke of 10.
        /// </summary>
        private float ActualWidth { get { return Width * Zoom; } }

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            // This must run before anything else in the method, because ActualWidth, the label
            // offsets and the outline calls all read Zoom.
            this.Zoom = renderingSettings.ZoomFactor;

            this.RenderTemplate(renderingSettings, renderService);

            // For example, Vector (2, -1) with multiplier 10 becomes (20, -10). A multiplier of 0
            // yields an empty vector, so the whole vector branch is skipped.
            float multiplier = renderingSettings.VectorMultiplier;
            PointF vector = new PointF(this.Vector.X * multiplier, this.Vector.Y * multiplier);

            if (!vector.IsEmpty)
            {
                if (this.VectorReversed)
                {
                    float oldTransparency = renderService.Transparency;
                    // Transparency moves halfway toward 1.0, so 0.2 becomes 0.6. The old value is
                    // restored before the vector is drawn, so only the ghost cross is faded.
                    renderService.Transparency = oldTransparency + (1.0f - oldTransparency) * 0.5f;

                    // Because newPosition plus vector equals Position, the reversed arrow ends
                    // exactly at the marker.
                    PointF newPosition = new PointF(this.Position.X - vector.X, this.Position.Y - vector.Y);

                    renderService.SetCurrentLayer(LayerType.Additional_2);
                    renderService.RenderGradientCross(newPosition, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.MarkerColor, this.ActualSize, this.ActualWidth);
                    renderService.RenderDuoColorCrossOutline(newPosition, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.BackgroundColor, this.BackgroundInvertedColor, this.ActualSize, this.ActualWidth, this.Zoom);
                    renderService.Transparency = oldTransparency;

                    renderService.SetCurrentLayer(LayerType.Additional_3);
                    // Only the arrow head size follows the zoom factor. VectorWidth is passed
                    // unscaled.
                    renderService.RenderVector(newPosition, vector, this.VectorColor, this.VectorWidth, false, this.VectorArrowSize * renderingSettings.ZoomFactor);
                }
                else
                {
                    renderService.SetCurrentLayer(LayerType.Additional_3);
                    renderService.RenderVector(this.Position, vector, this.VectorColor, this.VectorWidth, false, this.VectorArrowSize * renderingSettings.ZoomFactor);
                }
            }

            // The marker itself goes on Additional_2, and the vector above was drawn on
            // Additional_3.
            renderService.SetCurrentLayer(LayerType.Additional_2);

            if (this.ArrowDirectionVector.IsEmpty)
            {
                renderService.RenderGradientCross(this.Position, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.MarkerColor, this.ActualSize, this.ActualWidth);
                renderService.RenderDuoColorCrossOutline(this.Position, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.BackgroundColor, this.BackgroundInvertedColor, this.ActualSize, this.ActualWidth, this.Zoom);
            }
            else
            {
                // The arrow tip uses half the cross size, so both shapes have a similar extent.
                renderService.RenderGradientArrowTip(this.Position, this.ArrowDirectionVector, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.MarkerColor, this.ActualSize * 0.5f, this.ActualWidth);
                renderService.RenderDuoColorArrowTipOutline(this.Position, this.ArrowDirectionVector, this.BackgroundColor, this.BackgroundInvertedColor, this.ActualSize * 0.5f, this.ActualWidth, this.Zoom);
            }

            if (!renderingSettings.HideLabels || this.AlwaysShowLabels)
            {
                // The offset is the stroke width plus 2, scaled by zoom. Width 5 at zoom 1 gives
                // 7, and at zoom 2 gives 14.
                float offsetY = (this.Width + 2.0f) * this.Zoom;

                if (!string.IsNullOrEmpty(this.Name))
                {
                    // The name is shifted by offsetY along the X axis orientation and against the
                    // Y axis orientation. This places it diagonally off the cross, whichever way
                    // the axes are flipped.
                    PointF labelPosition = this.Position + new SizeF(renderingSettings.XAxisOrientation.X * offsetY, renderingSettings.XAxisOrientation.Y * offsetY) - new SizeF(renderingSettings.YAxisOrientation.X * offsetY, renderingSettings.YAxisOrientation.Y * offsetY);
                    renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, this.Name, labelPosition, this.TextColor, renderService.GetTextSize(NamedMarker.DefaultFontType, this.Name));
                }

                if (!string.IsNullOrEmpty(this.Info))
                {
                    // The extra shift is the text height minus 4, scaled by zoom. For example, a
                    // height of 20 at zoom 1 adds 16, so the info sits 23 units along the Y
                    // orientation instead of 7, away from the name label on the opposite side.
                    float offsetX = !string.IsNullOrEmpty(this.Info) ? (renderService.GetTextSize(NamedMarker.DefaultFontType, this.Info).Height - 4.0f) * this.Zoom : 0.0f;
                    PointF labelPosition = this.Position + new SizeF(renderingSettings.XAxisOrientation.X * offsetY, renderingSettings.XAxisOrientation.Y * offsetY) + new SizeF(renderingSettings.YAxisOrientation.X * (offsetY + offsetX), renderingSettings.YAxisOrientation.Y * (offsetY + offsetX));
                    renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, this.Info, labelPosition, this.TextColor, renderService.GetTextSize(NamedMarker.DefaultFontType, this.Info));
                }
            }
        }

        internal NamedMarker Clone()
        {
            // MemberwiseClone makes a shallow copy. PointF and Color values are copied by value,
            // and reference members such as strings are shared.
            return this.MemberwiseClone() as NamedMarker;
        }
    }

    /// <summary>
    /// A small node marker for polygon vertices. It draws as a square, or as a diamond for the
    /// First appearance, coloured by Appearance, with an optional value label.
    /// </summary>
    public class NodeMarker : MarkerComponent
    {
        public static readonly float DefaultSize = 6.25f;

        public static readonly Font DefaultFontType = new Font("Verdana", 12.0f, FontStyle.Bold);

        public static readonly Color DefaultColor = Color.Green;
        public static readonly Color DefaultFirstColor = Color.Indigo;
        public static readonly Color DefaultLastColor = Color.PaleGreen;
        public static readonly Color DefaultHighlightedColor = Color.LimeGreen;
        public static readonly Color DefaultTextColor = Color.White;


        public NodeMarker()
            : this(PointF.Empty, 0.0f, NodeMarker.DefaultColor) { }
        public NodeMarker(PointF position)
            : this(position, 0.0f, NodeMarker.DefaultColor) { }
        public NodeMarker(PointF position, float value)
            : this(position, value, NodeMarker.DefaultColor) { }
        public NodeMarker(PointF position, float value, Color color)
        {
            // New nodes are valid. PolygonComponent skips invalid nodes when drawing vectors,
            // anchor dots and the name label.
            this.IsValid = true;
            this.Position = position;
            this.Value = value;
            this.Size = NodeMarker.DefaultSize;
            this.Zoom = 1.0f;
            this.GrabFactor = 2.5f;
            this.MarkerColor = color;
            this.FirstMarkerColor = NodeMarker.DefaultFirstColor;
            this.LastMarkerColor = NodeMarker.DefaultLastColor;
            this.HighlightedMarkerColor = NodeMarker.DefaultHighlightedColor;
            this.TextColor = NodeMarker.DefaultTextColor;
        }


        /// <summary>
        /// ExtractPositionsFromNodes and ExtractValuesFromNodes still include invalid nodes, so
        /// array indices stay aligned with Nodes.
        /// </summary>
        public bool IsValid { get; set; }

        public bool IsValueShown { get; set; }

        public float Value { get; set; }

        /// <summary>
        /// When set, the suffix is appended in parentheses after the number.
        /// </summary>
        public string ValueSuffix { get; set; }

        public Color FirstMarkerColor { get; set; }

        public Color LastMarkerColor { get; set; }

        public Color HighlightedMarkerColor { get; set; }

        public Color TextColor { get; set; }

        public NodeAppearanceType Appearance { get; set; }


        /// <summary>
        /// Returns early when labels are hidden. Otherwise it formats Value, measures the text and
        /// places it as a label next to the node.
        /// </summary>
        internal void RenderValueLabel(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            if (renderingSettings.HideLabels && !this.AlwaysShowLabels)
                return;

            // F3 always gives three decimals in the current culture: 1.5 with suffix "m" becomes
            // "1.500 (m)".
            string text = this.Value.ToString("F3");

            if (!string.IsNullOrEmpty(this.ValueSuffix))
                text = text + " (" + this.ValueSuffix + ")";

            SizeF textSize = renderService.GetTextSize(DefaultFontType, text);
            // The offset uses Size, not ActualSize. During DoRender, non-First nodes have Size
            // raised by 2.5, so the default offset is (6.25 + 2.5) * 1.25 = 10.9375.
            PointF labelPosition = renderService.PositionTextAsLabelToPoint(renderingSettings, this.Position, textSize, this.Size * 1.25f, false);
            renderService.RenderTextWithBackground(DefaultFontType, text, labelPosition, this.TextColor, textSize);
        }


        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            this.Zoom = renderingSettings.ZoomFactor;

            this.RenderTemplate(renderingSettings, renderService);

            // Size is raised for this render only and lowered again at the end of the method. Any
            // early return added between these points must also undo it, or the node grows on
            // every frame.
            if (this.Appearance != NodeAppearanceType.First)
                this.Size += 2.5f;

            float positionX = this.Position.X;
            float positionY = this.Position.Y;
            // This is read after the temporary enlargement, so square nodes use the larger size.
            float markerSize = this.ActualSize;

            renderService.SetCurrentLayer(LayerType.Additional_2);

            if (this.Appearance != NodeAppearanceType.First)
            {
                renderService.RenderDuoColorOrthoQuadOutline(this.Position, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, this.BackgroundColor, this.BackgroundInvertedColor, markerSize, this.Zoom);
            }
            else
            {
                // The background diamond's half-diagonal is half the marker size plus 2 * Zoom. A
                // markerSize of 10 at zoom 1 gives 7, which leaves a 2-unit border around the fill
                // diamond with half-diagonal 5.
                float markerSizeHalf = markerSize * 0.5f + (2.0f * this.Zoom);
                // The vertices are left, top, right and bottom, built on raw X and Y. They do not
                // follow the axis orientation the way the square path does.
                renderService.RenderQuad(new PointF(positionX - markerSizeHalf, positionY), new PointF(positionX, positionY - markerSizeHalf), new PointF(positionX + markerSizeHalf, positionY), new PointF(positionX, positionY + markerSizeHalf), this.BackgroundColor);
            }

            Color color = this.MarkerColor;
            // Any Appearance value other than the three listed keeps MarkerColor.
            switch (this.Appearance)
            {
                case NodeAppearanceType.First: color = this.FirstMarkerColor; break;
                case NodeAppearanceType.Last: color = this.LastMarkerColor; break;
                case NodeAppearanceType.Highlighted: color = this.HighlightedMarkerColor; break;
            }

            if (this.Appearance != NodeAppearanceType.First)
            {
                renderService.RenderGradientOrthoQuad(this.Position, renderingSettings.XAxisOrientation, renderingSettings.YAxisOrientation, markerSize, color);
            }
            else
            {
                renderService.RenderQuad(new PointF(positionX - markerSize * 0.5f, positionY), new PointF(positionX, positionY - markerSize * 0.5f), new PointF(positionX + markerSize * 0.5f, positionY), new PointF(positionX, positionY + markerSize * 0.5f), color);
            }

            // Only nodes with IsValueShown set draw the label. RenderValueLabel then applies the
            // HideLabels check itself.
            if (this.IsValueShown)
            {
                this.RenderValueLabel(renderingSettings, renderService);
            }

            if (this.Appearance != NodeAppearanceType.First)
                this.Size -= 2.5f;
        }
    }

    /// <summary>
    /// Base for polygon-like components. It holds an ordered list of NodeMarker vertices, primary
    /// and secondary vector arrays matched to nodes by index, and helpers that draw vectors and a
    /// centred name, or flatten nodes into float arrays.
    /// </summary>
    public abstract class PolygonComponent : GLComponentBase
    {
        public static readonly float DefaultVectorWidth = 1.25f;
        public static readonly float DefaultVectorArrowSize = 12.5f;

        public static readonly Color DefaultVectorAnchorColor = Color.LightGray;
        public static readonly Color DefaultVectorColor = Color.White;
        public static readonly Color DefaultTextColor = Color.Gold;

        public bool VectorDotsVisible { get; set; }
        public string Name { get; set; }


        /// <summary>
        /// Entry i belongs to Nodes[i]. Entries past the end of Nodes are ignored when drawing.
        /// </summary>
        protected PointF[] PrimaryVectors { get; set; } = new PointF[] { };
        protected PointF[] SecondaryVectors { get; set; } = new PointF[] { };


        /// <summary>
        /// The array is stored by reference, so later edits by the caller appear on the next
        /// render. It must not be null, because RenderVectors reads its Length.
        /// </summary>
        public void SetPrimaryVectors(PointF[] vectors)
        {
            this.PrimaryVectors = vectors;
        }

        public void SetSecondaryVectors(PointF[] vectors)
        {
            this.SecondaryVectors = vectors;
        }

        public List<NodeMarker> Nodes { get; } = new List<NodeMarker>();

        public Color VectorAnchorColor { get; set; } = PolygonComponent.DefaultVectorAnchorColor;
        public Color VectorColor { get; set; } = PolygonComponent.DefaultVectorColor;
        public float VectorWidth { get; set; } = PolygonComponent.DefaultVectorWidth;
        public float VectorArrowSize { get; set; } = PolygonComponent.DefaultVectorArrowSize;
        public bool VectorsBidirectional { get; set; } = true;

        public Color TextColor { get; set; } = DefaultTextColor;



        /// <summary>
        /// Draws the anchor dots on Additional_4 and then every primary and secondary vector on
        /// Additional_5. All vectors are scaled by VectorMultiplier, and each starts at its node's
        /// position.
        /// </summary>
        protected void RenderVectors(GLRenderingService2D renderService, GLRenderingSettings renderingSettings)
        {
            float multiplier = renderingSettings.VectorMultiplier;
            // A zero or negative multiplier hides the dots as well as the vectors.
            if (multiplier <= 0.0f)
                return;

            if (this.VectorDotsVisible)
            {
                if (this.PrimaryVectors.Length > 0 || this.SecondaryVectors.Length > 0)
                {
                    // Dots go on every valid node whenever either array is non-empty, even on
                    // nodes without a vector. Their size is VectorWidth * 4, which is 5 by
                    // default.
                    PointF[] vectorAnchors = this.Nodes.Where(item => item.IsValid).Select(item => item.Position).ToArray();

                    renderService.SetCurrentLayer(LayerType.Additional_4);
                    renderService.RenderCircles(vectorAnchors, this.VectorAnchorColor, this.VectorWidth * 4.0f);
                }
            }

            renderService.SetCurrentLayer(LayerType.Additional_5);

            for (int index = 0; index < this.PrimaryVectors.Length; index++)
            {
                // A vector is skipped if it has no matching node or its node is invalid. For
                // example, 5 primary vectors with 3 nodes draw at most 3.
                if (index < this.Nodes.Count && this.Nodes[index].IsValid)
                {
                    PointF vectorCalculated = new PointF(this.PrimaryVectors[index].X * multiplier, this.PrimaryVectors[index].Y * multiplier);
                    renderService.RenderVector(this.Nodes[index].Position, vectorCalculated, this.VectorColor, this.VectorWidth, this.VectorsBidirectional, this.VectorArrowSize * renderingSettings.ZoomFactor);
                }
            }

            for (int index = 0; index < this.SecondaryVectors.Length; index++)
            {
                if (index < this.Nodes.Count && this.Nodes[index].IsValid)
                {
                    PointF vectorCalculated = new PointF(this.SecondaryVectors[index].X * multiplier, this.SecondaryVectors[index].Y * multiplier);
                    renderService.RenderVector(this.Nodes[index].Position, vectorCalculated, this.VectorColor, this.VectorWidth, this.VectorsBidirectional, this.VectorArrowSize * renderingSettings.ZoomFactor);
                }
            }
        }

        protected void RenderText(GLRenderingService2D renderService, GLRenderingSettings renderingSettings)
        {
            // Nothing is drawn without a Name. The label uses NamedMarker's shared font.
            if ((renderingSettings.HideLabels && !this.AlwaysShowLabels) || string.IsNullOrEmpty(this.Name))
                return;

            // Only valid nodes feed the centre. If none are valid, the method returns without
            // drawing.
            PointF[] positions = this.Nodes.Where(item => item.IsValid).Select(item => item.Position).ToArray();
            if (positions.Length == 0)
                return;

            PointF referencePoint = CanvasUtils.ComputePolygonCenter(positions);

            SizeF textSize = renderService.GetTextSize(NamedMarker.DefaultFontType, this.Name);
            PointF labelPosition = renderService.PositionTextWithPointAsCenter(renderingSettings, referencePoint, textSize);
            renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, this.Name, labelPosition, this.TextColor, textSize);
        }

        /// <summary>
        /// Flattens nodes into consecutive x, y, depth triples, with the same depth for every node.
        /// Two nodes give six floats, and an empty list gives an empty array.
        /// </summary>
        protected static float[] ExtractPositionsFromNodes(IList<NodeMarker> nodes, float depth)
        {
            int nodesCount = nodes.Count;
            if (nodesCount == 0)
                return new float[] { };

            List<float> returnPoints = new List<float>(nodesCount * 3);
            foreach (NodeMarker node in nodes)
            {
                returnPoints.Add(node.Position.X);
                returnPoints.Add(node.Position.Y);
                returnPoints.Add(depth);
            }
            return returnPoints.ToArray();
        }

        /// <summary>
        /// Returns one value per node in list order, so index i lines up with triple i from
        /// ExtractPositionsFromNodes.
        /// </summary>
        protected static float[] ExtractValuesFromNodes(IList<NodeMarker> nodes)
        {
            List<float> returnValues = new List<float>(nodes.Count);
            foreach (NodeMarker node in nodes)
            {
                returnValues.Add(node.Value);
            }
            return returnValues.ToArray();
        }
    }

    /// <summary>
    /// An axis-aligned translucent rectangle centred on Position. It has an outline, an optional
    /// centred name, and edge and inside hit-testing so it can be dragged or resized.
    /// </summary>
    public class TransparentRect : GLComponentBase
    {
        public static readonly float DefaultWidth = 7.5f;
        public static readonly Color DefaultColor = Color.WhiteSmoke;
        public static readonly Color DefaultTextColor = Color.Yellow;

        public static readonly Font DefaultFontType = new Font("Verdana", 12.0f, FontStyle.Bold);


        public TransparentRect()
            : this(PointF.Empty, 100, 100) { }
        public TransparentRect(PointF position, float width = 100, float height = 100)
        {
            IsEnabled = true;
            Position = position;
            Width = width;
            Height = height;
            // Black at alpha 100 of 255, so the content behind shows through.
            SquareColor = Color.FromArgb(100, 0, 0, 0);
            OutlineWidth = DefaultWidth;
            OutlineColor = DefaultColor;
            TextColor = DefaultTextColor;
        }


        public bool IsEnabled { get; set; }

        /// <summary>
        /// This is the centre of the rectangle, not a corner. The edges lie Width/2 and Height/2
        /// away from it.
        /// </summary>
        public PointF Position { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public Color SquareColor { get; set; }
        public Color OutlineColor { get; set; }
        public float OutlineWidth { get; set; }
        public string Name { get; set; }
        public Color TextColor { get; set; }

        /// <summary>
        /// Stays 0 until RenderRectangle first runs. Before that, HitTest treats the edge bands as
        /// zero thickness.
        /// </summary>
        private float Zoom { get; set; }

        private float ActualOutlineWidth { get { return OutlineWidth * Zoom; } }


        /// <summary>
        /// Only OutlineColor is restored. Size, position and fill are kept.
        /// </summary>
        public void Reset()
        {
            OutlineColor = DefaultColor;
        }

        protected void RenderRectangle(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            Zoom = renderingSettings.ZoomFactor;

            renderService.SetCurrentLayer(LayerType.Main);

            renderService.RenderOrthoQuad(Position, new SizeF(Width, Height), SquareColor);

            PointF positionTopLeft = new PointF(Position.X - (Width * 0.5f), Position.Y - (Height * 0.5f));
            PointF positionTopRight = new PointF(Position.X + (Width * 0.5f), Position.Y - (Height * 0.5f));
            PointF positionBottomLeft = new PointF(Position.X - (Width * 0.5f), Position.Y + (Height * 0.5f));
            PointF positionBottomRight = new PointF(Position.X + (Width * 0.5f), Position.Y + (Height * 0.5f));

            // Each outline segment is extended by half the zoomed outline width at both ends, so
            // the strokes overlap at the corners instead of leaving notches.
            float halfOfOutlineWidth = OutlineWidth * 0.5f * Zoom;

            renderService.SetCurrentLayer(LayerType.Additional_1);
            renderService.RenderLine(new PointF(positionTopLeft.X - halfOfOutlineWidth, positionTopLeft.Y), new PointF(positionTopRight.X + halfOfOutlineWidth, positionTopRight.Y), OutlineColor, OutlineWidth, false);
            renderService.RenderLine(new PointF(positionBottomLeft.X, positionBottomLeft.Y + halfOfOutlineWidth), new PointF(positionTopLeft.X, positionTopLeft.Y - halfOfOutlineWidth), OutlineColor, OutlineWidth, false);
            renderService.RenderLine(new PointF(positionTopRight.X, positionTopRight.Y - halfOfOutlineWidth), new PointF(positionBottomRight.X, positionBottomRight.Y + halfOfOutlineWidth), OutlineColor, OutlineWidth, false);
            renderService.RenderLine(new PointF(positionBottomRight.X + halfOfOutlineWidth, positionBottomRight.Y), new PointF(positionBottomLeft.X - halfOfOutlineWidth, positionBottomLeft.Y), OutlineColor, OutlineWidth, false);
        }

        /// <summary>
        /// Virtual so subclasses can change how the name is drawn. The base version centres it on
        /// Position.
        /// </summary>
        protected virtual void RenderName(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            if ((renderingSettings.HideLabels && !this.AlwaysShowLabels) || string.IsNullOrEmpty(this.Name))
                return;

            SizeF textSize = renderService.GetTextSize(TransparentRect.DefaultFontType, this.Name);
            PointF labelPosition = renderService.PositionTextWithPointAsCenter(renderingSettings, this.Position, textSize);
            renderService.RenderTextWithBackground(TransparentRect.DefaultFontType, this.Name, labelPosition, this.TextColor, textSize);
        }

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            this.RenderRectangle(renderingSettings, renderService);
            this.RenderName(renderingSettings, renderService);
        }

        /// <summary>
        /// Applies a drag from oldLocation to newLocation according to which parts HitTest
        /// reported. Top or bottom changes height and left or right changes width, with top winning
        /// over bottom and left over right. Only a pure Inside result moves the whole rectangle.
        /// Sizes never drop below the larger of 5 and the given minimum.
        /// </summary>
        internal void ModifyRectangle(HitResult hitResult, PointF hitOffset, PointF oldLocation, PointF newLocation, bool symmetricHeight = false, bool symmetricWidth = false, float minHeight = 0.0f, float minWidth = 0.0f)
        {
            // Modify height based on resulting hit type.
            if (hitResult.HasFlag(HitResult.EdgeTop))
            {
                // Positive when the pointer moved toward smaller Y, which grows the rectangle from
                // the top.
                float changeY = oldLocation.Y - newLocation.Y;
                if (!symmetricHeight)
                {
                    // This limits shrinking so that Height cannot fall below max(5, minHeight).
                    // For example, Height 20 dragged down 30 gives changeY -30, clamped to 5 - 20
                    // = -15, so Height ends at 5.
                    changeY = Math.Max(changeY, Math.Max(5.0f, minHeight) - Height);
                    Height = Math.Max(Math.Max(Height + changeY, 5.0f), minHeight);
                    // The centre moves by half the change, so the bottom edge stays put. For
                    // example, Height 100 dragged up 10 becomes 110, and the centre rises by 5.
                    Position = new PointF(Position.X, Position.Y - (Height == 0 ? changeY : changeY / 2.0f));
                }
                else
                {
                    // In symmetric mode the centre stays fixed and the change is doubled, so both
                    // opposite edges move together.
                    Height = Math.Max(Math.Max(Height + (changeY * 2.0f), 5.0f), minHeight);
                }
            }
            else if (hitResult.HasFlag(HitResult.EdgeBottom))
            {
                // Dragging the bottom down from Y 150 to 160 gives -10. Height then grows to 110,
                // and the centre moves down by 5, so the top stays.
                float changeY = oldLocation.Y - newLocation.Y;
                if (!symmetricHeight)
                {
                    // This limits how far the edge may move inward, keeping Height at least max(5,
                    // minHeight).
                    changeY = Math.Min(changeY, Height - Math.Max(5.0f, minHeight));
                    Height = Math.Max(Math.Max(Height - changeY, 5.0f), minHeight);
                    Position = new PointF(Position.X, Position.Y - (Height == 0.0f ? changeY : changeY / 2.0f));
                }
                else
                {
                    Height = Math.Max(Math.Max(Height - (changeY * 2.0f), 5.0f), minHeight);
                }
            }

            // Modify width based on resulting hit type.
            if (hitResult.HasFlag(HitResult.EdgeLeft))
            {
                // Mirrors the top-edge logic on X. Moving left gives a positive change, which
                // widens the rectangle while the right edge stays fixed.
                float changeX = oldLocation.X - newLocation.X;
                if (!symmetricWidth)
                {
                    changeX = Math.Max(changeX, Math.Max(5.0f, minWidth) - Width);
                    Width = Math.Max(Math.Max(Width + changeX, 5.0f), minWidth);
                    Position = new PointF(Position.X - (Width == 0 ? changeX : changeX / 2.0f), Position.Y);
                }
                else
                {
                    Width = Math.Max(Math.Max(Width + (changeX * 2.0f), 5.0f), minWidth);
                }
            }
            else if (hitResult.HasFlag(HitResult.EdgeRight))
            {
                // Mirrors the bottom-edge logic on X. Moving right gives a negative change, which
                // widens the rectangle while the left edge stays fixed.
                float changeX = oldLocation.X - newLocation.X;
                if (!symmetricWidth)
                {
                    changeX = Math.Min(changeX, Width - Math.Max(5.0f, minWidth));
                    Width = Math.Max(Math.Max(Width - changeX, 5.0f), minWidth);
                    Position = new PointF(Position.X - (Width == 0.0f ? changeX : changeX / 2.0f), Position.Y);
                }
                else
                {
                    Width = Math.Max(Math.Max(Width - (changeX * 2.0f), 5.0f), minWidth);
                }
            }

            // Move whole rectangle based on resulting hit type.
            if (hitResult == HitResult.Inside)
            {
                // hitOffset is added to the pointer location to give the new centre, so the caller
                // chooses how the grab point relates to the centre.
                Position = new PointF(newLocation.X + hitOffset.X, newLocation.Y + hitOffset.Y);
            }
        }


        /// <summary>
        /// Corner combinations map to diagonal cursors, single edges to vertical or horizontal
        /// resize cursors, and pure interior to the move cursor. Anything else returns null.
        /// </summary>
        internal static Cursor MapHitResultToCursor(HitResult result)
        {
            if ((result.HasFlag(HitResult.EdgeTop) && result.HasFlag(HitResult.EdgeLeft)) ||
                (result.HasFlag(HitResult.EdgeBottom) && result.HasFlag(HitResult.EdgeRight)))
            {
                return Cursors.SizeNWSE;
            }
            else if ((result.HasFlag(HitResult.EdgeTop) && result.HasFlag(HitResult.EdgeRight)) ||
                     (result.HasFlag(HitResult.EdgeBottom) && result.HasFlag(HitResult.EdgeLeft)))
            {
                return Cursors.SizeNESW;
            }
            else if (result.HasFlag(HitResult.EdgeTop) || result.HasFlag(HitResult.EdgeBottom))
            {
                return Cursors.SizeNS;
            }
            else if (result.HasFlag(HitResult.EdgeLeft) || result.HasFlag(HitResult.EdgeRight))
            {
                return Cursors.SizeWE;
            }
            else if (result.HasFlag(HitResult.Inside))
            {
                return Cursors.SizeAll;
            }

            return null;
        }

        /// <summary>
        /// Combines flags: each edge band is centred on its edge, one zoomed outline width thick,
        /// and extended by half that width past both corners. Near a corner, two edge flags are set
        /// at once.
        /// </summary>
        internal HitResult HitTest(PointF location)
        {
            HitResult result = HitResult.Outside;

            // This depends on Zoom from the most recent RenderRectangle call.
            float halfOfOutlineWidth = OutlineWidth / 2.0f * Zoom;

            // Bottom edge hittest.
            if (PointInRegionTest(location, new PointF(Position.X - Width / 2.0f - halfOfOutlineWidth, Position.Y + Height / 2.0f - halfOfOutlineWidth), Width + ActualOutlineWidth, ActualOutlineWidth))
            {
                result |= HitResult.EdgeBottom;
            }

            // Top edge hittest.
            if (PointInRegionTest(location, new PointF(Position.X - Width / 2.0f - halfOfOutlineWidth, Position.Y - Height / 2.0f - halfOfOutlineWidth), Width + ActualOutlineWidth, ActualOutlineWidth))
            {
                result |= HitResult.EdgeTop;
            }

            // Right edge hittest.
            if (PointInRegionTest(location, new PointF(Position.X + Width / 2.0f - halfOfOutlineWidth, Position.Y - Height / 2.0f - halfOfOutlineWidth), ActualOutlineWidth, Height + ActualOutlineWidth))
            {
                result |= HitResult.EdgeRight;
            }

            // Left edge hittest.
            if (PointInRegionTest(location, new PointF(Position.X - Width / 2.0f - halfOfOutlineWidth, Position.Y - Height / 2.0f - halfOfOutlineWidth), ActualOutlineWidth, Height + ActualOutlineWidth))
            {
                result |= HitResult.EdgeLeft;
            }

            // Inside of square hittest.
            if (PointInRegionTest(location, new PointF(Position.X - Width / 2.0f, Position.Y - Height / 2.0f), Width, Height))
            {
                // Inside is added on top of any edge flags. A point on the inner half of an edge
                // band therefore reports both the edge and Inside.
                result |= HitResult.Inside;
            }

            return result;
        }

        /// <summary>
        /// The test is inclusive, and the left and top bounds are floored while the right and
        /// bottom are ceiled. For example, topLeft.X 10.4 with width 5 accepts X from 10 to 16.
        /// </summary>
        public static bool PointInRegionTest(PointF point, PointF topLeft, float width, float height)
        {
            return
                point.X >= Math.Floor(topLeft.X) &&
                point.X <= Math.Ceiling(topLeft.X + width) &&
                point.Y >= Math.Floor(topLeft.Y) &&
                point.Y <= Math.Ceiling(topLeft.Y + height);
        }
    }
}
