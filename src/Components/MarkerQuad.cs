/*
 * Holds four markers as the corners of a quad, in a fixed array addressed through the Marker*Index
 * constants. It draws them as an optional template rectangle, a translucent fill, four edges, two
 * scaled vectors from the centre and up to three labels. Going round the perimeter, the corners
 * run 0, X, XY, Y, so the fill and the hit test pass them in that order, not in index order. The
 * centre is recomputed from the corners on each call unless SetCenter has pinned it; the pinned
 * point then also anchors the template, the vectors and the name label.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

#endregion

namespace OpenGLCanvas2DProps.Components
{
    /// <summary>
    /// This component represents a quad where each corner of the quad points to a position on an image. The first corner referenced as marker 0, the
    /// second one to the right of marker 0 is marker X, the third one below marker 0 is marker Y and the fourth and last one is marker XY.
    /// This component is used as a reference point to detect distances and rotations on a given image. It is the main mechanism to define orthogonal
    /// transformations in the image plane.
    /// </summary>
    public class MarkerQuad : GLComponentBase, IEnumerable<NamedMarker>
    {
        /// <summary>
        /// The array always has four slots. Rendering and hit testing read Position from every
        /// slot, so each slot must hold a marker.
        /// </summary>
        private readonly NamedMarker[] _markers = new NamedMarker[4];

        public static readonly Color DefaultLineColor = Color.Cyan;
        public static readonly Color DefaultTemplateColor = Color.Black;
        public static readonly Color DefaultVectorColor = Color.White;

        public static readonly float DefaultLineWidth = 2f;
        public static readonly float DefaultVectorWidth = 1.25f;

        /// <summary>
        /// These constants fix which slot each named corner uses. The indexer, the enumerator and
        /// IndexOf all follow this slot order.
        /// </summary>
        public const int Marker0Index = 0;
        public const int MarkerXIndex = 1;
        public const int MarkerYIndex = 2;
        public const int MarkerXyIndex = 3;

        public MarkerQuad() : this(new NamedMarker("0"), new NamedMarker("X"), new NamedMarker("Y"), new NamedMarker("XY"))
        {
            // Nothing
        }

        public MarkerQuad(NamedMarker firstMarker, NamedMarker secondMarker, NamedMarker thirdMarker, NamedMarker fourthMarker)
        {
            _markers[Marker0Index] = firstMarker;
            _markers[MarkerXIndex] = secondMarker;
            _markers[MarkerYIndex] = thirdMarker;
            _markers[MarkerXyIndex] = fourthMarker;
            IsEnabled = true;
            // The fill is black with alpha 50 out of 255, so the image stays visible through the
            // quad.
            FillColor = Color.FromArgb(50, 0, 0, 0);
            TextColor = Color.Gold;
            LineColor = DefaultLineColor;
            LineWidth = DefaultLineWidth;
            TemplateColor = DefaultTemplateColor;
            VectorColor = DefaultVectorColor;
            VectorWidth = DefaultVectorWidth;
        }

        #region Public Properties

        public bool IsEnabled { get; set; }

        public Color FillColor { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// The setter assigns both edge colours, while the getter reports only the primary one.
        /// </summary>
        public Color LineColor
        {
            get { return PrimaryLineColor; }
            set
            {
                PrimaryLineColor = value;
                SecondaryLineColor = value;
            }
        }

        /// <summary>
        /// The primary colour draws the 0-X and 0-Y edges, and the secondary colour the X-XY and
        /// Y-XY edges.
        /// </summary>
        public Color PrimaryLineColor { get; set; }

        public Color SecondaryLineColor { get; set; }

        public float LineWidth { get; set; }

        /// <summary>
        /// An empty size skips the template entirely.
        /// </summary>
        public SizeF TemplateSize { get; set; }

        public Color TemplateColor { get; set; }

        /// <summary>
        /// Both vectors are offsets from the centre. Each render scales them by
        /// renderingSettings.VectorMultiplier.
        /// </summary>
        public PointF PrimaryVector { get; set; }

        public PointF SecondaryVector { get; set; }

        public Color VectorColor { get; set; }

        public float VectorWidth { get; set; }

        /// <summary>
        /// Fill mode draws marker templates plus the quad fill. Outline mode draws the full
        /// markers after the edges. Any other value draws only the edges, vectors and labels.
        /// </summary>
        public QuadDisplayType Mode { get; set; }

        public string Name { get; set; }

        public string AxisXLabel { get; set; }

        public string AxisYLabel { get; set; }

        public NamedMarker Marker0
        {
            get { return _markers[Marker0Index]; }
            set { _markers[Marker0Index] = value; }
        }

        public NamedMarker MarkerX
        {
            get { return _markers[MarkerXIndex]; }
            set { _markers[MarkerXIndex] = value; }
        }

        public NamedMarker MarkerY
        {
            get { return _markers[MarkerYIndex]; }
            set { _markers[MarkerYIndex] = value; }
        }

        public NamedMarker MarkerXy
        {
            get { return _markers[MarkerXyIndex]; }
            set { _markers[MarkerXyIndex] = value; }
        }

        /// <summary>
        /// There is no range check beyond the array's own, so an index outside 0..3 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public NamedMarker this[int index]
        {
            get { return _markers[index]; }
            set { _markers[index] = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The array is copied into a new list on each call, and the method returns -1 when the
        /// marker is not one of the four.
        /// </summary>
        public int IndexOf(NamedMarker marker)
        {
            return _markers.ToList().IndexOf(marker);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// A null value means the centre is derived from the corner positions.
        /// </summary>
        private PointF? _centerPosition;

        #endregion

        #region Public Methods

        public PointF GetCenter()
        {
            return _centerPosition ?? CanvasUtils.ComputePolygonCenter(_markers.Select(item => item.Position).ToArray());
        }

        /// <summary>
        /// Passing null removes the pinned centre, and GetCenter goes back to computing it from the
        /// corners.
        /// </summary>
        public void SetCenter(PointF? position)
        {
            _centerPosition = position;
        }

        #endregion

        #region IEnumerable Implementation

        /// <summary>
        /// The cast picks the array's generic enumerator, which yields the corners in slot order 0,
        /// X, Y, XY.
        /// </summary>
        public IEnumerator<NamedMarker> GetEnumerator()
        {
            return ((IEnumerable<NamedMarker>)_markers).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region GLComponentBase Implementation

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            // The centre is computed once per render and shared by the template, the vectors and
            // the name label.
            PointF center = GetCenter();

            renderService.SetCurrentLayer(LayerType.Template);
            SizeF templateSize = TemplateSize;
            if (!templateSize.IsEmpty)
            {
                // The template is centred on the quad and oriented by the rendering settings, not
                // by the corners. Its colour is TemplateColor forced to alpha 100.
                renderService.RenderOrthoQuad(center, renderingSettings.TemplateOrientation, TemplateSize, Color.FromArgb(100, TemplateColor));
            }

            if (Mode == QuadDisplayType.Fill)
            {
                foreach (NamedMarker marker in _markers)
                {
                    if (marker.IsEnabled)
                    {
                        marker.RenderTemplate(renderingSettings, renderService);
                    }
                }

                // The fill goes on its own layer after the marker templates. The corners are
                // passed in perimeter order 0, X, XY, Y, so the quad does not cross itself.
                renderService.SetCurrentLayer(LayerType.QuadFill);
                // Make sure we render the first two points first (point 0 and X)
                renderService.RenderQuad(_markers[Marker0Index].Position, _markers[MarkerXIndex].Position, _markers[MarkerXyIndex].Position, _markers[MarkerYIndex].Position, FillColor);
            }

            renderService.SetCurrentLayer(LayerType.Line);

            // Make sure we render the first two points first (point 0 and X), then the second two points second (Y and XY)
            if (_markers[Marker0Index].IsEnabled && _markers[MarkerXIndex].IsEnabled)
            {
                // Each edge is drawn only when both of its corners are enabled, so disabling one
                // corner removes its two edges.
                renderService.RenderLine(_markers[Marker0Index].Position, _markers[MarkerXIndex].Position, PrimaryLineColor, LineWidth, false);
            }
            if (_markers[Marker0Index].IsEnabled && _markers[MarkerYIndex].IsEnabled)
            {
                renderService.RenderLine(_markers[Marker0Index].Position, _markers[MarkerYIndex].Position, PrimaryLineColor, LineWidth, false);
            }
            if (_markers[MarkerXIndex].IsEnabled && _markers[MarkerXyIndex].IsEnabled)
            {
                renderService.RenderLine(_markers[MarkerXIndex].Position, _markers[MarkerXyIndex].Position, SecondaryLineColor, LineWidth, false);
            }
            if (_markers[MarkerYIndex].IsEnabled && _markers[MarkerXyIndex].IsEnabled)
            {
                renderService.RenderLine(_markers[MarkerYIndex].Position, _markers[MarkerXyIndex].Position, SecondaryLineColor, LineWidth, false);
            }

            // Markers are drawn after the edges in outline mode so they sit on top of the lines.
            if (Mode == QuadDisplayType.Outline)
            {
                foreach (NamedMarker marker in _markers)
                {
                    if (marker.IsEnabled)
                    {
                        marker.Render(renderingSettings, renderService);
                    }
                }
            }

            // A multiplier of zero or less hides both vectors. For example, a multiplier of 2
            // draws a primary vector of (10,5) as (20,10) from the centre.
            float vectorMultiplier = renderingSettings.VectorMultiplier;
            if (vectorMultiplier > 0f)
            {
                // Draw the primary and secondary radii
                renderService.SetCurrentLayer(LayerType.QuadVector);
                PointF primaryScaledVector = new PointF(PrimaryVector.X * vectorMultiplier, PrimaryVector.Y * vectorMultiplier);
                PointF secondaryScaledVector = new PointF(SecondaryVector.X * vectorMultiplier, SecondaryVector.Y * vectorMultiplier);

                renderService.RenderVector(center, primaryScaledVector, VectorColor, VectorWidth, true);
                renderService.RenderVector(center, secondaryScaledVector, VectorColor, VectorWidth, true);
            }

            if (!renderingSettings.HideLabels || AlwaysShowLabels)
            {
                // Now render the labels
                if (!String.IsNullOrEmpty(Name))
                {
                    // The quad name is centred on the quad's centre, pinned or computed.
                    SizeF nameTextSize = renderService.GetTextSize(NamedMarker.DefaultFontType, Name);
                    PointF textPos = renderService.PositionTextWithPointAsCenter(renderingSettings, center, nameTextSize);
                    renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, Name, textPos, TextColor, nameTextSize);
                }
            }

            if (!renderingSettings.HideLabels || AlwaysShowLabels)
            {
                if (!String.IsNullOrEmpty(AxisXLabel))
                {
                    // The X-axis label sits at the midpoint of the 0-X edge. For example, Marker0
                    // at (0,0) and MarkerX at (100,0) centre it at (50,0).
                    PointF xAxisLabelCenter = new PointF((Marker0.Position.X + MarkerX.Position.X) / 2f, (Marker0.Position.Y + MarkerX.Position.Y) / 2f);
                    SizeF xAxisTextSize = renderService.GetTextSize(NamedMarker.DefaultFontType, AxisXLabel);
                    PointF xTextPos = renderService.PositionTextWithPointAsCenter(renderingSettings, xAxisLabelCenter, xAxisTextSize);
                    renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, AxisXLabel, xTextPos, TextColor, xAxisTextSize);
                }
            }

            if (!renderingSettings.HideLabels || AlwaysShowLabels)
            {
                if (!String.IsNullOrEmpty(AxisYLabel))
                {
                    // The Y-axis label sits at the midpoint of the 0-Y edge and follows the same
                    // label-visibility rule as the name.
                    PointF yAxisLabelCenter = new PointF((Marker0.Position.X + MarkerY.Position.X) / 2f, (Marker0.Position.Y + MarkerY.Position.Y) / 2f);
                    SizeF yAxisTextSize = renderService.GetTextSize(NamedMarker.DefaultFontType, AxisYLabel);
                    PointF yTextPos = renderService.PositionTextWithPointAsCenter(renderingSettings, yAxisLabelCenter, yAxisTextSize);
                    renderService.RenderTextWithBackground(NamedMarker.DefaultFontType, AxisYLabel, yTextPos, TextColor, yAxisTextSize);
                }
            }
        }

        #endregion

        internal bool HitTest(PointF location)
        {
            // The test now needs to take the orientation of the markers into account since we need to figure out whether the point lies inside the quad or
            //  not (see issue CON-1183). Note that this must be independent of whether the quad is being rendered in outline or filled mode.
            PointF[] bounds = new PointF[] { Marker0.Position, MarkerX.Position, MarkerXy.Position, MarkerY.Position};
            // The corners are passed in perimeter order 0, X, XY, Y. The enabled state of the
            // markers and of the quad is not consulted, so a disabled quad can still report a hit.
            return CanvasUtils.PointInPolygonTest(location, bounds);
        }
    }
}
