/*
 * Draws a single point marker on the point-object layer, either as a square with a gradient fill
 * and a two-coloured outline or as a circle with a background-coloured ring.
 */
using System.Drawing;
using System.Windows;
using OpenGLCanvasBase;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Components
{
    public class SimpleMarker : MarkerComponent
    {
        #region ---------- static variables ----------------------------------------------------

        public static readonly float DefaultSize = 5.0f;

        public static readonly Color DefaultColor = Color.DarkRed;

        #endregion

        #region ---------- properties ----------------------------------------------------------

        public SimpleMarkerStyle Style { get; set; }

        /// <summary>
        /// When set, the marker ignores the canvas zoom and axis orientation, drawing at zoom 1
        /// along the plain X and Y axes.
        /// </summary>
        internal bool TransformInvariant { get; set; }

        #endregion

        #region ---------- ctor ----------------------------------------------------------------

        public SimpleMarker() : this(new PointF(), DefaultColor) { }

        public SimpleMarker(PointF position) : this(position, DefaultColor) { }

        public SimpleMarker(Color color) : this(new PointF(), color) { }

        /// <summary>
        /// Every other constructor chains here, so all markers start with DefaultSize, zoom 1 and
        /// grab factor 1.
        /// </summary>
        public SimpleMarker(PointF position, Color color)
        {
            Position = position;
            Size = DefaultSize;
            Zoom = 1;
            GrabFactor = 1;
            MarkerColor = color;
        }

        #endregion

        #region ---------- private & internal methods ------------------------------------------

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            // determine current zoom settings and possibly render a template first
            Zoom = TransformInvariant ? 1 : renderingSettings.ZoomFactor;
            RenderTemplate(renderingSettings, renderService);

            // set current drawing layer and render markers
            renderService.SetCurrentLayer(LayerType.PointObjects);
            switch (Style)
            {
                case SimpleMarkerStyle.Square:
                    // The square follows the canvas axes, so it turns with a rotated view unless
                    // TransformInvariant is set.
                    var xAxisOrientation = TransformInvariant ? new PointF(1, 0) : renderingSettings.XAxisOrientation;
                    var yAxisOrientation = TransformInvariant ? new PointF(0, 1) : renderingSettings.YAxisOrientation;
                    renderService.RenderGradientOrthoQuad(Position, xAxisOrientation, yAxisOrientation, ActualSize, MarkerColor);
                    renderService.RenderDuoColorOrthoQuadOutline(Position, xAxisOrientation, yAxisOrientation, BackgroundColor, BackgroundInvertedColor, ActualSize, Zoom);
                    break;
                case SimpleMarkerStyle.Circle:
                    // The background circle is drawn first and 2 units larger, so the marker
                    // circle on top leaves a ring of background colour around it. Unlike the
                    // square, the circle uses Size rather than ActualSize.
                    renderService.RenderCircles(new PointF[] { Position }, BackgroundColor, Size + 2.0f);
                    renderService.RenderCircles(new PointF[] { Position }, MarkerColor, Size);
                    break;
            }
        }

        #endregion
    }
}
