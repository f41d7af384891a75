/*
 * Lets the user drag, resize and select a list of composite rectangles on the canvas, each with a
 * dividing line and a width line per anchor marker. Mouse-down hit-tests the rectangles, stores
 * the grabbed component, rectangle index and width-line index in fields, and takes the shared
 * movement and selection locks. Mouse-move reads that stored state to edit the grabbed part and
 * raises RectangleMoved, RectangleExpanded or WidthMarkerMoved, so a drag depends on mouse-down
 * having run first. Mouse-up releases the locks and clears the grabbed component, and a click
 * raises RectangleSelected with the indices of whatever is hit.
 */
namespace OpenGLCanvas2DProps.Overlays
{
    using OpenGLCanvas2DLib;
    using OpenGLCanvas2DProps.Components;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    public sealed class RectanglesOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// Later entries are drawn after earlier ones and are hit-tested first, so the last
        /// matching rectangle wins a press.
        /// </summary>
        private readonly List<CompositeRect> _rectangles = new List<CompositeRect>();

        /// <summary>
        /// Component grabbed by the current drag, or null when no drag is active; set in
        /// OnMouseDown and cleared in OnMouseUp.
        /// </summary>
        private GLComponentBase _hitComponent;
        private HitResult _hitResult;
        /// <summary>
        /// Rectangle index in _rectangles, or -1 when nothing was hit.
        /// </summary>
        private int _hitRectangleIndex;
        /// <summary>
        /// Index into the hit rectangle's AnchorMarkers; -1 means the hit was a dividing-line
        /// marker or the rectangle body, not a width line.
        /// </summary>
        private int _hitWidthLineIndex;

        /// <summary>
        /// Rectangle Position minus the pointer at grab time, passed to ModifyRectangle on every
        /// move step.
        /// </summary>
        private PointF _hitOffset;
        /// <summary>
        /// Previous pointer location; move deltas are measured from it, and it is updated after
        /// each step that uses it.
        /// </summary>
        private PointF _lastPoint;

        public RectanglesOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
        }

        /// <summary>
        /// Returns the live list, so callers add and remove rectangles directly, and the indices
        /// carried by the events refer to positions in it.
        /// </summary>
        public IList<CompositeRect> Rectangles
        {
            get { return this._rectangles; }
        }

        protected override void DoRender()
        {
            foreach (CompositeRect rect in this._rectangles)
            {
                if (rect.IsEnabled)
                {
                    rect.Render(this.UserInteractive.RenderingSettings, this.RenderService);
                }
            }
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.MovementLock != null)
            {
                return;
            }

            // The button chooses the hit test: left tests markers, width lines and edges with the
            // inside bit masked off, while middle tests only the inside of a rectangle.
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle)
            {
                return;
            }

            // A new drag starts only when none is in progress.
            if (this._hitComponent == null)
            {
                this._hitComponent = this.GetHitComponentIfAny(e.Location, e.Button == MouseButtons.Left, e.Button == MouseButtons.Middle, out this._hitResult, out this._hitRectangleIndex, out this._hitWidthLineIndex);
 
                if (this._hitComponent != null)
                {
                    this.UserInteractive.MovementLock = this;
                    this.UserInteractive.SelectionLock = this;

                    // For example, a rectangle at (100, 50) pressed at (120, 70) stores an offset
                    // of (-20, -20).
                    this._hitOffset = new PointF(this._rectangles[this._hitRectangleIndex].Position.X - e.X, this._rectangles[this._hitRectangleIndex].Position.Y - e.Y);
                    this._lastPoint = e.Location;

                    MarkerComponent marker = this._hitComponent as MarkerComponent;

                    // Grabbed markers are flagged and the window is redrawn at once rather than
                    // waiting for the first move.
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
            // The handler runs while no overlay holds the movement lock, for hover feedback, or
            // while this overlay holds it during its own drag.
            if (this.UserInteractive.MovementLock != null && this.UserInteractive.MovementLock != this)
            {
                return;
            }

            HitResult hitResult = this._hitResult;
            int rectId = this._hitRectangleIndex;
            // During a drag the stored hit state drives the cursor; otherwise a fresh hit test
            // with both tests on is used and its width-line index is discarded.
            GLComponentBase hitComponent = this._hitComponent ?? this.GetHitComponentIfAny(e.Location, true, true, out hitResult, out rectId, out int _);

            if (hitComponent is SimpleMarker) SetCursor(Cursors.Hand);
            else if (hitComponent is SimpleLine) SetCursor(Cursors.UpArrow);
            else if (rectId > -1) SetCursor(TransparentRect.MapHitResultToCursor(hitResult));

            if (this._hitComponent != null)
            {
                CompositeRect hitRect = this._rectangles[this._hitRectangleIndex];
                SimpleMarker hitMarker;

                if ((hitMarker = this._hitComponent as SimpleMarker) != null)
                {
                    // A -1 width-line index means this marker is an end of the dividing line.
                    if (this._hitWidthLineIndex == -1)
                    {
                        float pos = 0;

                        if (hitRect.DividingLineDir == LineDirection.Vertical)
                        {
                            // The marker moves along X only, clamped to half the width around
                            // Position; for Position.X 200, Width 100 and pointer X 280, pos =
                            // min(max(80, -50), 50) = 50 and the marker lands at X 250.
                            pos = System.Math.Min(System.Math.Max(e.X - hitRect.Position.X, -(hitRect.Width * 0.5f)), hitRect.Width * 0.5f);
                            hitMarker.Position = new PointF(hitRect.Position.X + pos, hitMarker.Position.Y);
                        }
                        else if (hitRect.DividingLineDir == LineDirection.Horizontal)
                        {
                            pos = System.Math.Min(System.Math.Max(e.Y - hitRect.Position.Y, -(hitRect.Height * 0.5f)), hitRect.Height * 0.5f);
                            hitMarker.Position = new PointF(hitMarker.Position.X, hitRect.Position.Y + pos);
                        }
  
                        // The clamped offset is stored on the rectangle for whichever
                        // dividing-line end was dragged, and is later read back to size the
                        // expansion.
                        if (hitMarker == hitRect.DividingLine.StartMarker) hitRect.LineStartMarkerOffset = pos;
                        else if (hitMarker == hitRect.DividingLine.EndMarker) hitRect.LineEndMarkerOffset = pos;

                        this.OnRectangleMoved(this._hitRectangleIndex);
                    }
                    else
                    {
                        // Width-line end markers are moved through the rectangle, which receives
                        // the raw pointer location.
                        hitRect.ModifyWidthLineEndpoint(this._hitWidthLineIndex, hitMarker, e.Location);
                        this.OnWidthMarkerMoved(this._hitRectangleIndex, this._hitWidthLineIndex);
                    }
                }
                else if (this._hitComponent is SimpleLine)
                {
                    // Dragging a width line's body shifts both of its markers by the pointer
                    // delta; from (10, 10) to (13, 8) each marker moves by (3, -2).
                    SizeF curOffset = new SizeF(e.X - this._lastPoint.X, e.Y - this._lastPoint.Y);

                    SimpleMarker m1 = hitRect.AnchorMarkers[this._hitWidthLineIndex].FirstWidthMarker;
                    hitRect.ModifyWidthLineEndpoint(this._hitWidthLineIndex, m1, m1.Position + curOffset);

                    SimpleMarker m2 = hitRect.AnchorMarkers[this._hitWidthLineIndex].SecondWidthMarker;
                    hitRect.ModifyWidthLineEndpoint(this._hitWidthLineIndex, m2, m2.Position + curOffset);

                    this._lastPoint = e.Location;
                    this.OnWidthMarkerMoved(this._hitRectangleIndex, this._hitWidthLineIndex);
                }
                else if (this._hitRectangleIndex > -1)
                {
                    bool horizExpanded = hitRect.DividingLineDir == LineDirection.Horizontal;
                    bool vertExpanded = hitRect.DividingLineDir == LineDirection.Vertical;

                    // Twice the larger absolute dividing-line offset; offsets of -30 and 20 give
                    // 60. Only the axis matching the dividing-line direction gets a non-zero
                    // value.
                    float horizExp = hitRect.DividingLineDir == LineDirection.Horizontal ? System.Math.Max(System.Math.Abs(hitRect.LineStartMarkerOffset), System.Math.Abs(hitRect.LineEndMarkerOffset)) * 2 : 0;
                    float vertExp = hitRect.DividingLineDir == LineDirection.Vertical ? System.Math.Max(System.Math.Abs(hitRect.LineStartMarkerOffset), System.Math.Abs(hitRect.LineEndMarkerOffset)) * 2 : 0;

                    hitRect.ModifyRectangle(this._hitResult, this._hitOffset, this._lastPoint, e.Location, horizExpanded, vertExpanded, horizExp, vertExp);
                    // Runs after the rectangle changes so the dividing line follows its new
                    // geometry.
                    hitRect.RepositionDividingLine();
                    this._lastPoint = e.Location;

                    // Dragging only the left or right edge of a vertically divided rectangle, or
                    // only the top or bottom edge of a horizontally divided one, counts as an
                    // expansion; corners and interior drags are reported as moves.
                    bool expandedHoriz = hitRect.DividingLineDir == LineDirection.Vertical &&
                                       (this._hitResult.HasFlag(HitResult.EdgeLeft) || this._hitResult.HasFlag(HitResult.EdgeRight)) &&
                                       !(this._hitResult.HasFlag(HitResult.EdgeTop) || this._hitResult.HasFlag(HitResult.EdgeBottom));
                    bool expandedVert = hitRect.DividingLineDir == LineDirection.Horizontal &&
                                       (this._hitResult.HasFlag(HitResult.EdgeTop) || this._hitResult.HasFlag(HitResult.EdgeBottom)) &&
                                       !(this._hitResult.HasFlag(HitResult.EdgeLeft) || this._hitResult.HasFlag(HitResult.EdgeRight));

                    if (expandedHoriz || expandedVert) this.OnRectangleExpanded(this._hitRectangleIndex);
                    else this.OnRectangleMoved(this._hitRectangleIndex);
                }

                // Refreshes only while a drag is active; hovering alone does not trigger it.
                this.AutoRefreshWindow();
            }

        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // The selection lock is released on any mouse-up if this overlay holds it, even when
            // no drag was active.
            if (this.UserInteractive.SelectionLock == this)
            {
                this.UserInteractive.SelectionLock = null;
            }

            if (this._hitComponent != null)
            {
                this.UserInteractive.MovementLock = null;

                MarkerComponent marker = _hitComponent as MarkerComponent;

                if (marker != null)
                {
                    marker.Grabbed = false;
                    this.UserInteractive.RefreshWindow();
                }

                // The rectangle and width-line indices keep their values here; only the component
                // reference is cleared.
                this._hitComponent = null;
            }
        }

        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            if (this.UserInteractive.SelectionLock != null && this.UserInteractive.SelectionLock != this)
            {
                return;
            }

            // The stored indices are used only if a drag is still active at click time; otherwise
            // the fresh hit test overwrites them through its out parameters.
            int rectId = this._hitRectangleIndex;
            int widthLineId = this._hitWidthLineIndex;

            HitResult hitResult;

            if ((this._hitComponent ?? this.GetHitComponentIfAny(e.Location, true, true, out hitResult, out rectId, out widthLineId)) != null)
            {
                // The selection lock stays with this overlay until a later mouse-up here releases
                // it.
                this.UserInteractive.SelectionLock = this;
                this.OnRectangleSelected(e, rectId, widthLineId);
            }
        }

        protected override void Destroy()
        {
        }

        /// <summary>
        /// Returns the first hit in this order: rectangles from last to first, and within each its
        /// dividing-line start and end markers, then each enabled width line's start marker, end
        /// marker and body, then the rectangle itself unless ShowOnlyLines is set. Outputs default
        /// to Outside and -1, and the width-line index is set only for width-line hits, which is
        /// how OnMouseMove tells the cases apart.
        /// </summary>
        private GLComponentBase GetHitComponentIfAny(PointF location, bool testComponents, bool testInside, out HitResult hitResult, out int hitRectangleId, out int hitWidthLineId)
        {
            hitResult = HitResult.Outside;
            hitRectangleId = -1;
            hitWidthLineId = -1;

            for (int i = this._rectangles.Count - 1; i >= 0; i--)
            {
                CompositeRect rect = this._rectangles[i];

                if (rect.IsEnabled)
                {
                    if (testComponents)
                    {
                        if (rect.DividingLine.StartMarker.HitTest(location))
                        {
                            hitRectangleId = i;
                            return rect.DividingLine.StartMarker;
                        }

                        if (rect.DividingLine.EndMarker.HitTest(location))
                        {
                            hitRectangleId = i;
                            return rect.DividingLine.EndMarker;
                        }

                        for (int j = 0; j < rect.AnchorMarkers.Count; j++)
                        {
                            SimpleLine widthLine = rect.AnchorMarkers[j].WidthLine;

                            if (widthLine.IsEnabled)
                            {
                                if (widthLine.StartMarker.HitTest(location))
                                {
                                    hitRectangleId = i;
                                    hitWidthLineId = j;
                                    return widthLine.StartMarker;
                                }

                                if (widthLine.EndMarker.HitTest(location))
                                {
                                    hitRectangleId = i;
                                    hitWidthLineId = j;
                                    return widthLine.EndMarker;
                                }

                                if (widthLine.HitTest(location))
                                {
                                    hitRectangleId = i;
                                    hitWidthLineId = j;
                                    return widthLine;
                                }
                            }
                        }
                    }

                    if (!rect.ShowOnlyLines)
                    {
                        hitResult = rect.HitTest(location);

                        // Without component tests only the inside bit survives, and without the
                        // inside test that bit is removed, so a left press never reports an inside
                        // hit and a middle press reports nothing but an inside hit.
                        if (!testComponents) hitResult &= HitResult.Inside;
                        if (!testInside) hitResult &= ~HitResult.Inside;

                        if (hitResult != HitResult.Outside)
                        {
                            hitRectangleId = i;
                            return rect;
                        }
                    }
                }
            }

            return null;
        }

        public event System.EventHandler<RectangleChangedEventArgs> RectangleMoved;

        /// <summary>
        /// Payload carries the index, Position, Width, Height and both dividing-line marker
        /// positions; nothing is built when there are no subscribers.
        /// </summary>
        private void OnRectangleMoved(int rectangleId)
        {
            if (this.RectangleMoved != null)
            {
                CompositeRect rect = this._rectangles[rectangleId];
                this.RectangleMoved(this, new RectangleChangedEventArgs(rectangleId, rect.Position, rect.Width, rect.Height, rect.DividingLine.StartMarker.Position, rect.DividingLine.EndMarker.Position));
            }
        }

        public event System.EventHandler<RectangleExpandedEventArgs> RectangleExpanded;

        private void OnRectangleExpanded(int rectangleId)
        {
            if (this.RectangleExpanded != null)
            {
                CompositeRect rect = this._rectangles[rectangleId];
                // Payload carries Width for a vertical dividing line and Height otherwise.
                this.RectangleExpanded(this, new RectangleExpandedEventArgs(rectangleId, rect.DividingLineDir == LineDirection.Vertical ? rect.Width : rect.Height));
            }
        }

        public event System.EventHandler<WidthLineChangedEventArgs> WidthMarkerMoved;

        private void OnWidthMarkerMoved(int rectangleId, int widthLineId)
        {
            if (this.WidthMarkerMoved != null)
            {
                CompositeRect rect = this._rectangles[rectangleId];
                // Payload carries both width-marker positions of the given anchor.
                this.WidthMarkerMoved(this, new WidthLineChangedEventArgs(rectangleId, widthLineId, rect.AnchorMarkers[widthLineId].FirstWidthMarker.Position, rect.AnchorMarkers[widthLineId].SecondWidthMarker.Position));
            }
        }

        public event System.EventHandler<RectangleSelectedEventArgs> RectangleSelected;

        private void OnRectangleSelected(CanvasMouseEventArgs cmea, int rectangleId, int widthLineId)
        {
            this.RectangleSelected?.Invoke(
                    this,
                    new RectangleSelectedEventArgs(this.TransformOutgoingMouseCoords(cmea), rectangleId, widthLineId)
                );
        }
    }
}
