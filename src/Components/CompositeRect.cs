/*
 * Extends a transparent rectangle with a vertical or horizontal dividing line across it and a list
 * of composite markers whose width lines are drawn inside it. Each end of the dividing line is
 * stored as an offset from the rectangle centre, clamped to half the width or height, so
 * RepositionDividingLine can rebuild the line after the rectangle moves or resizes.
 * ModifyWidthLineEndpoint drags one end of a marker's width line while keeping it inside the
 * rectangle and on its side of the dividing line. Rendering draws the rectangle unless
 * ShowOnlyLines is set, then the dividing line, the markers, the width-line text, thin segments
 * joining neighbouring markers, and the name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Components
{
    public class CompositeRect : TransparentRect
    {
        public CompositeRect() : this(new PointF(), 100, 100) { }

        public static readonly Color DefaultLineColor = Color.Orange;
        public static readonly float DefaultCircleSize = 7.5f;
        public static readonly Color DefaultCircleColor = Color.Yellow;
        public static readonly float DefaultOutlineWidth = 5f;
        public static readonly float DefaultSegmentWidth = 0.01f;

        /// <summary>
        /// Callers add and remove markers through the mutable AnchorMarkers list, and list order
        /// decides which neighbours get joined when drawing.
        /// </summary>
        private readonly List<CompositeMarker> _anchorMarkers = new List<CompositeMarker>();

        public CompositeRect(PointF position, float width = 100, float height = 100) : base(position, width, height)
        {
            // The line runs through the centre from y - height/2 to y + height/2, which is where
            // RepositionDividingLine places a vertical line with zero offsets.
            var start = new SimpleMarker(new PointF(position.X, position.Y - height/2f));
            var end = new SimpleMarker(new PointF(position.X, position.Y + height / 2f));
            DividingLine = new SimpleLine(start, end){EndPointStyle = SimpleMarkerStyle.Circle};
            OutlineWidth = DefaultOutlineWidth;

            LineColor = DefaultLineColor;
            CircleSize = DefaultCircleSize;
            CircleColor = DefaultCircleColor;
        }

        public bool ShowOnlyLines { get; set; }

        public LineDirection DividingLineDir { get; set; }

        public SimpleLine DividingLine { get; set; }

        public IList<CompositeMarker> AnchorMarkers
        {
            get { return _anchorMarkers; }
        }

        public Color LineColor
        {
            get { return DividingLine.LineColor; }
            set { DividingLine.LineColor = value; }
        }

        public float CircleSize
        {
            get { return DividingLine.EndPointSize; }
            set { DividingLine.EndPointSize = value; }
        }

        public Color CircleColor
        {
            get { return DividingLine.EndPointColor; }
            set { DividingLine.EndPointColor = value; }
        }

        /// <summary>
        /// These offsets are measured across the line from the rectangle centre: X offsets for a
        /// vertical line, Y offsets for a horizontal one.
        /// </summary>
        internal float LineStartMarkerOffset { get; set; }

        internal float LineEndMarkerOffset { get; set; }

        /// <summary>
        /// Rebuilds both ends from Position, the size and the stored offsets, and keeps the line's
        /// current orientation. For example, with centre (50,50), height 100, offsets 10 and -10,
        /// and start above end, this gives start (60,0) and end (40,100). Any other DividingLineDir
        /// value leaves the markers unchanged.
        /// </summary>
        internal void RepositionDividingLine()
        {
            var startMarker = DividingLine.StartMarker;
            var endMarker = DividingLine.EndMarker;

            if (DividingLineDir == LineDirection.Vertical)
            {
                if (startMarker.Position.Y < endMarker.Position.Y)
                {
                    startMarker.Position = new PointF(Position.X + LineStartMarkerOffset, Position.Y - Height * 0.5f);
                    endMarker.Position = new PointF(Position.X + LineEndMarkerOffset, Position.Y + Height * 0.5f);
                }
                else
                {
                    startMarker.Position = new PointF(Position.X + LineStartMarkerOffset, Position.Y + Height * 0.5f);
                    endMarker.Position = new PointF(Position.X + LineEndMarkerOffset, Position.Y - Height * 0.5f);
                }
            }
                // else when horizontal
            else if (DividingLineDir == LineDirection.Horizontal)
            {
                if (startMarker.Position.X < endMarker.Position.X)
                {
                    startMarker.Position = new PointF(Position.X - Width*0.5f, Position.Y + LineStartMarkerOffset);
                    endMarker.Position = new PointF(Position.X + Width*0.5f, Position.Y + LineEndMarkerOffset);
                }
                else
                {
                    startMarker.Position = new PointF(Position.X + Width*0.5f, Position.Y + LineStartMarkerOffset);
                    endMarker.Position = new PointF(Position.X - Width*0.5f, Position.Y + LineEndMarkerOffset);
                }
            }
        }

        /// <summary>
        /// Stores each end's offset clamped to the rectangle. For example, vertical with centre X
        /// 50 and width 100, a start X of 120 gives an offset of 50 after clamping, and an end X of
        /// 30 gives -20.
        /// </summary>
        public void PositionDividingLine(PointF startPosition, PointF endPosition)
        {
            if (DividingLineDir == LineDirection.Vertical)
            {
                float maxOffset = Width*0.5f;
                LineStartMarkerOffset = Math.Min(Math.Max(startPosition.X - Position.X, -maxOffset), maxOffset);
                LineEndMarkerOffset = Math.Min(Math.Max(endPosition.X - Position.X, -maxOffset), maxOffset);

            }
            else if (DividingLineDir == LineDirection.Horizontal)
            {
                float maxOffset = Height*0.5f;
                LineStartMarkerOffset = Math.Min(Math.Max(startPosition.Y - Position.Y, -maxOffset), maxOffset);
                LineEndMarkerOffset = Math.Min(Math.Max(endPosition.Y - Position.Y, -maxOffset), maxOffset);
            }

            // The raw points are set only so that the comparison in RepositionDividingLine takes
            // its orientation from them. They are overwritten right after.
            DividingLine.StartMarker.Position = startPosition;
            DividingLine.EndMarker.Position = endPosition;

            RepositionDividingLine();
        }

        /// <summary>
        /// Copies the dividing line's width and colour onto every current anchor's width line.
        /// Anchors added later are not updated until this is called again.
        /// </summary>
        public void NormalizeLineSettings()
        {
            foreach (var anchor in _anchorMarkers)
            {
                anchor.WidthLine.LineWidth = DividingLine.LineWidth;
                anchor.WidthLine.LineColor = DividingLine.LineColor;
            }
        }

        protected override void RenderName(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            // With ShowOnlyLines set, the label is centred on the dividing line's midpoint instead
            // of the rectangle centre.
            if ((renderingSettings.HideLabels && AlwaysShowLabels == false) || string.IsNullOrEmpty(Name))
            {
                return;
            }

            var renderLocation = Position;
            if (ShowOnlyLines)
            {
                renderLocation = new PointF((DividingLine.StartMarker.Position.X + DividingLine.EndMarker.Position.X) / 2, (DividingLine.StartMarker.Position.Y + DividingLine.EndMarker.Position.Y) / 2);
            }

            var textSize = renderService.GetTextSize(DefaultFontType, Name);
            var textPosition = renderService.PositionTextWithPointAsCenter(renderingSettings, renderLocation, textSize);
            renderService.RenderTextWithBackground(DefaultFontType, Name, textPosition, TextColor, textSize);
        }

        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            if (ShowOnlyLines == false)
            {
                base.DoRender(renderingSettings, renderService, activeShader);
            }
            
            DividingLine.Render(renderingSettings, renderService);

            foreach (var item in _anchorMarkers)
            {
                item.Render(renderingSettings, renderService);
            }

            // Width-line text is drawn in its own pass after every marker has rendered.
            foreach (var anchor in _anchorMarkers)
            {
                if (anchor.WidthLine.IsEnabled)
                {
                    anchor.WidthLine.RenderOptionalText(renderingSettings, renderService);
                }
            }

            renderService.SetCurrentLayer(LayerType.Lines);

            // Joins each neighbouring pair of anchors start to start and end to end, and skips a
            // pair if either width line is disabled. With 3 anchors, pairs (0,1) and (1,2) are
            // joined, and with fewer than 2 the loop does nothing.
            for (int ii = 0; ii < _anchorMarkers.Count - 1; ++ii)
            {
                var firstLine = _anchorMarkers[ii].WidthLine;
                var secondLine = _anchorMarkers[ii + 1].WidthLine;

                if (firstLine.IsEnabled && secondLine.IsEnabled)
                {
                    renderService.RenderLine(firstLine.StartMarker.Position, secondLine.StartMarker.Position, LineColor,
                        DefaultSegmentWidth, false);
                    renderService.RenderLine(firstLine.EndMarker.Position, secondLine.EndMarker.Position, LineColor,
                        DefaultSegmentWidth, false);
                }

            }

            RenderName(renderingSettings, renderService);
        }

        /// <summary>
        /// Moves only one coordinate of endPoint, the one across the line: X for a vertical line, Y
        /// for a horizontal one. The destination is first clamped into the rectangle. The point is
        /// then kept on its side of the dividing line, measured where that line crosses the
        /// anchor's first width marker. widthLineId must be a valid index into AnchorMarkers.
        /// </summary>
        internal void ModifyWidthLineEndpoint(int widthLineId, SimpleMarker endPoint, PointF destination)
        {
            var boundedNewLocation = new PointF(
                Math.Min(Math.Max(destination.X, Position.X - Width*0.5f), Position.X + Width*0.5f),
                Math.Min(Math.Max(destination.Y, Position.Y - Height*0.5f), Position.Y + Height*0.5f));

            if (DividingLineDir == LineDirection.Vertical)
            {
                // relPos is how far the first width marker sits along the dividing line, measured
                // by Y, and border is the line's X at that point. For example, start (40,0), end
                // (60,100) and marker Y 25 give relPos 0.25 and border 40 - 0.25 * (40 - 60) = 45.
                float relPos = Math.Abs(DividingLine.StartMarker.Position.Y - AnchorMarkers[widthLineId].FirstWidthMarker.Position.Y) / Math.Abs(DividingLine.StartMarker.Position.Y - DividingLine.EndMarker.Position.Y);
                float border = DividingLine.StartMarker.Position.X - relPos * (DividingLine.StartMarker.Position.X - DividingLine.EndMarker.Position.X);

                // A point left of the border that would reach or cross it stops at ceil(border -
                // 1), which is 44 for border 45. A point on the right stops at floor(border + 1),
                // which is 46. A point exactly on the border moves without this limit.
                if (endPoint.Position.X < border && boundedNewLocation.X >= border)
                {
                    boundedNewLocation = new PointF((float)Math.Ceiling(border - 1), boundedNewLocation.Y);
                }
                else if (endPoint.Position.X > border && boundedNewLocation.X <= border)
                {
                    boundedNewLocation = new PointF((float)Math.Floor(border + 1), boundedNewLocation.Y);
                }
                endPoint.Position = new PointF(boundedNewLocation.X, endPoint.Position.Y);
            }
            else if (DividingLineDir == LineDirection.Horizontal)
            {
                // Works like the vertical case with the axes swapped: relPos is measured by X and
                // border is the line's Y.
                float relPos = Math.Abs(DividingLine.StartMarker.Position.X - AnchorMarkers[widthLineId].FirstWidthMarker.Position.X) / Math.Abs(DividingLine.StartMarker.Position.X - DividingLine.EndMarker.Position.X);
                float border = DividingLine.StartMarker.Position.Y - relPos * (DividingLine.StartMarker.Position.Y - DividingLine.EndMarker.Position.Y);

                if (endPoint.Position.Y < border && boundedNewLocation.Y >= border)
                {
                    boundedNewLocation = new PointF(boundedNewLocation.X, (float)Math.Ceiling(border - 1));
                }
                else if (endPoint.Position.Y > border && boundedNewLocation.Y <= border)
                {
                    boundedNewLocation = new PointF(boundedNewLocation.X, (float)Math.Floor(border + 1));
                }
                endPoint.Position = new PointF(endPoint.Position.X, boundedNewLocation.Y);
            }
        }
    }
}
