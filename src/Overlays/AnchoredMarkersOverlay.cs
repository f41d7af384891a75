/*
 * Lets the user drag and click the markers of a list of AnchoredMarker objects, each holding a
 * main marker and indexed anchor markers, and reports moves and selections through events. Mouse
 * down hit-tests the enabled markers, grabs the one found and takes both the movement and
 * selection locks. Mouse move repositions the grabbed marker and raises MarkerMoved, and mouse up
 * releases the grab and the locks. The grabbed marker and its two indexes are shared state set on
 * mouse down, so a click during a grab reuses them instead of testing again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Data for MarkerMoved: the list index of the anchored marker and the anchor index, -1 when
    /// the main marker moved, with the main marker's position and the anchor's position, which is
    /// PointF.Empty when no anchor was involved.
    /// </summary>
    public class AnchoredMarkerChangedEventArgs : EventArgs
    {
        public AnchoredMarkerChangedEventArgs(int markerId, int anchorId, PointF markerPosition, PointF anchorPosition)
        {
            MarkerId = markerId;
            AnchorId = anchorId;
            MarkerPosition = markerPosition;
            AnchorPosition = anchorPosition;
        }

        public int MarkerId { get; }
        public int AnchorId { get; }
        public PointF MarkerPosition { get; }
        public PointF AnchorPosition { get; }
    }

    /// <summary>
    /// Adds the anchor index to the base selection data; it is -1 when the main marker was hit.
    /// </summary>
    public class AnchoredMarkerSelectedEventArgs : MarkerSelectedEventArgs
    {
        public AnchoredMarkerSelectedEventArgs(CanvasMouseEventArgs cmea, int markerId, int anchorId) : base(cmea, markerId)
        {
            AnchorId = anchorId;
        }

        public int AnchorId { get; }
    }

    public sealed class AnchoredMarkersOverlay : GLSceneOverlayBase
    {
        #region Private fields

        /// <summary>
        /// Marker held by the left mouse button, or null when nothing is being dragged; while
        /// non-null this overlay also holds the movement lock.
        /// </summary>
        private MarkerComponent _hitMarker = null;

        private readonly List<AnchoredMarker> _anchoredMarkers = new List<AnchoredMarker>();

        /// <summary>
        /// List index of the grabbed AnchoredMarker and of its anchor, -1 for none; the anchor
        /// index stays -1 for a main-marker hit, and neither is reset on mouse up.
        /// </summary>
        private int _hitMarkerIndex = -1;
        private int _hitAnchorIndex = -1;

        #endregion

        #region Constructor

        public AnchoredMarkersOverlay(IUserInteractive userInteraction, bool autoRefresh) 
            : base(userInteraction, autoRefresh)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, so callers add and remove markers directly; event indexes are
        /// positions in this list at the time of the hit.
        /// </summary>
        public IList<AnchoredMarker> AnchoredMarkers
        {
            get { return _anchoredMarkers; }
        }

        #endregion

        #region Protected implementation

        /// <summary>
        /// Draws in list order, while the hit test searches from the end of the list, the reverse
        /// of the drawing order.
        /// </summary>
        protected override void DoRender()
        {
            foreach (var anchoredMarker in _anchoredMarkers)
            {
                if (anchoredMarker.IsEnabled)
                    anchoredMarker.Render(UserInteractive.RenderingSettings, RenderService);
            }
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            // Another overlay already owns dragging, so no grab starts here.
            if (UserInteractive.MovementLock != null)
                return;

            if (e.Button != MouseButtons.Left)
                return;
            
            // A new grab starts only when none is active; a hit marks the marker Grabbed, takes
            // both locks and refreshes so the grabbed state is drawn.
            if (_hitMarker == null)
            {
                _hitMarker = GetHitMarkerComponentIfAny(e.Location, out _hitMarkerIndex, out _hitAnchorIndex);
                if (_hitMarker != null)
                {
                    _hitMarker.Grabbed = true;
                    UserInteractive.MovementLock = this;
                    UserInteractive.SelectionLock = this;

                    UserInteractive.RefreshWindow();
                }
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            // Yields while another overlay holds the movement lock; when nothing is grabbed, a hit
            // test still runs on each move so hovering shows the hand cursor.
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this)
                return;

            if (_hitMarker != null || GetHitMarkerComponentIfAny(e.Location, out _, out _) != null)
                this.SetCursor(Cursors.Hand);

            // The grabbed marker follows e.Location and its new position is reported through
            // MarkerMoved before the refresh.
            if (_hitMarker != null)
            {
                _hitMarker.Position = e.Location;
                OnMarkerMoved(_hitMarkerIndex, _hitAnchorIndex);
                AutoRefreshWindow();
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // The selection lock is released on every mouse up while this overlay holds it, even
            // if no marker was grabbed.
            if (UserInteractive.SelectionLock == this)
                UserInteractive.SelectionLock = null;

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
            // During a grab the stored indexes are used; otherwise the click location is
            // hit-tested afresh and the out arguments overwrite both indexes. A hit takes the
            // selection lock and raises MarkerSelected.
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this)
                return;

            int markerIndex = _hitMarkerIndex;
            int anchorIndex = _hitAnchorIndex;
            if ((_hitMarker ?? GetHitMarkerComponentIfAny(e.Location, out markerIndex, out anchorIndex)) != null)
            {
                UserInteractive.SelectionLock = this;
                OnMarkerSelected(e, markerIndex, anchorIndex);
            }
        }

        protected override void Destroy()
        {
        }
        
        #endregion

        #region Aux methods

        /// <summary>
        /// Searches enabled AnchoredMarkers from last to first, testing the main marker before its
        /// anchors, which are also scanned from last to first. If markers 0 and 2 both contain the
        /// point, marker 2 wins; a hit on anchor 1 of marker 2 gives markerIndex 2 and anchorIndex
        /// 1. No hit returns null with both indexes -1.
        /// </summary>
        private MarkerComponent GetHitMarkerComponentIfAny(PointF location, out int markerIndex, out int anchorIndex)
        {
            markerIndex = -1;
            anchorIndex = -1;

            for (int i = _anchoredMarkers.Count - 1; i >= 0; i--)
            {
                var anchoredMarker = _anchoredMarkers[i];
                if (!anchoredMarker.IsEnabled)
                    continue;

                if (anchoredMarker.MainMarker.IsEnabled && anchoredMarker.MainMarker.HitTest(location))
                {
                    markerIndex = i;
                    return anchoredMarker.MainMarker;
                }

                for (int j = anchoredMarker.AnchorLines.Count - 1; j >= 0; j--)
                {
                    var namedMarker = anchoredMarker[j];
                    if (!namedMarker.IsEnabled)
                        continue;

                    if (namedMarker.HitTest(location))
                    {
                        markerIndex = i;
                        anchorIndex = j;
                        return namedMarker;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Raised when the marker is being dragged by mouse.
        /// </summary>
        public event EventHandler<AnchoredMarkerChangedEventArgs> MarkerMoved;

        /// <summary>
        /// Positions are read back from the list, and the event data is built only when a handler
        /// is attached; with anchorId -1 the anchor position is PointF.Empty.
        /// </summary>
        private void OnMarkerMoved(int markerId, int anchorId)
        {
            if (MarkerMoved != null)
            {
                var anchoredMarker = _anchoredMarkers[markerId];
                var anchor = anchorId >= 0 ? anchoredMarker[anchorId] : null;

                MarkerMoved(this,
                            new AnchoredMarkerChangedEventArgs(markerId, anchorId, anchoredMarker.MainMarker.Position,
                                                               anchor?.Position ?? PointF.Empty));
            }
        }

        /// <summary>
        /// Raised when the marker has been selected by mouse click.
        /// </summary>
        public event EventHandler<AnchoredMarkerSelectedEventArgs> MarkerSelected;

        /// <summary>
        /// The mouse data goes through TransformOutgoingMouseCoords before MarkerSelected is
        /// raised.
        /// </summary>
        private void OnMarkerSelected(CanvasMouseEventArgs cmea, int markerId, int anchorId)
        {
            MarkerSelected?.Invoke(this, new AnchoredMarkerSelectedEventArgs(TransformOutgoingMouseCoords(cmea), markerId, anchorId));
        }
        #endregion
    }
}
