/*
 * Lets the user grab and drag the markers and bodies of a list of MarkerLine objects. It draws the
 * enabled lines, hit-tests the mouse against them, and raises index-based events as their
 * positions change. A left mouse-down stores the hit component and takes the canvas-wide movement
 * and selection locks. Mouse-move drags that component according to _hitMarkerType, which the last
 * hit test set. Mouse-up releases the locks. A click without a drag raises LineSelected. Every
 * lineId sent out is the line's current index in _lines.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace OpenGLCanvas2DProps.Overlays
{
    public sealed class LinesOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// Non-null only between a left mouse-down on a component and the next mouse-up. While set,
        /// mouse-move drags it instead of testing for a new hit.
        /// </summary>
        private GLComponentBase _hitComponent;
        /// <summary>
        /// Written as a side effect of GetHitComponentIfAny. Mouse-move reads it to decide how the
        /// grabbed marker moves.
        /// </summary>
        private HitMarkerType _hitMarkerType;
        /// <summary>
        /// Previous cursor position for whole-line drags. It is updated after each move, so every
        /// move applies only the delta since the last one.
        /// </summary>
        private PointF _lastPoint;
        private readonly List<MarkerLine> _lines = new List<MarkerLine>();

        public LinesOverlay(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            LockWidthRotation = true;
        }

        /// <summary>
        /// The live backing list, not a copy. Event line ids are indexes into it, so reordering it
        /// changes what later events mean.
        /// </summary>
        public IList<MarkerLine> Lines
        {
            get { return _lines; }
        }

        /// <summary>
        /// When true, which is the constructor default, dragged width markers stay on their current
        /// direction and only their distance changes. When false, dragging also rotates the width
        /// line.
        /// </summary>
        public bool LockWidthRotation { get; set; }

        protected override void DoRender()
        {
            // Lines are drawn in list order, so later lines end up on top. GetHitComponentIfAny
            // tests them in reverse to match.
            foreach (var line in _lines.Where(line => line.IsEnabled))
            {
                line.Render(UserInteractive.RenderingSettings, RenderService);
            }
        }

        /// <summary>
        /// Grabs only with the left button, and only when no overlay holds the movement lock. A hit
        /// takes both locks so other overlays ignore the drag.
        /// </summary>
        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            // check if hit is possible
            if (UserInteractive.MovementLock != null) { return; }
            if (e.Button != MouseButtons.Left) { return; }
            // try to get hit component
            if (_hitComponent == null)
            {
                var component = GetHitComponentIfAny(e.Location);
                if (component != null)
                {
                    _hitComponent = component;
                    _lastPoint = e.Location;
                    UserInteractive.MovementLock = this;
                    UserInteractive.SelectionLock = this;
                    if (_hitComponent is MarkerComponent marker)
                    {
                        marker.Grabbed = true;
                        // Redraws at once so the grabbed state of the marker shows before any
                        // movement.
                        UserInteractive.RefreshWindow();
                    }
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            // Runs when no overlay holds the movement lock or this one does. Hovering with nothing
            // grabbed therefore still updates the cursor.
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) { return; }
            // set custom cursor on hit
            var component = _hitComponent ?? GetHitComponentIfAny(e.Location);
            if (component != null)
            {
                SetCursor(component is MarkerLine ? Cursors.SizeAll : Cursors.Hand);
            }
            // move hit component
            if (_hitComponent is MarkerComponent markerComponent)
            {
                // get hit marker and lines
                var lines = GetAssociatedLines(markerComponent);
                // The grabbed marker belongs to no line any more, so it is not moved and only a
                // refresh is requested.
                if (lines.Length == 0)
                {
                    AutoRefreshWindow();
                    return;
                }
                // distinguish marker type
                if (_hitMarkerType == HitMarkerType.Dividing)
                {
                    var line = lines.First();
                    markerComponent.Position = e.Location;
                    // invoke event
                    OnDividingMarkerMoved(e, _lines.IndexOf(line), line.DividingMarkers.ToList().IndexOf((NamedMarker)markerComponent));
                    AutoRefreshWindow();
                    return;
                }
                else if (_hitMarkerType == HitMarkerType.OnSide)
                {
                    // get hit marker and line
                    var line = lines.First();
                    // compute mouse vector
                    var mouseVec = new Vector(e.X - line.MiddleMarker.Position.X, e.Y - line.MiddleMarker.Position.Y);
                    // lock rotation of width markers
                    if (LockWidthRotation)
                    {
                        // get width marker line direction and normalize it unless x and y are zero
                        var dir = line.MiddleMarker.WidthLineDirection;
                        if (Math.Abs(dir.X) > double.Epsilon || Math.Abs(dir.Y) > double.Epsilon)
                        {
                            // Normalizing keeps the projection scale independent of how long the
                            // direction vector is.
                            dir.Normalize();
                        }
                        // project mouse vec on width marker line direction
                        var mappedLen = (mouseVec * dir) / (dir * dir);
                        // set width marker distances
                        if (_hitComponent == line.MiddleMarker.FirstWidthMarker)
                        {
                            // The first marker follows the positive side of the direction and the
                            // second the negative side. With mappedLen 4 the first distance is 4,
                            // while the second would be max(-4, 0) = 0, so neither crosses the
                            // middle.
                            line.MiddleMarker.FirstWidthMarkerDistance = (float)Math.Max(mappedLen, 0);
                        }
                        else
                        {
                            line.MiddleMarker.SecondWidthMarkerDistance = (float)Math.Max(-mappedLen, 0);
                        }
                    }
                    else
                    {
                        // compute new angle
                        var computedAngle = CanvasUtils.ComputeOrientedAngle(line.MiddleMarker.ReferenceVector, mouseVec);
                        // set width marker distances
                        if (_hitComponent == line.MiddleMarker.FirstWidthMarker)
                        {
                            // Free rotation: the distance is the full cursor offset from the
                            // middle marker, and the angle comes from the reference vector.
                            line.MiddleMarker.FirstWidthMarkerDistance = (float)mouseVec.Length;
                        }
                        else
                        {
                            line.MiddleMarker.SecondWidthMarkerDistance = (float)mouseVec.Length;
                            // opposite orientation (-Pi or Pi)
                            computedAngle += computedAngle >= 0 ? -(float)Math.PI : (float)Math.PI;
                        }
                        // set angle
                        line.MiddleMarker.WidthLineAngle = computedAngle;
                    }
                }
                else if (_hitMarkerType == HitMarkerType.Middle)
                {
                    var line = lines.First();
                    // The middle marker slides along the line to the cursor's projected relative
                    // position, not to the raw cursor point.
                    line.MiddleMarkerRelPos = line.GetProjectedRelativePosition(e.Location);
                }
                else
                {
                    // prevent deleting of marker components
                    foreach (var line in lines)
                    {
                        // Exact float comparison: the move is refused when it would land on
                        // another enabled start or end marker of any associated line. Returning
                        // here also skips the events and the refresh.
                        if (line.StartMarker != markerComponent && line.StartMarker.IsEnabled && line.StartMarker.Position == e.Location ||
                            line.EndMarker != markerComponent && line.EndMarker.IsEnabled && line.EndMarker.Position == e.Location)
                        {
                            return;
                        }
                    }
                    markerComponent.Position = e.Location;
                }

                foreach (var line in lines)
                {
                    var markerPosition = -1f;
                    // Dividing markers have already returned, so only width and middle drags keep
                    // -1. A Normal marker reports 0 if it is the line's start marker and 1
                    // otherwise.
                    if (_hitMarkerType != HitMarkerType.OnSide && _hitMarkerType != HitMarkerType.Middle)
                    {
                        markerPosition = line.StartMarker == markerComponent ? 0 : 1; // is movement of start marker drag?
                    }
                    // Width markers are repositioned for each associated line, because a shared
                    // endpoint can move several lines at once.
                    line.RepositionWidthMarkers();
                    // invoke event
                    OnMarkerMoved(e, _lines.IndexOf(line), markerPosition);
                }
            }
            else if (_hitComponent is MarkerLine line)
            {
                // A whole-line drag is refused if the start, end or any dividing marker is
                // disabled, and nothing is refreshed.
                if (!line.StartMarker.IsEnabled || !line.EndMarker.IsEnabled || line.DividingMarkers.Any(item => !item.IsEnabled)) { return; }
                // The offset is the previous point minus the current one and is subtracted from
                // every position. For example, from (10, 10) to (13, 8) the offset is (-3, 2), so
                // every marker moves by (+3, -2).
                var offsetX = _lastPoint.X - e.X;
                var offsetY = _lastPoint.Y - e.Y;
                line.StartMarker.Position = new PointF(line.StartMarker.Position.X - offsetX, line.StartMarker.Position.Y - offsetY);
                line.EndMarker.Position = new PointF(line.EndMarker.Position.X - offsetX, line.EndMarker.Position.Y - offsetY);
                foreach (var divMarker in line.DividingMarkers)
                {
                    divMarker.Position = new PointF(divMarker.Position.X - offsetX, divMarker.Position.Y - offsetY);
                }
                _lastPoint = e.Location;
                line.RepositionWidthMarkers();
                // invoke event
                OnMarkerMoved(e, _lines.IndexOf(line), line.GetProjectedRelativePosition(e.Location));
            }
            else
            {
                // Nothing is grabbed: the cursor may have changed, but no redraw is requested.
                return;
            }

            // refresh
            AutoRefreshWindow();
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // release selection
            if (UserInteractive.SelectionLock == this)
            {
                // Cleared only if this overlay holds it, so another overlay's selection lock
                // survives.
                UserInteractive.SelectionLock = null;
            }
            // release hit marker
            if (_hitComponent != null)
            {
                // The movement lock is cleared whenever this overlay had a grabbed component,
                // because only a hit in OnMouseDown sets both.
                UserInteractive.MovementLock = null;
                if (_hitComponent is MarkerComponent markerComponent)
                {
                    markerComponent.Grabbed = false;
                    UserInteractive.RefreshWindow();
                }
                _hitComponent = null;
            }
        }

        /// <summary>
        /// Acts only when no overlay or this one holds the selection lock. On a hit it takes the
        /// lock even if the component type raises no event.
        /// </summary>
        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            // only select marker if overlay has selection lock or no selection lock is set
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) { return; }
            // try to get marker component
            var component = _hitComponent ?? GetHitComponentIfAny(e.Location);
            if (component != null)
            {
                // acquire selection lock
                UserInteractive.SelectionLock = this;
                // select if possible
                if (component.GetType() == typeof (NamedMarker) || component.GetType() == typeof (SimpleMarker))
                {
                    var lines = GetAssociatedLines(component as MarkerComponent);
                    if (lines.Length != 0)
                    {
                        var line = lines.First();
                        OnLineSelected(e, _lines.IndexOf(line));
                    }
                }
                else if (component.GetType() == typeof (MarkerLine))
                {
                    OnLineSelected(e, _lines.IndexOf(component as MarkerLine));
                }
            }
        }

        protected override void Destroy()
        {
        }

        /// <summary>
        /// A marker can be shared, so every line that uses it as start, end, middle, width or
        /// dividing marker is returned, in list order. The array is empty if there are none.
        /// </summary>
        private MarkerLine[] GetAssociatedLines(MarkerComponent marker)
        {
            return _lines.Where(item => item.StartMarker == marker ||
                                        item.EndMarker == marker ||
                                        item.MiddleMarker.MainMarker == marker ||
                                        item.MiddleMarker.FirstWidthMarker == marker ||
                                        item.MiddleMarker.SecondWidthMarker == marker ||
                                        item.DividingMarkers.Any(divMarker => divMarker == marker)).ToArray();
        }

        private GLComponentBase GetHitComponentIfAny(PointF location)
        {
            // Reversed so lines drawn last, which are on top, are tested first. Disabled lines are
            // never hit.
            var lines = _lines.Reverse<MarkerLine>().Where(line => line.IsEnabled).ToArray();
            // test width markers
            foreach (var line in lines.Where(line => line.IsWidthTrackingEnabled))
            {
                if (line.MiddleMarker.FirstWidthMarker.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.OnSide;
                    return line.MiddleMarker.FirstWidthMarker;
                }
                if (line.MiddleMarker.SecondWidthMarker.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.OnSide;
                    return line.MiddleMarker.SecondWidthMarker;
                }
            }
            // test middle, start, end and dividing markers
            foreach (var line in lines)
            {
                if (line.IsWidthTrackingEnabled && line.MiddleMarker.MainMarker.IsEnabled && line.MiddleMarker.MainMarker.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.Middle;
                    return line.MiddleMarker.MainMarker;
                }
                // The end marker is tested before the start marker, so where the two overlap the
                // end marker is grabbed.
                if (line.EndMarker.IsEnabled && line.EndMarker.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.Normal;
                    return line.EndMarker;
                }
                if (line.StartMarker.IsEnabled && line.StartMarker.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.Normal;
                    return line.StartMarker;
                }
                // Dividing markers can be hit only on lines with EditDividingMarkers set, and only
                // while they are enabled.
                if (line.EditDividingMarkers)
                {
                    foreach (var divMarker in line.DividingMarkers.Where(item => item.IsEnabled))
                    {
                        if (divMarker.HitTest(location))
                        {
                            _hitMarkerType = HitMarkerType.Dividing;
                            return divMarker;
                        }
                    }
                }
            }
            // test lines
            foreach (var line in lines)
            {
                if (line.HitTest(location))
                {
                    _hitMarkerType = HitMarkerType.Normal;
                    return line;
                }
            }
            return null;
        }

        #region marker event

        public event EventHandler<LineChangedEventArgs> MarkerMoved;

        private void OnMarkerMoved(CanvasMouseEventArgs cmea, int lineId, float draggedRelativePosition)
        {
            // Positions are read after the move, and disabled markers are reported as null.
            MarkerMoved?.Invoke(this, new LineChangedEventArgs(TransformOutgoingMouseCoords(cmea), lineId,
                _lines[lineId].StartMarker.IsEnabled ? new PointF?(_lines[lineId].StartMarker.Position) : null,
                _lines[lineId].EndMarker.IsEnabled ? new PointF?(_lines[lineId].EndMarker.Position) : null,
                _lines[lineId].IsWidthTrackingEnabled ? new PointF?(_lines[lineId].MiddleMarker.FirstWidthMarker.Position) : null,
                _lines[lineId].IsWidthTrackingEnabled ? new PointF?(_lines[lineId].MiddleMarker.SecondWidthMarker.Position) : null,
                _lines[lineId].DividingMarkers.Select(item => item.Position).ToArray(),
                draggedRelativePosition));
        }

        #endregion

        #region dividing marker event

        public event EventHandler<DividingMarkerChangedEventArgs> DividingMarkerMoved;

        /// <summary>
        /// Skips building event data when there are no subscribers. The position is read after the
        /// marker was moved.
        /// </summary>
        private void OnDividingMarkerMoved(CanvasMouseEventArgs cmea, int lineId, int divMarkerId)
        {
            if (DividingMarkerMoved != null)
            {
                var location = _lines[lineId].DividingMarkers[divMarkerId].Position;
                DividingMarkerMoved(this, new DividingMarkerChangedEventArgs(TransformOutgoingMouseCoords(cmea), lineId, divMarkerId, location));
            }
        }

        #endregion

        #region line event

        public event EventHandler<LineSelectedEventArgs> LineSelected;

        private void OnLineSelected(CanvasMouseEventArgs cmea, int lineId)
        {
            LineSelected?.Invoke(this, new LineSelectedEventArgs(TransformOutgoingMouseCoords(cmea), lineId));
        }

        /// <summary>
        /// Normal is used for start and end markers and for line bodies, Middle for the main middle
        /// marker, OnSide for width markers, and Dividing for dividing markers.
        /// </summary>
        private enum HitMarkerType {Normal, Middle, OnSide, Dividing}

        #endregion
    }
}
