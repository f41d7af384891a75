/*
 * Holds a list of composite markers, draws the enabled ones, and lets the left mouse button drag
 * either a composite's main marker or one of its two width markers. A left mouse down hit-tests
 * the markers, marks the hit one as grabbed and takes both the movement and the selection lock of
 * the shared UserInteractive, so other overlays ignore the gesture. Each mouse move while dragging
 * updates the composite, recomputes its width markers and raises MarkerMoved. Mouse up releases
 * the locks, and a click raises MarkerSelected. Both events identify the composite by its index in
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Displays composite markers.
    /// </summary>
    public sealed class CompositeMarkersOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// The component being dragged. It is set by a successful left mouse down and cleared on
        /// mouse up; while it is set, hit testing on move is skipped.
        /// </summary>
        private MarkerComponent _hitMarker;

        private readonly List<CompositeMarker> _compositeMarkers = new List<CompositeMarker>(); 
        /// <summary>
        /// Index in _compositeMarkers of the composite that owns _hitMarker, or -1 after a failed
        /// hit test. It is not reset on mouse up, so it is only read while _hitMarker is set or
        /// right after a hit test overwrites it.
        /// </summary>
        private Int32 _hitMarkerIndex = -1;

        #region [.ctor]

        public CompositeMarkersOverlay(IUserInteractive userInteraction, Boolean autoRefresh) :
            base(userInteraction, autoRefresh) { }

        #endregion [.ctor]

        #region [Public Scope]

        /// <summary>
        /// Exposes the live list, so changes show on the next render and hit test. A composite's
        /// index is its id in events, so removing one shifts the ids of all later composites.
        /// </summary>
        public IList<CompositeMarker> CompositeMarkers { get { return _compositeMarkers; } }

        #endregion [Public Scope]

        #region [Overrides]

        protected override void DoRender()
        {
            foreach (var compositeMarker in _compositeMarkers)
            {
                if (compositeMarker.IsEnabled)
                {
                    compositeMarker.Render(UserInteractive.RenderingSettings, RenderService);
                }
            }
        }

        protected override void OnMouseDown(Object sender, CanvasMouseEventArgs e)
        {
            // A held lock, even this overlay's own, means a drag is already under way, so a new
            // grab is refused.
            if (UserInteractive.MovementLock != null) return;
            if (e.Button != MouseButtons.Left) return;
            if (_hitMarker == null)
            {
                _hitMarker = GetHitMarkerComponentIfAny(e.Location, out _hitMarkerIndex);
                if (_hitMarker != null)
                {
                    _hitMarker.Grabbed = true;
                    UserInteractive.MovementLock = this;
                    UserInteractive.SelectionLock = this;
                    UserInteractive.RefreshWindow();
                }
            }
        }

        protected override void OnMouseMove(Object sender, CanvasMouseEventArgs e)
        {
            // With no lock held, hovering still updates the cursor. While another overlay drags,
            // this overlay does nothing.
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;
            Int32 index;
            if (_hitMarker != null || GetHitMarkerComponentIfAny(e.Location, out index) != null)
            {
                this.SetCursor(Cursors.Hand);
            }
            if (_hitMarker != null)
            {
                var cm = _compositeMarkers[_hitMarkerIndex];
                // Hit components of type SimpleMarker are handled as width markers and steered by
                // distance and angle around the composite's position. Any other hit component is
                // moved straight to the cursor.
                if (_hitMarker is SimpleMarker)
                {
                    // Offset from the composite's position to the cursor. For example, position
                    // (100,100) and cursor (130,140) give (30,40), so the stored distance becomes
                    // 50.
                    var vec = new Vector(e.X - cm.Position.X, e.Y - cm.Position.Y);
                    var angle = CanvasUtils.ComputeOrientedAngle(cm.ReferenceVector, vec);
                    if (_hitMarker == cm.FirstWidthMarker)
                    {
                        cm.FirstWidthMarkerDistance = (Single) vec.Length;
                    }
                    else
                    {
                        cm.SecondWidthMarkerDistance = (Single) vec.Length;
                        // The second width marker lies opposite the first, so its angle is turned
                        // by π to describe the same line. For example, 2.0 becomes about −1.14,
                        // and −1.0 becomes about 2.14.
                        angle += angle >= 0 ? -(Single) Math.PI : (Single) Math.PI;
                    }
                    cm.WidthLineAngle = angle;
                }
                else
                {
                    _hitMarker.Position = e.Location;
                }
                // Runs after either branch, so the width markers follow a moved main marker as
                // well as a changed distance or angle.
                cm.RepositionWidthMarkers();
                OnMarkerMoved(_hitMarkerIndex);
                AutoRefreshWindow();
            }
        }

        protected override void OnMouseUp(Object sender, CanvasMouseEventArgs e)
        {
            // The selection lock is released on every mouse up, even when nothing was grabbed.
            if (UserInteractive.SelectionLock == this) UserInteractive.SelectionLock = null;
            if (_hitMarker != null)
            {
                UserInteractive.MovementLock = null;
                _hitMarker.Grabbed = false;
                _hitMarker = null;
                UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseClick(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) return;
            var markerId = _hitMarkerIndex;
            // While a grab is still held, the grabbed index is reported. Otherwise the out
            // argument replaces it with the result of a fresh hit test.
            var hitMarker = _hitMarker ?? GetHitMarkerComponentIfAny(e.Location, out markerId);
            if (hitMarker != null)
            {
                // This lock is not released here. The next mouse up clears it.
                UserInteractive.SelectionLock = this;
                OnMarkerSelected(e, markerId);
            }
        }

        protected override void Destroy() { }
        #endregion [Overrides]

        #region [Event Helpers]

        /// <summary>
        /// Searches in two passes: first the width markers of every composite with width tracking
        /// enabled, then the main markers. A width marker therefore wins over an overlapping main
        /// marker of another composite. Both passes run from the end of the list, so later
        /// composites win. Returns null with index -1 on a miss.
        /// </summary>
        private MarkerComponent GetHitMarkerComponentIfAny(PointF location, out Int32 index)
        {
            index = -1;
            for (var i = _compositeMarkers.Count - 1; i >= 0; --i)
            {
                var compositeMarker = _compositeMarkers[i];
                if (compositeMarker.IsEnabled && compositeMarker.IsWidthTrackingEnabled)
                {
                    if (compositeMarker.FirstWidthMarker.HitTest(location))
                    {
                        index = i;
                        return compositeMarker.FirstWidthMarker;
                    }
                    if (compositeMarker.SecondWidthMarker.HitTest(location))
                    {
                        index = i;
                        return compositeMarker.SecondWidthMarker;
                    }
                }
            }

            for (var i = _compositeMarkers.Count - 1; i >= 0; --i)
            {
                var compositeMarker = _compositeMarkers[i];
                if (compositeMarker.IsEnabled && compositeMarker.MainMarker.IsEnabled &&
                    compositeMarker.MainMarker.HitTest(location))
                {
                    index = i;
                    return compositeMarker.MainMarker;
                }
            }

            return null;
        }

        #endregion [Event Helpers]

        #region [Events]

        /// <summary>
        /// The composite marker has been moved.
        /// </summary>
        public event EventHandler<CompositeMarkerChangedEventArgs> MarkerMoved;

        /// <summary>
        /// The argument object is built only when there are subscribers. It reports all three
        /// current positions, read after the move has been applied.
        /// </summary>
        private void OnMarkerMoved(Int32 markerId)
        {
            if (MarkerMoved != null)
            {
                var cm = _compositeMarkers[markerId];
                MarkerMoved.Invoke(this, new CompositeMarkerChangedEventArgs(markerId, cm.MainMarker.Position, 
                    cm.FirstWidthMarker.Position, cm.SecondWidthMarker.Position));
            }
        }

        /// <summary>
        /// The composite marker has been clicked and thus selected.
        /// </summary>
        public event EventHandler<MarkerSelectedEventArgs> MarkerSelected;

        private void OnMarkerSelected(CanvasMouseEventArgs cmea, Int32 markerId)
        {
            // The reported mouse coordinates pass through TransformOutgoingMouseCoords, while hit
            // testing uses e.Location as received.
            MarkerSelected?.Invoke(this, new MarkerSelectedEventArgs(TransformOutgoingMouseCoords(cmea), markerId));
        }

        #endregion [Events]
    }
}
