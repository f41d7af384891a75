/*
 * Draws a measuring line between a start and an end marker, and holds the state needed to edit it.
 * The line can be split by evenly placed dividing markers into child MarkerLine segments, drawn as
 * a zig-zag spring when NumberOfPeaks is positive, and given arrowheads, a centred label and a
 * width-tracking middle marker at a relative position along it. Child segments hold the same
 * marker instances as the parent, so dragging a dividing marker moves the ends of both
 * neighbouring segments. Segments flag their ends as shared so that each marker is drawn once, by
 * the parent. DoRender records the zoom factor that HitTest later uses to scale its tolerances, so
 * hit testing follows the most recent render.
 */
#region

using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

#endregion

namespace OpenGLCanvas2DProps.Components
{
    /// <summary>
    /// Segments are themselves MarkerLines whose ends are the parent's markers, so rendering and
    /// hit testing recurse one level into LineSegments and ExtraLineSegments.
    /// </summary>
    public class MarkerLine : GLComponentBase
    {
        public static readonly float DefaultLineWidth = 2f;
        public static readonly float DefaultSpringWidth = 10f;
        public static readonly float DefaultWidthMarkerSize = 10f;
        public static readonly float DefaultWidthMarkerWidth = 2.5f;
        public static readonly Color DefaultMarkerColor = Color.BlueViolet;
        public static readonly Color DefaultLineColor = Color.LimeGreen;
        public static readonly Color DefaultTextColor = Color.Gold;
        /// <summary>
        /// This is one shared static Font instance, used only for the middle label.
        /// </summary>
        public static readonly Font DefaultFontType = new Font("Verdana", 12f, FontStyle.Bold);

        /// <summary>
        /// A value outside 0..1 is allowed; it leaves MiddleMarker's own enabled state alone but
        /// makes IsWidthTrackingEnabled report false.
        /// </summary>
        private float _middleMarkerRelPos;

        public MarkerLine() : this(new CompositeMarker(), new CompositeMarker())
        {
            // Do Nothing
        }

        /// <summary>
        /// Only the MainMarker of each composite becomes an end of this line, so the composites'
        /// own width tracking is switched off; width is tracked by MiddleMarker instead.
        /// </summary>
        public MarkerLine(CompositeMarker startMarker, CompositeMarker endMarker) : this(startMarker.MainMarker, endMarker.MainMarker)
        {
            startMarker.IsWidthTrackingEnabled = false;
            endMarker.IsWidthTrackingEnabled = false;
        }

        public MarkerLine(NamedMarker startMarker, NamedMarker endMarker)
        {
            StartMarker      = startMarker;
            EndMarker        = endMarker;
            LineWidth        = MarkerLine.DefaultLineWidth;
            SpringWidth      = MarkerLine.DefaultSpringWidth;
            LineColor        = MarkerLine.DefaultLineColor;
            TextColor        = DefaultTextColor;
            // The middle marker starts at the origin; RepositionWidthMarkers below moves it onto
            // the line. Its size, width and colour match the dividing markers created later.
            MiddleMarker     = new CompositeMarker(new PointF()) {
                                   MainMarker = {
                                       Size        = MarkerLine.DefaultWidthMarkerSize,
                                       Width       = MarkerLine.DefaultWidthMarkerWidth,
                                       MarkerColor = MarkerLine.DefaultMarkerColor
                                   },
                                   IsWidthTrackingEnabled = true
                               };
            // Order matters here: setting the relative position to 0.5 switches the middle marker
            // on, so the next line must come after it to leave width tracking off by default.
            MiddleMarkerRelPos    = 0.5f;
            IsWidthTrackingEnabled = false;
            // At this point both markers usually sit at their default positions, so the middle
            // marker lands on a possibly zero-length line. RepositionMiddleMarker keeps the
            // reference vector at zero in that case.
            RepositionWidthMarkers();

            // These start as empty arrays, not null, so DoRender, HitTest and IsEnabled can read
            // Length and Any directly. ExtraLineSegments stays unset until DivideLine or
            // CreateExtraSegments runs, and DoRender reads it only once segments exist.
            DividingMarkers = new NamedMarker[0];
            LineSegments    = new MarkerLine[0];
        }

        /// <summary>
        /// Parent lines use this to skip segments, so a segment stays visible and hittable while at
        /// least one of its ends is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get {
                // We are disabled only when the start and end markers along with the line segments are all disabled
                return StartMarker.IsEnabled || EndMarker.IsEnabled || LineSegments.Any(item => item.IsEnabled);
            }
        }

        public NamedMarker StartMarker { get; set; }

        public NamedMarker EndMarker { get; set; }

        public float LineWidth { get; set; }

        public float SpringWidth { get; set; }

        public Color LineColor { get; set; }

        public Color TextColor { get; set; }

        /// <summary>
        /// Set to true on segments so that they skip drawing a start marker the owning line already
        /// draws.
        /// </summary>
        public bool StartMarkerShared { get; set; }

        public bool EndMarkerShared { get; set; }

        /// <summary>
        /// Zero or less draws a straight line. A positive count draws a spring with that many
        /// half-waves between the two markers.
        /// </summary>
        public int NumberOfPeaks { get; set; }

        public CompositeMarker MiddleMarker { get; }

        /// <summary>
        /// Tracking needs both an enabled middle marker and a relative position in 0..1. The setter
        /// toggles only the marker, so setting true while the position is out of range still reads
        /// back false.
        /// </summary>
        public bool IsWidthTrackingEnabled
        {
            get { return MiddleMarker.IsEnabled && MiddleMarkerRelPos >= 0f && MiddleMarkerRelPos <= 1f; }
            set { MiddleMarker.IsEnabled = value; }
        }

        public float MiddleMarkerRelPos
        {
            get { return _middleMarkerRelPos; }
            // An in-range value always switches the marker on, overriding an earlier
            // IsWidthTrackingEnabled = false. An out-of-range value never switches it off.
            set {
                _middleMarkerRelPos = value;
                // if we have a defined value that's enough to enable the middle marker
                if (value >= 0f && value <= 1f)
                {
                    MiddleMarker.IsEnabled = true;
                }
            }
        }

        public bool EditDividingMarkers { get; set; }

        public bool StartsWithArrow { get; set; }

        public bool EndsWithArrow { get; set; }

        public NamedMarker[] DividingMarkers { get; private set; }

        public MarkerLine[] LineSegments { get; private set; }

        /// <summary>
        /// These segments join dividing markers that lie segmentSpan apart. DoRender draws them
        /// before LineSegments in each colour pass.
        /// </summary>
        public MarkerLine[] ExtraLineSegments { get; private set; }

        public string MiddleLabel { get; set; }

        #region Private Properties

        /// <summary>
        /// This is the zoom factor from the last DoRender. It is 0 before the first render, which
        /// makes every HitTest tolerance zero.
        /// </summary>
        private float Zoom { get; set; }

        /// <summary>
        /// The actual widths are zoom-scaled and serve only as hit-test tolerances and spring
        /// amplitude. Straight lines are rendered with the unscaled LineWidth.
        /// </summary>
        private float ActualLineWidth
        {
            get { return LineWidth * Zoom; }
        }

        private float ActualSpringWidth
        {
            get { return SpringWidth * Zoom; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Markers are recreated only when the count changes, so repeating a call with the same
        /// count keeps any dragged dividing markers and only rebuilds the segments. For example, a
        /// count of 2 on a line from (0,0) to (30,0) places markers at (10,0) and (20,0) and builds
        /// three segments.
        /// </summary>
        public void DivideLine(int dividingMarkerCount)
        {
            if (DividingMarkers.Length != dividingMarkerCount)
            {
                DividingMarkers = CreateDividingMarkers(dividingMarkerCount);
            }
            LineSegments    = CreateSegments();
            ExtraLineSegments = new MarkerLine[0];
        }

        /// <summary>
        /// Here the segments join dividing marker i to dividing marker i+segmentSpan, so the start
        /// and end markers belong to no segment. DoRender then draws the connecting pieces from the
        /// start and end markers itself.
        /// </summary>
        public void DivideLine(int dividingMarkerCount, int segmentSpan)
        {
            if (DividingMarkers.Length != dividingMarkerCount)
            {
                DividingMarkers = CreateDividingMarkers(dividingMarkerCount);
            }
            LineSegments    = CreateSegments(segmentSpan);
            ExtraLineSegments = new MarkerLine[0];
        }

        /// <summary>
        /// This keeps LineSegments as they are and replaces only the extra set, so it should follow
        /// a DivideLine call that created the dividing markers.
        /// </summary>
        public void CreateExtraSegments(int segmentSpan)
        {
            ExtraLineSegments = CreateSegments(segmentSpan);
        }

        /// <summary>
        /// Call this after either end marker moves, so the middle marker stays on the line and its
        /// reference direction follows the line.
        /// </summary>
        public void RepositionWidthMarkers()
        {
            RepositionMiddleMarker();
            MiddleMarker.RepositionWidthMarkers();
        }
		
		/// <summary>
		/// The start marker is A, the end marker B and the two width points C and D. The method
		/// solves for t in A + t(B-A) lying on line CD: t = cross(C-A, D-C) / cross(B-A, D-C), with
		/// both terms negated. For example, a line from (0,0) to (10,0) with width points (3,-2)
		/// and (3,2) gives divisor -40 and numerator -12, so t = 0.3.
		/// </summary>
		public void ForceWidthPoints(PointF firstWidthPoint, PointF secondWidthPoint)
        {
            // First we compute the marker rel position by finding the intersection of the line formed by the two markers and the line formed by
            //  the given width points
            float x11 = StartMarker.Position.X;
            float y11 = StartMarker.Position.Y;
            float x12 = EndMarker.Position.X;
            float y12 = EndMarker.Position.Y;

            float x21 = firstWidthPoint.X;
            float y21 = firstWidthPoint.Y;
            float x22 = secondWidthPoint.X;
            float y22 = secondWidthPoint.Y;

            float divisor = (y12 - y11) * (x22 - x21) - (x12 - x11) * (y22 - y21);
            // When the two lines are parallel the divisor is about zero. In that case the previous
            // relative position is kept and only the marker is repositioned.
            if (Math.Abs(divisor) > Double.Epsilon)
            {
                float newMiddleMarkerRelPos = Math.Abs(divisor) > Double.Epsilon ? ((y21 * (x22 - x21) + x11 * (y22 - y21)
                    - x21 * (y22 - y21) - y11 * (x22 - x21)) / divisor) : MiddleMarkerRelPos;
                // The result is clamped so the middle marker stays between the end markers. An
                // intersection beyond the end marker, say t = 1.4, becomes 1.
                MiddleMarkerRelPos = Math.Min(Math.Max(newMiddleMarkerRelPos, 0f), 1f);
            }

            RepositionMiddleMarker();
            MiddleMarker.ForceWidthPoints(firstWidthPoint, secondWidthPoint, false);
        }

		#endregion

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            // The zoom is stored before anything else so that HitTest, ActualSpringWidth and the
            // segments' own renders use this frame's value.
            Zoom = renderingSettings.ZoomFactor;

            renderService.SetCurrentLayer(LayerType.Line);
            if (StartMarker.IsEnabled && EndMarker.IsEnabled)
            {
                // A plain line is drawn only without peaks and without dividing markers. With
                // dividing markers the line is made of segments and the two end pieces drawn
                // further down.
                if (NumberOfPeaks <= 0 && DividingMarkers.Length == 0)
                {
                    renderService.RenderLine(StartMarker.Position, EndMarker.Position, LineColor, LineWidth, false);
                }
                // If the peaks are greater than zero then we are in spring mode and we need to render the line slightly differently.
                if (NumberOfPeaks > 0)
                {
                    // This is the line direction rotated by 90 degrees. It is normalized only when
                    // non-zero, because normalizing a zero vector would produce NaN.
                    Vector springVector = new Vector(StartMarker.Position.Y - EndMarker.Position.Y, EndMarker.Position.X - StartMarker.Position.X);
                    if (Math.Abs(springVector.X) > Double.Epsilon || Math.Abs(springVector.Y) > Double.Epsilon)
                    {
                        springVector.Normalize();
                    }
                    springVector *= ActualSpringWidth;
                    // With NumberOfPeaks = 2, segments are 0.5 long and the half step is 0.25. The
                    // path runs start, 0.25 + v, 0.75 - v, end, and the loop stops at 1.25.
                    float springSegmentRelLength = 1f / NumberOfPeaks;
                    float halfSpringRelLength = springSegmentRelLength / 2f;

                    PointF firstStop = GetLinePoint(halfSpringRelLength);
                    firstStop.X += (float)springVector.X;
                    firstStop.Y += (float)springVector.Y;

                    renderService.RenderLine(StartMarker.Position, firstStop, LineColor, LineWidth, false);

                    bool reverse = true;
                    // Each stop alternates sides of the line, starting on the opposite side from
                    // firstStop.
                    for (float currRelPos = halfSpringRelLength + springSegmentRelLength; currRelPos < 1f; currRelPos += springSegmentRelLength)
                    {
                        PointF currStop = GetLinePoint(currRelPos);
                        currStop.X += (reverse ? (float) -springVector.X : (float) springVector.X);
                        currStop.Y += (reverse ? (float) -springVector.Y : (float) springVector.Y);
                        renderService.RenderLine(firstStop, currStop, LineColor, LineWidth, false);
                        firstStop =  currStop;
                        reverse   = !reverse;
                    }

                    renderService.RenderLine(firstStop, EndMarker.Position, LineColor, LineWidth, false);
                }
            }

            // render dividing markers and segments if any (we make sure first that the start and end markers are not shared, i.e. we don't render
            //  dividing markers for segments rendered as dividing markers themselves).
            if (DividingMarkers.Length > 0 && LineSegments.Length > 0)
            {
                // Check if the first segment is not shared, in which case we need to render a line from the
                //  start marker to the first dividing marker
                if (!ReferenceEquals(LineSegments.First().StartMarker, StartMarker))
                {
                    // With CreateSegments() the first segment begins at StartMarker and this
                    // branch is skipped. With span-based segments the piece from the start marker
                    // to the first dividing marker must be drawn here.
                    NamedMarker firstDividingMarker = DividingMarkers.First();
                    if (StartMarker.IsEnabled && firstDividingMarker.IsEnabled)
                    {
                        renderService.RenderLine(StartMarker.Position, firstDividingMarker.Position, LineColor, LineWidth, false);
                    }
                }
                // This mirrors the start case for the piece from the last dividing marker to the
                // end marker.
                if (!ReferenceEquals(LineSegments.Last().EndMarker, EndMarker))
                {
                    NamedMarker lastDividingMarker = DividingMarkers.Last();
                    if (lastDividingMarker.IsEnabled && EndMarker.IsEnabled)
                    {
                        renderService.RenderLine(lastDividingMarker.Position, EndMarker.Position, LineColor, LineWidth, false);
                    }
                }

                // now renders segments, we render default colored segments first.
                foreach (MarkerLine line in ExtraLineSegments.Concat(LineSegments))
                {
                    // There are two passes so that segments recoloured away from the default are
                    // drawn after, and therefore over, the default-coloured ones.
                    if (line.IsEnabled && line.LineColor == MarkerLine.DefaultLineColor)
                    {
                        line.Render(renderingSettings, renderService);
                    }
                }
                // now render line segments that are not of default color
                foreach (MarkerLine line in ExtraLineSegments.Concat(LineSegments))
                {
                    if (line.IsEnabled && line.LineColor != MarkerLine.DefaultLineColor)
                    {
                        line.Render(renderingSettings, renderService);
                    }
                }
            }

            // Render the dividing markers
            foreach (NamedMarker marker in DividingMarkers)
            {
                // Dividing markers are drawn after every line so they appear on top of the
                // segments that share them.
                if (marker.IsEnabled)
                {
                    marker.Render(renderingSettings, renderService);
                }
            }

            // Shared end markers belong to a parent line, which draws them, so a segment never
            // draws its own ends.
            if (StartMarker.IsEnabled && !StartMarkerShared)
            {
                // The arrow points away from the other end. It gets an empty direction when the
                // other end is disabled.
                if (StartsWithArrow)
                {
                    // Give the direction of the arrow for the start label
                    StartMarker.ArrowDirectionVector = EndMarker.IsEnabled
                                                           ? new PointF(StartMarker.Position.X - EndMarker.Position.X, StartMarker.Position.Y - EndMarker.Position.Y)
                                                           : PointF.Empty;
                }
                StartMarker.Render(renderingSettings, renderService);
            }
            if (EndMarker.IsEnabled && !EndMarkerShared)
            {
                if (EndsWithArrow)
                {
                    // Give the direction of the arrow for the end label
                    EndMarker.ArrowDirectionVector = StartMarker.IsEnabled
                                                         ? new PointF(EndMarker.Position.X - StartMarker.Position.X, EndMarker.Position.Y - StartMarker.Position.Y)
                                                         : PointF.Empty;
                }
                EndMarker.Render(renderingSettings, renderService);
            }

            // The middle marker is drawn only when enabled and its relative position is in 0..1.
            if (IsWidthTrackingEnabled)
            {
                MiddleMarker.Render(renderingSettings, renderService);
            }

            // AlwaysShowLabels overrides the global HideLabels setting for this component.
            if (!renderingSettings.HideLabels || AlwaysShowLabels)
            {
                // Finally render the middle name if any
                if (!String.IsNullOrEmpty(MiddleLabel) && StartMarker.IsEnabled && EndMarker.IsEnabled)
                {
                    // First locate the middlepoint of the line
                    PointF middlePoint = new PointF((StartMarker.Position.X + EndMarker.Position.X) * 0.5f, (StartMarker.Position.Y + EndMarker.Position.Y) * 0.5f);
                    // The label is centred on the midpoint of the full line, regardless of
                    // MiddleMarkerRelPos or any dividing markers.
                    SizeF textSize = renderService.GetTextSize(DefaultFontType, MiddleLabel);
                    PointF middleTextPoint = renderService.PositionTextWithPointAsCenter(renderingSettings, middlePoint, textSize);
                    renderService.RenderTextWithBackground(DefaultFontType, MiddleLabel, middleTextPoint, TextColor, textSize);
                }
            }
        }

        /// <summary>
        /// Tolerances use the zoom-scaled widths from the last render. In spring mode the test band
        /// is the spring amplitude along the straight line, not the zig-zag path.
        /// </summary>
        internal bool HitTest(PointF location)
        {
            // First check to see whether we have dividing markers or not. If we do not, then we check whether the point is on the line or not.
            //  Otherwise we check if it's on one of the boundary lines or the segments between markers
            if (DividingMarkers.Length == 0)
            {
                // If either end is disabled we return false
                // If we have no dividing lines, if we are in spring mode, we check whether the position lies on the spring.
                return StartMarker.IsEnabled && EndMarker.IsEnabled
                           ? CanvasUtils.PointOnLineTest(location, StartMarker.Position, EndMarker.Position, NumberOfPeaks > 0 ? ActualSpringWidth : ActualLineWidth)
                           : false;
            }

            // The two end pieces are tested directly, because they do not belong to any segment
            // when span-based segments are used.
            NamedMarker firstDividingMarker = DividingMarkers.First();
            if (StartMarker.IsEnabled && firstDividingMarker.IsEnabled)
            {
                if (CanvasUtils.PointOnLineTest(location, StartMarker.Position, firstDividingMarker.Position, ActualLineWidth))
                {
                    return true;
                }
            }
            NamedMarker lastDividingMarker = DividingMarkers.Last();
            if (lastDividingMarker.IsEnabled && EndMarker.IsEnabled)
            {
                if (CanvasUtils.PointOnLineTest(location, lastDividingMarker.Position, EndMarker.Position, ActualLineWidth))
                {
                    return true;
                }
            }
            // The spring band is tested only when dividing markers exist; the case without
            // dividers returned above.
            if (NumberOfPeaks > 0 && StartMarker.IsEnabled && EndMarker.IsEnabled)
            {
                if (CanvasUtils.PointOnLineTest(location, StartMarker.Position, EndMarker.Position, ActualSpringWidth))
                {
                    return true;
                }
            }
            // Otherwise we test each line segment
            foreach (MarkerLine line in ExtraLineSegments.Concat(LineSegments))
            {
                // Each segment runs its own HitTest, which returns early through its no-divider
                // branch.
                if (line.IsEnabled && line.HitTest(location))
                {
                    return true;
                }
            }
            return false;
        }

        internal Vector GetLineVector()
        {
            return new Vector(EndMarker.Position.X - StartMarker.Position.X, EndMarker.Position.Y - StartMarker.Position.Y);
        }

        /// <summary>
        /// The result lies in 0..1, so a point beyond either end maps to that end.
        /// </summary>
        internal float GetProjectedRelativePosition(PointF location)
        {
            Vector lineVector = GetLineVector();
            float relPos = CanvasUtils.ProjectPointToLine(location, StartMarker.Position, lineVector);

            // Next clamp the relative position to the extent of the line
            float newRelPos = Math.Min(Math.Max(relPos, 0f), 1f);

            return newRelPos;
        }

        #region Private Methods

        /// <summary>
        /// The markers are spaced evenly at (index+1)/(count+1) of the line. For example, a count
        /// of 3 gives positions 0.25, 0.5 and 0.75, and a count of 0 gives an empty array.
        /// </summary>
        private NamedMarker[] CreateDividingMarkers(int dividingMarkerCount)
        {
            NamedMarker[] markers = new NamedMarker[dividingMarkerCount];

            // Dividing the segment means creating a new marker between the start and end markers
            SizeF lineVector = new SizeF(EndMarker.Position.X - StartMarker.Position.X, EndMarker.Position.Y - StartMarker.Position.Y);

            for (int index = 0; index < dividingMarkerCount; ++index)
            {
                float relPos = (index + 1f) / (dividingMarkerCount + 1f);
                markers[index] = new NamedMarker {
                                     Position    = StartMarker.Position + new SizeF(lineVector.Width * relPos, lineVector.Height * relPos),
                                     Size        = MarkerLine.DefaultWidthMarkerSize,
                                     Width       = MarkerLine.DefaultWidthMarkerWidth,
                                     MarkerColor = MarkerLine.DefaultMarkerColor
                                 };
            }

            return markers;
        }

        /// <summary>
        /// With n dividing markers this returns n+1 segments linking consecutive markers from start
        /// to end, so the first and last segments reuse this line's own end markers.
        /// </summary>
        private MarkerLine[] CreateSegments()
        {
            if (DividingMarkers.Length == 0)
            {
                return new MarkerLine[0];
            }

            MarkerLine[] lines = new MarkerLine[DividingMarkers.Length + 1];
            NamedMarker[] allMarkers = new NamedMarker[] { StartMarker }.Concat(DividingMarkers).Concat(new NamedMarker[] { EndMarker }).ToArray();
            for (int index = 0; index < lines.Length; ++index)
            {
                // Both ends are flagged as shared, because the parent draws the start, end and
                // dividing markers itself.
                lines[index] = new MarkerLine(allMarkers[index], allMarkers[index + 1]) {StartMarkerShared = true, EndMarkerShared = true};
            }

            return lines;
        }

        /// <summary>
        /// For example, 4 dividing markers with span 2 give 2 segments, D0 to D2 and D1 to D3. A
        /// span of 0 or less, or one at least the marker count, gives none.
        /// </summary>
        private MarkerLine[] CreateSegments(int segmentSpan)
        {
            int numLines = segmentSpan > 0 ? Math.Max(DividingMarkers.Length - segmentSpan, 0) : 0;
            MarkerLine[] lines = new MarkerLine[numLines];
            for (int index = 0; index < numLines; ++index)
            {
                lines[index] = new MarkerLine(DividingMarkers[index], DividingMarkers[index + segmentSpan]) {StartMarkerShared = true, EndMarkerShared = true};
            }
            return lines;
        }

        /// <summary>
        /// The position uses the unnormalized line vector. The normalized copy then becomes the
        /// middle marker's reference direction, and a zero-length line leaves it at zero.
        /// </summary>
        private void RepositionMiddleMarker()
        {
            // First we compute where to place the middle marker as a unit length multiplier
            Vector lineVector = GetLineVector();

            MiddleMarker.MainMarker.Position = new PointF(StartMarker.Position.X + (float) lineVector.X * MiddleMarkerRelPos,
                                                          StartMarker.Position.Y + (float) lineVector.Y * MiddleMarkerRelPos);
            if (Math.Abs(lineVector.X) > Double.Epsilon || Math.Abs(lineVector.Y) > Double.Epsilon)
            {
                lineVector.Normalize();
            }
            MiddleMarker.ReferenceVector = lineVector;
        }

        /// <summary>
        /// This interpolates linearly between the markers: a key of 0 returns the start, 1 the end
        /// and 0.5 the midpoint.
        /// </summary>
        private PointF GetLinePoint(float key)
        {
            return new PointF(
                StartMarker.Position.X + (EndMarker.Position.X - StartMarker.Position.X) * key,
                StartMarker.Position.Y + (EndMarker.Position.Y - StartMarker.Position.Y) * key);
        }

        #endregion
    }
}
