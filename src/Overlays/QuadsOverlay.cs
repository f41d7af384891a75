/*
 * Manages a list of quads that the user can drag, rotate and select. A left drag on an
 * outline-mode quad moves all four markers by the mouse delta, and a middle drag rotates them
 * about the quad center. When a quad is not in outline mode, a left drag moves a single marker,
 * and MarkerMoved fires for every quad that shares it. OnMouseDown picks the target and takes both
 * the movement and selection locks, OnMouseMove applies changes relative to _lastPoint, and
 * OnMouseUp releases the locks. Every event identifies a quad by its current index in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;

namespace OpenGLCanvas2DProps.Overlays
{
    public sealed class QuadsOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// Returned directly by Quads, so callers can add, remove or reorder entries. That changes
        /// the indices used as quad ids. Later entries are drawn on top and hit-tested first.
        /// </summary>
        private readonly List<MarkerQuad> _quads = new List<MarkerQuad>();

        /// <summary>
        /// Either a NamedMarker or a MarkerQuad while a drag is active, otherwise null.
        /// </summary>
        private GLComponentBase _hitComponent;
        /// <summary>
        /// Mouse location at the last processed move, used as the base for each translation or
        /// rotation step.
        /// </summary>
        private PointF _lastPoint;

        public QuadsOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
        }

        public IList<MarkerQuad> Quads
        {
            get { return _quads; }
        }

        protected override void DoRender()
        {
            foreach (var quad in _quads)
            {
                // Disabled quads are neither drawn nor hit-tested.
                if (!quad.IsEnabled) continue;
                quad.Render(UserInteractive.RenderingSettings, RenderService);
            }
        }

        #region Mouse events

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null) return;
            // Only left and middle buttons start a drag.
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle) return;

            if (_hitComponent == null)
            {
                // Markers are tested only for the left button, so a middle press can hit only an
                // outline-mode quad, which is the only target that can be rotated.
                var target = GetHitComponentIfAny(e.Location, e.Button == MouseButtons.Left);
                if (target != null)
                {
                    _hitComponent = target;
                    _lastPoint = e.Location;
                    UserInteractive.MovementLock = this;
                    // This overlay takes the selection lock at mouse down, so other overlays'
                    // clicks are blocked until mouse up.
                    UserInteractive.SelectionLock = this;
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;

            // Hover detection always includes markers, so the move cursor also shows over markers
            // that only a left press can grab.
            if (_hitComponent != null || GetHitComponentIfAny(e.Location, true) != null)
                SetCursor(Cursors.SizeAll);

            if (_hitComponent == null) return;

            NamedMarker marker = _hitComponent as NamedMarker;
            if (marker != null)
            {
                // The marker moves only while some quad still holds it. A marker shared by several
                // quads raises one MarkerMoved for each of them.
                var hitQuads = GetAssociatedQuads(marker);
                if (hitQuads.Length > 0)
                {
                    marker.Position = e.Location;

                    foreach (var item in hitQuads)
                        OnMarkerMoved(_quads.IndexOf(item));
                }
            }
            else
            {
                MarkerQuad markerquad = _hitComponent as MarkerQuad;
                if (markerquad != null)
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        // The offset is the last point minus the current point, and it is
                        // subtracted from every marker. For example, last (100,100) and current
                        // (110,95) give an offset of (-10,5), so each marker shifts by (+10,-5).
                        var offsetX = _lastPoint.X - e.X;
                        var offsetY = _lastPoint.Y - e.Y;

                        markerquad.Marker0.Position = new PointF(
                            markerquad.Marker0.Position.X - offsetX, markerquad.Marker0.Position.Y - offsetY);
                        markerquad.MarkerX.Position = new PointF(
                            markerquad.MarkerX.Position.X - offsetX, markerquad.MarkerX.Position.Y - offsetY);
                        markerquad.MarkerY.Position = new PointF(
                            markerquad.MarkerY.Position.X - offsetX, markerquad.MarkerY.Position.Y - offsetY);
                        markerquad.MarkerXy.Position = new PointF(
                            markerquad.MarkerXy.Position.X - offsetX, markerquad.MarkerXy.Position.Y - offsetY);

                        OnMarkerMoved(_quads.IndexOf(markerquad));
                    }
                    else if (e.Button == MouseButtons.Middle)
                    {
                        // The center is computed before any marker moves, so all four rotate about
                        // the same point. The angle is the angle swept from _lastPoint to the
                        // mouse as seen from that center.
                        var quadCenter = markerquad.GetCenter();
                        var angle = CanvasUtils.ComputeOrientedAngle(_lastPoint, e.Location, quadCenter);
                        // Single.Epsilon is the smallest positive float, so this returns only for
                        // a zero angle. It skips the event, the _lastPoint update and the refresh.
                        if (Math.Abs(angle) < Single.Epsilon) return;

                        // All four positions are captured before any of them is changed.
                        var m1 = markerquad.Marker0.Position;
                        var m2 = markerquad.MarkerX.Position;
                        var m3 = markerquad.MarkerY.Position;
                        var m4 = markerquad.MarkerXy.Position;

                        // Rotate vectors
                        var v1 = CanvasUtils.RotateVector(
                            new Vector(m1.X - quadCenter.X, m1.Y - quadCenter.Y), angle);
                        var v2 = CanvasUtils.RotateVector(
                            new Vector(m2.X - quadCenter.X, m2.Y - quadCenter.Y), angle);
                        var v3 = CanvasUtils.RotateVector(
                            new Vector(m3.X - quadCenter.X, m3.Y - quadCenter.Y), angle);
                        var v4 = CanvasUtils.RotateVector(
                            new Vector(m4.X - quadCenter.X, m4.Y - quadCenter.Y), angle);

                        // Transform back to points
                        markerquad.Marker0.Position = new PointF(
                            quadCenter.X + (float)v1.X, quadCenter.Y + (float)v1.Y);
                        markerquad.MarkerX.Position = new PointF(
                            quadCenter.X + (float)v2.X, quadCenter.Y + (float)v2.Y);
                        markerquad.MarkerY.Position = new PointF(
                            quadCenter.X + (float)v3.X, quadCenter.Y + (float)v3.Y);
                        markerquad.MarkerXy.Position = new PointF(
                            quadCenter.X + (float)v4.X, quadCenter.Y + (float)v4.Y);

                        // The reported angle covers this step only. Subscribers must add up the
                        // steps to get the total rotation.
                        OnQuadRotated(_quads.IndexOf(markerquad), angle);
                    }

                    // Updated after either a translation or a rotation step, so the next move is
                    // measured from here.
                    _lastPoint = e.Location;
                }
            }

            AutoRefreshWindow();
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock == this)
                UserInteractive.SelectionLock = null;

            // Ends any drag and frees the movement lock; the selection lock was handled just
            // above.
            if (_hitComponent != null)
            {
                UserInteractive.MovementLock = null;
                _hitComponent = null;
            }
        }

        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) return;

            // There is no button check here, so a click with any button can select. A drag target
            // takes priority over the point under the cursor.
            var hitComponent = _hitComponent ?? GetHitComponentIfAny(e.Location, true);
            if (hitComponent != null)
            {
                UserInteractive.SelectionLock = this;

                // Exact type checks, so subclasses of NamedMarker or MarkerQuad match neither
                // branch. A shared marker selects the first quad in list order that contains it.
                if (hitComponent.GetType() == typeof(NamedMarker))
                {
                    var hitQuads = GetAssociatedQuads(hitComponent as NamedMarker);
                    if (hitQuads.Length > 0)
                    {
                        var item = hitQuads.First();
                        OnQuadSelected(e, _quads.IndexOf(item));
                    }
                }
                else if (hitComponent.GetType() == typeof(MarkerQuad))
                {
                    OnQuadSelected(e, _quads.IndexOf(hitComponent as MarkerQuad));
                }
            }
        }

        #endregion

        protected override void Destroy()
        {
        }

        /// <summary>
        /// Compares the four marker slots by reference and returns every quad holding the marker,
        /// or an empty array if none does.
        /// </summary>
        private MarkerQuad[] GetAssociatedQuads(MarkerComponent marker)
        {
            return _quads
                .Where(quad =>
                    (quad[MarkerQuad.Marker0Index] == marker
                    || quad[MarkerQuad.MarkerXIndex] == marker
                    || quad[MarkerQuad.MarkerYIndex] == marker
                    || quad[MarkerQuad.MarkerXyIndex] == marker))
                .ToArray();
        }

        private GLComponentBase GetHitComponentIfAny(PointF location, bool testMarkers)
        {
            // In an outline-mode quad only the quad itself is hit-tested and its markers are never
            // checked. Other quads are hit only through their enabled markers, and only when
            // testMarkers is true.
            foreach (MarkerQuad quad in _quads.AsEnumerable().Reverse().Where(item => item.IsEnabled))
            {
                if (quad.Mode == QuadDisplayType.Outline)
                {
                    if (!quad.HitTest(location)) continue;
                    return quad;
                }

                if (!testMarkers) continue;
                foreach (NamedMarker marker in quad.Reverse().Where(item => item.IsEnabled))
                {
                    if (marker.HitTest(location))
                    {
                        return marker;
                    }
                }
            }

            return null;
        }

        #region Events

        public event EventHandler<QuadChangedEventArgs> MarkerMoved;

        private void OnMarkerMoved(int quadId)
        {
            // Returns before reading the quad, so no arguments are built when nobody is
            // subscribed.
            if (MarkerMoved == null) return;

            var quad = _quads[quadId];
            MarkerMoved.Invoke(this,
                new QuadChangedEventArgs(quadId, quad[MarkerQuad.Marker0Index].Position, quad[MarkerQuad.MarkerXIndex].Position,
                    quad[MarkerQuad.MarkerYIndex].Position, quad[MarkerQuad.MarkerXyIndex].Position));
        }

        public event EventHandler<QuadRotatedEventArgs> QuadRotated;

        private void OnQuadRotated(int quadId, float angle)
        {
            // angle is passed on unchanged from the rotation step in OnMouseMove.
            QuadRotated?.Invoke(this, new QuadRotatedEventArgs(quadId, angle));
        }

        public event EventHandler<QuadSelectedEventArgs> QuadSelected;

        private void OnQuadSelected(CanvasMouseEventArgs cmea, int quadId)
        {
            // Coordinates pass through the base class transform before they go into the selection
            // arguments.
            QuadSelected?.Invoke(this, new QuadSelectedEventArgs(TransformOutgoingMouseCoords(cmea), quadId));
        }

        #endregion
    }
}
