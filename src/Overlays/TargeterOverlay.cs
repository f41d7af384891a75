/*
 * Draws two sets of guide lines across the whole canvas: lines perpendicular to
 * HorizontalAxisDirection through each point in VerticalLineOrigins, and lines along it through
 * each point in HorizontalLineOrigins. The user can drag them with the left button. Mouse-down
 * hit-tests the lines, but only while the direction is still the default, stores the hit vertical
 * and horizontal indices, and takes the movement lock. Mouse-move moves the hit line, or in
 * equidistant mode every line of that set symmetrically about the canvas centre, and raises
 * TargeterMoved. Zoom is captured in DoRender and read by hit testing, so hit tolerance follows
 * the last rendered zoom.
 */
namespace OpenGLCanvas2DProps.Overlays
{
    using OpenGLCanvas2DLib;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Forms;

    public sealed class TargeterOverlay : GLSceneOverlayBase
    {
        public static readonly Color DefaultLineColor = Color.OrangeRed;
        public static readonly float DefaultLineWidth = 1.25f;
        public static readonly Vector DefaultHorizontalAxisDirection = new Vector(1, 0);

        private readonly List<PointF> _verticalLineOrigins = new List<PointF>();
        private readonly List<PointF> _horizontalLineOrigins = new List<PointF>();

        /// <summary>
        /// Index of the dragged vertical line, or -1; both indices may be set at once when a press
        /// lands where two lines cross.
        /// </summary>
        private int _hitVertLineId = -1;
        private int _hitHorizLineId = -1;

        public TargeterOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
            this.LineColor = DefaultLineColor;
            this.LineWidth = DefaultLineWidth;
            this.HorizontalAxisDirection = DefaultHorizontalAxisDirection;
        }

        public IList<PointF> VerticalLineOrigins
        {
            get { return this._verticalLineOrigins; }
        }

        public IList<PointF> HorizontalLineOrigins
        {
            get { return this._horizontalLineOrigins; }
        }

        public Vector HorizontalAxisDirection { get; set; }

        public Color LineColor { get; set; }

        public float LineWidth { get; set; }

        public bool AreLinesEquidistantFromCenter { get; set; }

        public bool StippleEnabled { get; set; }

        /// <summary>
        /// Set only in DoRender, so it stays zero until the first render.
        /// </summary>
        private float Zoom { get; set; }

        /// <summary>
        /// For example, LineWidth 1.25 at zoom 2 gives 2.5, and hit testing allows twice that
        /// distance.
        /// </summary>
        private float ActualLineWidth { get { return this.LineWidth * this.Zoom; } }

        protected override void DoRender()
        {
            this.Zoom = this.UserInteractive.RenderingSettings.ZoomFactor;

            RectangleF canvasRect = this.UserInteractive.BoundingRectangle;
            // The canvas bounds, offset by TopLeft and half a unit and grown by one unit in each
            // dimension, are the area the lines are clipped to.
            RectangleF perspRect = new RectangleF(canvasRect.X - this.TopLeft.X - 0.5f, canvasRect.Y - this.TopLeft.Y - 0.5f, canvasRect.Width + 1, canvasRect.Height + 1);

            // The direction rotated by 90 degrees; the default (1, 0) gives (0, 1).
            Vector vertLine = new Vector(-this.HorizontalAxisDirection.Y, this.HorizontalAxisDirection.X);

            foreach (PointF offset in this._verticalLineOrigins)
            {
                // Each line is clipped to the rectangle, and a line that does not cross it in two
                // points is not drawn.
                PointF[] res = CanvasUtils.IntersectLineWithRectangle(new PointF(offset.X - 0.5f, offset.Y - 0.5f), vertLine, perspRect, false);

                if (res.Length == 2)
                {
                    // Drawing uses LineWidth, while hit testing uses the zoom-scaled
                    // ActualLineWidth.
                    this.RenderService.RenderLine(res[0], res[1], this.LineColor, this.LineWidth, this.StippleEnabled);
                }
            }

            foreach (PointF offset in this._horizontalLineOrigins)
            {
                PointF[] res = CanvasUtils.IntersectLineWithRectangle(new PointF(offset.X - 0.5f, offset.Y - 0.5f), this.HorizontalAxisDirection, perspRect, false);

                if (res.Length == 2)
                {
                    this.RenderService.RenderLine(res[0], res[1], this.LineColor, this.LineWidth, this.StippleEnabled);
                }
            }
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.MovementLock != null)
            {
                return;
            }

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // A new drag starts only when no line is currently held.
            if (this._hitVertLineId == -1 && this._hitHorizLineId == -1)
            {
                this.GetHitLinesIfAny(e.Location, out this._hitVertLineId, out this._hitHorizLineId);

                if (this._hitVertLineId != -1 || this._hitHorizLineId != -1)
                {
                    this.UserInteractive.MovementLock = this;
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.MovementLock != null && this.UserInteractive.MovementLock != this)
            {
                return;
            }

            int hitVertLineIndex;
            int hitHorizLineIndex;

            if (this._hitVertLineId != -1 || this._hitHorizLineId != -1)
            {
                hitVertLineIndex = this._hitVertLineId;
                hitHorizLineIndex = this._hitHorizLineId;
            }
            else
            {
                // Outside a drag, a fresh hit test drives only the cursor.
                this.GetHitLinesIfAny(e.Location, out hitVertLineIndex, out hitHorizLineIndex);
            }

            // A vertical line shows a west-east cursor, a horizontal line a north-south cursor,
            // and a crossing the four-way cursor; with nothing hit the cursor is left unchanged.
            if (hitVertLineIndex != -1 && hitHorizLineIndex == -1)
            {
                this.SetCursor(Cursors.SizeWE);
            }
            else if (hitVertLineIndex == -1 && hitHorizLineIndex != -1)
            {
                this.SetCursor(Cursors.SizeNS);
            }
            else if (hitVertLineIndex != -1 && hitHorizLineIndex != -1)
            {
                this.SetCursor(Cursors.SizeAll);
            }

            if (this._hitVertLineId != -1 || this._hitHorizLineId != -1)
            {
                RectangleF rect = this.UserInteractive.BoundingRectangle;

                if (this._hitVertLineId != -1)
                {
                    if (this.AreLinesEquidistantFromCenter)
                    {
                        // In equidistant mode the hit index is ignored and every vertical line
                        // moves. For width 800 the centre is 400.5; a pointer at 300.5 gives
                        // distance 100, so lines left of centre go to 300.5 and the rest to 500.5.
                        // Distance is capped at the centre value.
                        float center = rect.Width * 0.5f + 0.5f;
                        float distFromCenter = Math.Min(Math.Abs(center - e.X), center);

                        for (int i = 0; i < this._verticalLineOrigins.Count; i++)
                        {
                            PointF lineOrigin = this._verticalLineOrigins[i];
                            // A line exactly at the centre goes left when its index is even and
                            // right when odd, so coinciding pairs split apart.
                            this._verticalLineOrigins[i] = lineOrigin.X < center || (Math.Abs(lineOrigin.X - center) < double.Epsilon && i % 2 == 0) ? new PointF(center - distFromCenter, lineOrigin.Y) : new PointF(center + distFromCenter, lineOrigin.Y);
                        }
                    }
                    else
                    {
                        PointF lineOrigin = this._verticalLineOrigins[this._hitVertLineId];
                        // Only X changes, clamped to [0, Width + 1]; Y is kept.
                        this._verticalLineOrigins[this._hitVertLineId] = new PointF(Math.Min(Math.Max(e.X, 0), rect.Width + 1), lineOrigin.Y);
                    }
                }

                if (this._hitHorizLineId != -1)
                {
                    if (this.AreLinesEquidistantFromCenter)
                    {
                        // Same scheme as the vertical case, using the canvas height and the
                        // pointer's Y.
                        float center = rect.Height * 0.5f + 0.5f;
                        float distFromCenter = Math.Min(Math.Abs(center - e.Y), center);

                        for (int i = 0; i < this._horizontalLineOrigins.Count; i++)
                        {
                            PointF lineOrigin = this._horizontalLineOrigins[i];
                            this._horizontalLineOrigins[i] = lineOrigin.Y < center || (Math.Abs(lineOrigin.Y - center) < double.Epsilon && i % 2 == 0) ? new PointF(lineOrigin.X, center - distFromCenter) : new PointF(lineOrigin.X, center + distFromCenter);
                        }
                    }
                    else
                    {
                        PointF lineOrigin = this._horizontalLineOrigins[this._hitHorizLineId];
                        // Only Y changes, clamped to [0, Height + 1].
                        this._horizontalLineOrigins[this._hitHorizLineId] = new PointF(lineOrigin.X, Math.Min(Math.Max(e.Y, 0), rect.Height + 1));
                    }
                }

                this.OnTargeterMoved();
                this.AutoRefreshWindow();
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // The lock is released only if this overlay was dragging a line.
            if (this._hitVertLineId != -1 || this._hitHorizLineId != -1)
            {
                this.UserInteractive.MovementLock = null;

                this._hitVertLineId = -1;
                this._hitHorizLineId = -1;
            }
        }

        protected override void Destroy()
        {
        }

        private void GetHitLinesIfAny(PointF location, out int hitVertLineId, out int hitHorizLineId)
        {
            hitVertLineId = -1;
            hitHorizLineId = -1;

            // Hit testing compares plain X and Y distances, so with a rotated direction no line
            // can be grabbed.
            if (this.HorizontalAxisDirection != DefaultHorizontalAxisDirection)
            {
                return;
            }

            for (int i = 0; i < this._verticalLineOrigins.Count; i++)
            {
                // Hit when floor(|x - originX + 0.5|) <= 2 * ActualLineWidth. With origin X 100
                // and tolerance 2.5, X 102 gives floor(2.5) = 2 and hits, while X 103 gives
                // floor(3.5) = 3 and misses.
                if (((float)Math.Floor(Math.Abs(location.X - this._verticalLineOrigins[i].X + 0.5f)) <= this.ActualLineWidth * 2))
                {
                    hitVertLineId = i;
                    // The first matching line in each list wins, and one vertical and one
                    // horizontal line can both be reported.
                    break;
                }
            }

            for (int i = 0; i < this._horizontalLineOrigins.Count; i++)
            {
                if (((float)Math.Floor(Math.Abs(location.Y - this._horizontalLineOrigins[i].Y + 0.5f)) <= this.ActualLineWidth * 2))
                {
                    hitHorizLineId = i;
                    return;
                }
            }
        }

        public event EventHandler TargeterMoved;

        private void OnTargeterMoved()
        {
            // Carries no data; subscribers read the updated origin lists.
            this.TargeterMoved?.Invoke(this, EventArgs.Empty);
        }
    }
}
