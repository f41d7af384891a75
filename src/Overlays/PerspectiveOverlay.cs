/*
 * Draws a single four-marker quad outline whose corners the user drags one at a time with the left
 * mouse button, and reports each move and each click on a marker. OnMouseDown hit-tests the
 * enabled markers, stores the one it finds in _hitMarker and takes the shared MovementLock.
 * OnMouseMove then moves that marker and raises MarkerMoved, and OnMouseUp clears both. A click on
 * a marker takes the SelectionLock and raises PerspectiveSelected with coordinates passed through
 * TransformOutgoingMouseCoords. Each render first places AxisLabel on the X or the Y axis,
 * depending on whether the rendering settings are rotated.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;

namespace OpenGLCanvas2DProps.Overlays
{
    public sealed class PerspectiveOverlay : GLSceneOverlayBase
    {
        public static readonly float DefaultLineWidth = 2.0f;
        public static readonly Color DefaultQuadColor = Color.SaddleBrown;
        public static readonly Color DefaultTextColor = Color.LightGreen;

        /// <summary>
        /// Marker being dragged. It is null whenever no drag is in progress and is set only by
        /// OnMouseDown after a successful hit test.
        /// </summary>
        private NamedMarker _hitMarker = null;
        private readonly MarkerQuad _quad;

        public PerspectiveOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
            // The markers start as a 100 by 100 square from (150,150) to (250,250). "Y" and "XY"
            // have the smaller Y value, so in screen coordinates they sit above "0" and "X".
            _quad = new MarkerQuad(
                new NamedMarker("0", new PointF(150, 250), DefaultQuadColor),
                new NamedMarker("X", new PointF(250, 250), DefaultQuadColor),
                new NamedMarker("Y", new PointF(150, 150), DefaultQuadColor),
                new NamedMarker("XY", new PointF(250, 150), DefaultQuadColor)
                ) { Mode = QuadDisplayType.Outline };

            // These setters write through to _quad and to every marker, so they must run after
            // _quad is built.
            this.QuadColor = DefaultQuadColor;
            this.TextColor = DefaultTextColor;
            this.LineWidth = DefaultLineWidth;
        }

        public Color QuadColor
        {
            get { return _quad.LineColor; }
            // The XY marker is recolored here as well, so setting QuadColor after SecondaryColor
            // overwrites the secondary color on that marker.
            set
            {
                _quad.LineColor = value;
                foreach (NamedMarker marker in _quad)
                    marker.MarkerColor = value;
            }
        }

        public Color SecondaryColor
        {
            get { return _quad.SecondaryLineColor; }
            set
            {
                _quad.SecondaryLineColor = value;
                // Only the XY marker takes the secondary color. The other three keep the color
                // that QuadColor gave them.
                _quad[MarkerQuad.MarkerXyIndex].MarkerColor = value;
            }
        }

        public Color TextColor
        {
            get { return _quad.TextColor; }
            set
            {
                _quad.TextColor = value;
                foreach (NamedMarker marker in _quad)
                    marker.TextColor = value;
            }
        }

        public float LineWidth
        {
            get { return _quad.LineWidth; }
            set { _quad.LineWidth = value; }
        }

        public string CentralLabel
        {
            get { return _quad.Name; }
            set { _quad.Name = value; }
        }

        /// <summary>
        /// Stored only here. DoRender copies it into the quad on every render, so a change shows up
        /// on the next render.
        /// </summary>
        public string AxisLabel { get; set; }
        public MarkerQuad Markers { get { return _quad; } }
        /// <summary>
        /// These setters swap markers in the quad but do not reapply QuadColor or TextColor to the
        /// new marker.
        /// </summary>
        public NamedMarker Marker0 { get { return _quad.Marker0; } set { _quad.Marker0 = value; } }
        public NamedMarker MarkerX { get { return _quad.MarkerX; } set { _quad.MarkerX = value; } }
        public NamedMarker MarkerY { get { return _quad.MarkerY; } set { _quad.MarkerY = value; } }
        public NamedMarker MarkerXy { get { return _quad.MarkerXy; } set { _quad.MarkerXy = value; } }

        protected override void DoRender()
        {
            // Without rotation the label goes on the X axis; with rotation it goes on the Y axis.
            // The other axis label is cleared so a stale label is not drawn.
            if (!UserInteractive.RenderingSettings.IsRotated)
            {
                _quad.AxisXLabel = AxisLabel;
                _quad.AxisYLabel = "";
            }
            else
            {
                _quad.AxisXLabel = "";
                _quad.AxisYLabel = AxisLabel;
            }

            _quad.Render(UserInteractive.RenderingSettings, RenderService);
        }

        #region Mouse events

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            // A grab cannot start while any overlay, including this one, holds the movement lock,
            // and only the left button grabs.
            if (UserInteractive.MovementLock != null) return;
            if (e.Button != MouseButtons.Left) return;

            // Ignores a second mouse down while a drag is still active.
            if (_hitMarker == null)
            {
                var target = GetHitMarkerComponentIfAny(e.Location);
                if (target != null)
                {
                    _hitMarker = target;
                    _hitMarker.Grabbed = true;
                    // Taking the lock makes every handler here that checks MovementLock back off,
                    // until OnMouseUp releases it.
                    UserInteractive.MovementLock = this;
                    UserInteractive.RefreshWindow();
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            // Continues when no overlay holds the lock, so the hover cursor still works, or when
            // this overlay holds it during a drag.
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;

            if (_hitMarker != null || GetHitMarkerComponentIfAny(e.Location) != null)
                SetCursor(Cursors.Hand);

            if (_hitMarker != null)
            {
                // Rejects a move that would land exactly on another marker. PointF equality is
                // exact, so dragging XY onto (150,150) while Y is still there is refused, but
                // (150.5,150) is allowed.
                bool markersOverlap = false;
                foreach (NamedMarker m in _quad)
                {
                    if (m != _hitMarker && m.Position == e.Location)
                        markersOverlap = true;
                }

                if (!markersOverlap)
                {
                    _hitMarker.Position = e.Location;
                    // The id sent with the event is the marker's index in the quad, read back
                    // through _quad[markerId] in OnMarkerMoved.
                    OnMarkerMoved(_quad.IndexOf(_hitMarker));
                }

                // Refreshes even when the move was rejected, so the grabbed state stays visible.
                AutoRefreshWindow();
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // Releases a selection lock this overlay took in OnMouseClick; a lock held by another
            // overlay is left alone.
            if (UserInteractive.SelectionLock == this)
                UserInteractive.SelectionLock = null;

            // Ends the drag: frees the movement lock, ungrabs the marker and redraws.
            if (_hitMarker != null)
            {
                UserInteractive.MovementLock = null;
                _hitMarker.Grabbed = false;
                _hitMarker = null;
                UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
        {
            // Selection is refused while a different overlay holds the selection lock.
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) return;

            // If no drag is active, the marker under the cursor is found by a fresh hit test.
            var markerHitComponent = _hitMarker ?? GetHitMarkerComponentIfAny(e.Location);
            if (markerHitComponent != null)
            {
                // The lock stays on until the next OnMouseUp.
                UserInteractive.SelectionLock = this;
                OnPerspectiveSelected(e);
            }
        }

        #endregion

        protected override void Destroy()
        {
        }

        /// <summary>
        /// Checks the enabled markers in reverse enumeration order, so where markers overlap the
        /// one enumerated last wins. Returns null when no marker is hit.
        /// </summary>
        private NamedMarker GetHitMarkerComponentIfAny(PointF location)
        {
            foreach (NamedMarker marker in _quad.Reverse().Where(item => item.IsEnabled))
            {
                if (marker.HitTest(location))
                {
                    return marker;
                }
            }
            return null;
        }

        #region Events

        public event EventHandler<PerspectiveChangedEventArgs> MarkerMoved;

        private void OnMarkerMoved(int markerId)
        {
            // The position is read after the drag updated it, so subscribers get the new location.
            MarkerMoved?.Invoke(this,
                new PerspectiveChangedEventArgs(markerId, _quad[markerId].Position));
        }

        public event EventHandler<CanvasMouseEventArgs> PerspectiveSelected;

        private void OnPerspectiveSelected(CanvasMouseEventArgs cmea)
        {
            // Subscribers get the coordinates after the base class transforms them, not the raw
            // canvas event.
            PerspectiveSelected?.Invoke(this, TransformOutgoingMouseCoords(cmea));
        }
        #endregion
    }
}
