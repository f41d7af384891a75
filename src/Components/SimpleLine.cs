/*
 * Draws a straight line between two markers with an optional centred text label, and tests whether
 * a point lies on it. The two markers hold the end positions, and the EndPoint properties write to
 * both at once. DoRender records the current zoom, and HitTest uses it to widen the hit band, so
 * hit testing follows the zoom of the last render.
 */
using System;
using System.Drawing;
using System.Windows;
using OpenGLCanvasBase;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Components
{
    public class SimpleLine : GLComponentBase
    {
        #region ---------- properties ----------------------------------------------------------

        public bool IsEnabled { get; set; }

        public bool HideEndpoints { get; set; }

        public SimpleMarker StartMarker { get; }

        public SimpleMarker EndMarker { get; }

        public float LineWidth { get; set; }

        public Color LineColor { get; set; }

        public string Text { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// This getter and the other EndPoint getters read StartMarker only, while their setters
        /// write both markers. After the markers are changed separately, the getters report the
        /// start marker's value.
        /// </summary>
        public float EndPointSize
        {
            get
            {
                return StartMarker.Size;
            }
            set
            {
                StartMarker.Size = value;
                EndMarker.Size = value;
            }
        }

        public Color EndPointColor
        {
            get
            {
                return StartMarker.MarkerColor;
            }
            set
            {
                StartMarker.MarkerColor = value;
                EndMarker.MarkerColor = value;
            }
        }

        public SimpleMarkerStyle EndPointStyle
        {
            get
            {
                return StartMarker.Style;
            }
            set
            {
                StartMarker.Style = value;
                EndMarker.Style = value;
            }
        }

        /// <summary>
        /// Zoom factor seen by the last DoRender; it stays 0 until the first render, so
        /// ActualLineWidth is 0 before then.
        /// </summary>
        private float Zoom { get; set; }

        #endregion

        #region ---------- auto properties -----------------------------------------------------

        public static readonly float DefaultLineWidth = 2.0f;

        public static readonly Color DefaultLineColor = Color.LimeGreen;

        public static readonly Color DefaultTextColor = Color.Gold;

        public static readonly Font DefaultFontType = new Font("Verdana", 12f, FontStyle.Bold);

        /// <summary>
        /// Line width scaled by that zoom and used only for hit testing: width 2 at zoom 1.5 gives
        /// 3.
        /// </summary>
        private float ActualLineWidth
        {
            get
            {
                return LineWidth * Zoom;
            }
        }

        #endregion

        #region ---------- ctor ----------------------------------------------------------------

        public SimpleLine() : this(new SimpleMarker(), new SimpleMarker()) { }

        /// <summary>
        /// The given markers are stored by reference, so moving them moves this line's ends.
        /// </summary>
        public SimpleLine(SimpleMarker startMarker, SimpleMarker endMarker)
        {
            IsEnabled = true;
            StartMarker = startMarker;
            EndMarker = endMarker;
            LineWidth = DefaultLineWidth;
            LineColor = DefaultLineColor;
            TextColor = DefaultTextColor;
        }

        #endregion

        #region ---------- private & internal methods ------------------------------------------

        internal void RenderOptionalText(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            // The text is skipped when labels are hidden globally and this line does not force
            // them, or when it is null or empty.
            if (renderingSettings.HideLabels && !AlwaysShowLabels || String.IsNullOrEmpty(Text))
            {
                return;
            }
            // Centres the label on the line's midpoint: ends (0,0) and (10,4) put it at (5,2).
            var mid = new PointF((StartMarker.Position.X + EndMarker.Position.X) * 0.5f, (StartMarker.Position.Y + EndMarker.Position.Y) * 0.5f);
            var textSize = renderService.GetTextSize(DefaultFontType, Text);
            var textLocation = renderService.PositionTextWithPointAsCenter(renderingSettings, mid, textSize);
            renderService.RenderTextWithBackground(DefaultFontType, Text, textLocation, TextColor, textSize);
        }

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            Zoom = renderingSettings.ZoomFactor;
            renderService.SetCurrentLayer(LayerType.GridAndMarkers);
            renderService.RenderLine(StartMarker.Position, EndMarker.Position, LineColor, LineWidth, false);
            // With HideEndpoints set, only the line is drawn, though the markers still define its
            // ends.
            if (!HideEndpoints)
            {
                StartMarker.Render(renderingSettings, renderService);
                EndMarker.Render(renderingSettings, renderService);
            }
        }

        /// <summary>
        /// Returns end minus start, so ends (0,0) and (10,4) give (10,4).
        /// </summary>
        internal Vector GetLineVector()
        {
            return new Vector(EndMarker.Position.X - StartMarker.Position.X, EndMarker.Position.Y - StartMarker.Position.Y);
        }

        internal bool HitTest(PointF location)
        {
            return CanvasUtils.PointOnLineTest(location, StartMarker.Position, EndMarker.Position, ActualLineWidth);
        }

        #endregion
    }
}
