/*
 * Displays a draggable coordinate system made of an origin marker and X and Y axis lines that
 * start at it. Both axes begin by sharing the origin object as their start marker, so moving the
 * origin moves both axes. Dragging an axis body detaches it by giving it a cloned, unnamed start
 * marker, and on mouse-up each detached axis whose start lies within half the origin's ActualSize
 * of the origin is reattached. Mouse down, move and up share _hitComponent, _lastPoint and the
 * canvas movement lock; each drag step raises SystemChanged, and a click raises SystemSelected.
 */
using System.Drawing;
using System.Windows;

namespace OpenGLCanvas2DProps.Overlays
{
    using OpenGLCanvas2DLib;
    using OpenGLCanvas2DProps.Components;
    using System.Windows.Forms;

    public sealed class SeparablePerspectiveOverlay : GLSceneOverlayBase
    {
        public static readonly Color DefaultSystemColor = Color.SaddleBrown;
        public static readonly Color DefaultTextColor = Color.LightGreen;

        public NamedMarker Origin { get; }

        public MarkerLine XAxis { get; }

        public MarkerLine YAxis { get; }

        /// <summary>
        /// Reads the colour from the origin only. The setter paints every marker and both lines; a
        /// shared start marker is the origin itself and simply receives the same colour again.
        /// </summary>
        public Color SystemColor
        {
            get { return this.Origin.MarkerColor; }
            set
            {
                this.Origin.MarkerColor = value;

                this.XAxis.LineColor = value;
                this.XAxis.StartMarker.MarkerColor = value;
                this.XAxis.EndMarker.MarkerColor = value;

                this.YAxis.LineColor = value;
                this.YAxis.StartMarker.MarkerColor = value;
                this.YAxis.EndMarker.MarkerColor = value;
            }
        }

        /// <summary>
        /// Applies only to markers; the lines themselves carry no text colour.
        /// </summary>
        public Color TextColor
        {
            get { return this.Origin.TextColor; }
            set
            {
                this.Origin.TextColor = value;

                this.XAxis.StartMarker.TextColor = value;
                this.XAxis.EndMarker.TextColor = value;

                this.YAxis.StartMarker.TextColor = value;
                this.YAxis.EndMarker.TextColor = value;
            }
        }

        public SeparablePerspectiveOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
            // Initial layout: the X end lies 100 units from the origin along +X and the Y end 100
            // units along -Y.
            this.Origin = new NamedMarker("0", new PointF(150, 250));
            this.XAxis = new MarkerLine(this.Origin, new NamedMarker("X", new PointF(250, 250))) { StartMarkerShared = true };
            this.YAxis = new MarkerLine(this.Origin, new NamedMarker("Y", new PointF(150, 150))) { StartMarkerShared = true };

            // Colours are applied after all three components exist so the setters reach every
            // marker.
            this.SystemColor = DefaultSystemColor;
            this.TextColor = DefaultTextColor;
        }

        /// <summary>
        /// Does nothing if the line is already detached; otherwise the clone replaces the shared
        /// origin so later moves of this line leave the origin in place.
        /// </summary>
        public void SeparateAxisLineFromOrigin(MarkerLine line)
        {
            if (line.StartMarkerShared)
            {
                line.StartMarker = line.StartMarker.Clone();
                line.StartMarker.Name = string.Empty;

                line.StartMarkerShared = false;
            }
        }

        /// <summary>
        /// Reattaches regardless of distance; an already shared line is left untouched.
        /// </summary>
        public void AttachAxisLineToOrigin(MarkerLine axisLine)
        {
            this.SnapAxisLineToOrigin(axisLine, false);
        }

        /// <summary>
        /// The origin is drawn last, after both axes.
        /// </summary>
        protected override void DoRender()
        {
            this.YAxis.Render(this.UserInteractive.RenderingSettings, this.RenderService);
            this.XAxis.Render(this.UserInteractive.RenderingSettings, this.RenderService);
            this.Origin.Render(this.UserInteractive.RenderingSettings, this.RenderService);
        }

        private GLComponentBase _hitComponent;
        /// <summary>
        /// Pointer position from the previous move step, used to translate a dragged axis line.
        /// </summary>
        private PointF _lastPoint;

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

            if (this._hitComponent == null)
            {
                GLComponentBase possibleHitComponent = this.GetHitComponentIfAny(e.Location);

                if (possibleHitComponent != null)
                {
                    this._hitComponent = possibleHitComponent;

                    this._lastPoint = e.Location;

                    // Only the movement lock is taken here; the selection lock is set by clicks.
                    this.UserInteractive.MovementLock = this;

                    MarkerComponent marker = this._hitComponent as MarkerComponent;

                    if (marker != null)
                    {
                        marker.Grabbed = true;
                        this.UserInteractive.RefreshWindow();
                    }
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.MovementLock != null && this.UserInteractive.MovementLock != this)
            {
                return;
            }

            GLComponentBase possibleHitComponent = this._hitComponent ?? this.GetHitComponentIfAny(e.Location);

            if (possibleHitComponent != null)
            {
                // Line bodies show the move cursor and markers the hand cursor; with nothing hit
                // the cursor is left unchanged.
                this.SetCursor(possibleHitComponent is MarkerLine ? Cursors.SizeAll : Cursors.Hand);
            }

            if (this._hitComponent != null)
            {
                MarkerComponent marker = this._hitComponent as MarkerComponent;

                if (marker != null)
                {
                    // While an axis shares the origin, moving the origin moves that axis's start
                    // too, because both refer to one object.
                    marker.Position = e.Location;
                }
                else
                {
                    MarkerLine line = this._hitComponent as MarkerLine;

                    if (line != null)
                    {
                        // Detaching before the shift keeps the origin in place while the line
                        // moves.
                        this.SeparateAxisLineFromOrigin(line);

                        // The delta is subtracted from both ends; going from (50, 50) to (55, 48)
                        // gives a diff of (-5, 2), so both markers move by (5, -2).
                        float diffX = this._lastPoint.X - e.X;
                        float diffY = this._lastPoint.Y - e.Y;

                        line.StartMarker.Position = new PointF(line.StartMarker.Position.X - diffX, line.StartMarker.Position.Y - diffY);
                        line.EndMarker.Position = new PointF(line.EndMarker.Position.X - diffX, line.EndMarker.Position.Y - diffY);

                        this._lastPoint = e.Location;
                    }
                }

                this.OnSystemChanged();
                this.AutoRefreshWindow();
            }

        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            bool hit = false;

            if (this.UserInteractive.SelectionLock == this)
            {
                this.UserInteractive.SelectionLock = null;
            }

            if (this._hitComponent != null)
            {
                this.UserInteractive.MovementLock = null;

                // The non-short-circuit | makes both axes attempt a snap even when the first
                // succeeds.
                hit |= this.SnapAxisLineToOrigin(this.XAxis, true) | this.SnapAxisLineToOrigin(this.YAxis, true);

                if (hit) this.OnSystemChanged();

                MarkerComponent marker = _hitComponent as MarkerComponent;

                if (marker != null) marker.Grabbed = false;

                this._hitComponent = null;

                // The window is redrawn only when an axis snapped or a marker was released.
                if (hit || marker != null) this.UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.SelectionLock != null && this.UserInteractive.SelectionLock != this)
            {
                return;
            }

            if ((this._hitComponent ?? this.GetHitComponentIfAny(e.Location)) != null)
            {
                this.UserInteractive.SelectionLock = this;
                this.OnSystemSelected(e);
            }
        }

        protected override void Destroy()
        {
        }

        /// <summary>
        /// Checks in a fixed priority: the origin, then the X markers and X line body, then the Y
        /// markers and Y line body. While an axis is attached its start marker is the origin, which
        /// was already tested first.
        /// </summary>
        private GLComponentBase GetHitComponentIfAny(PointF location)
        {
            if (this.Origin.IsEnabled && this.Origin.HitTest(location))
            {
                return this.Origin;
            }

            if (this.XAxis.StartMarker.IsEnabled && this.XAxis.StartMarker.HitTest(location))
            {
                return this.XAxis.StartMarker;
            }

            if (this.XAxis.EndMarker.IsEnabled && this.XAxis.EndMarker.HitTest(location))
            {
                return this.XAxis.EndMarker;
            }

            if (this.XAxis.IsEnabled && this.XAxis.HitTest(location))
            {
                return this.XAxis;
            }

            if (this.YAxis.StartMarker.IsEnabled && this.YAxis.StartMarker.HitTest(location))
            {
                return this.YAxis.StartMarker;
            }

            if (this.YAxis.EndMarker.IsEnabled && this.YAxis.EndMarker.HitTest(location))
            {
                return this.YAxis.EndMarker;
            }

            if (this.YAxis.IsEnabled && this.YAxis.HitTest(location))
            {
                return this.YAxis;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the line was detached and is now attached. With checkDistance,
        /// the start must lie within half the origin's ActualSize; for ActualSize 10 that is 5
        /// units.
        /// </summary>
        private bool SnapAxisLineToOrigin(MarkerLine axisLine, bool checkDistance)
        {
            if (axisLine.StartMarkerShared) return false;

            if (checkDistance)
            {
                Vector vec = new Vector(axisLine.StartMarker.Position.X - this.Origin.Position.X, axisLine.StartMarker.Position.Y - this.Origin.Position.Y);

                if ((float)vec.Length > this.Origin.ActualSize / 2f) return false;
            }

            axisLine.StartMarker = this.Origin;
            axisLine.StartMarkerShared = true;

            return true;
        }

        public event System.EventHandler SystemChanged;

        private void OnSystemChanged()
        {
            // Carries no data; subscribers read the current positions from Origin, XAxis and
            // YAxis.
            SystemChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public event System.EventHandler<CanvasMouseEventArgs> SystemSelected;

        private void OnSystemSelected(CanvasMouseEventArgs cmea)
        {
            // The event's coordinates pass through TransformOutgoingMouseCoords before they reach
            // subscribers.
            SystemSelected?.Invoke(this, this.TransformOutgoingMouseCoords(cmea));
        }
    }
}
