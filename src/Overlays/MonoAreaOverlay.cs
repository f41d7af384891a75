/*
 * Holds a list of colored polygons, draws them all, and lets the user drag single nodes with the
 * left button or whole polygons with the middle button. Mouse down hit-tests only the kind
 * matching the button, stores the hit component, its polygon index and the cursor position, and
 * takes both locks of the shared UserInteractive. Mouse move moves the grabbed node to the cursor,
 * or translates the grabbed polygon by the cursor delta. Node and polygon moves are both reported
 * through NodeMoved, and clicks through PolygonSelected; a NodeId of -1 stands for the whole
 * polygon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Displays colored polygons.
    /// </summary>
    public sealed class MonoAreaOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// Either a node marker of a polygon or the polygon itself, chosen by the mouse button that
        /// grabbed it.
        /// </summary>
        private GLComponentBase _hitComponent;
        private PointF _lastPoint;

        private readonly List<ColoredPolygon> _coloredPolygons = new List<ColoredPolygon>();
        /// <summary>
        /// Index in _coloredPolygons of the polygon owning the hit component, or -1 after a miss.
        /// </summary>
        private Int32 _hitPolygonIndex = -1;

        #region [.ctor]

        public MonoAreaOverlay(IUserInteractive userInteraction, Boolean autoRefresh) :
            base(userInteraction, autoRefresh) { }

        #endregion [.ctor]

        #region [Public Scope]

        public IList<ColoredPolygon> ColoredPolygons { get { return _coloredPolygons; } }

        #endregion [Public Scope]

        #region [Overrides]

        protected override void DoRender()
        {
            foreach (var coloredPolygon in _coloredPolygons)
            {
                coloredPolygon.Render(UserInteractive.RenderingSettings, RenderService);
            }
        }

        protected override void OnMouseDown(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null) return;
            // The left button tests nodes only, and the middle button tests interiors only.
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Middle) return;
            if (_hitComponent == null)
            {
                var hitComponent = GetHitComponentIfAny(e.Location, e.Button == MouseButtons.Left, 
                    e.Button == MouseButtons.Middle, out _hitPolygonIndex);
                if (hitComponent != null)
                {
                    _hitComponent = hitComponent;
                    _lastPoint = e.Location;
                    UserInteractive.MovementLock = this;
                    UserInteractive.SelectionLock = this;
                    // Only marker components have a grabbed state to show, so the window is
                    // repainted only for them.
                    var markerComponent = _hitComponent as MarkerComponent;
                    if (markerComponent != null)
                    {
                        markerComponent.Grabbed = true;
                        UserInteractive.RefreshWindow();
                    }
                }
            }
        }

        protected override void OnMouseMove(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;
            Int32 polygonId;
            // Without a drag, both kinds are hit-tested just to pick the cursor: a hand over a
            // node, a move cursor over an interior.
            var hitComponent = _hitComponent ?? 
                GetHitComponentIfAny(e.Location, true, true, out polygonId);
            if (hitComponent is NodeMarker)
            {
                this.SetCursor(Cursors.Hand);
            }
            else if (hitComponent != null)
            {
                this.SetCursor(Cursors.SizeAll);
            }
            // Switches on the grabbed component, not the hover result, so hovering never moves
            // anything. The null case returns before repainting.
            switch (_hitComponent)
            {
                case NodeMarker marker:
                    marker.Position = e.Location;
                    // The node's id is its index within that polygon's Nodes.
                    OnNodeMoved(_hitPolygonIndex, _coloredPolygons[_hitPolygonIndex].Nodes.IndexOf(marker));
                    break;
                case PolygonComponent component:
                    // A polygon with any invalid node is not dragged, and no repaint happens.
                    if (component.Nodes.Any(item => !item.IsValid)) return;
                    var deltaX = _lastPoint.X - e.X;
                    var deltaY = _lastPoint.Y - e.Y;
                    // move all valid nodes of the hit polygon
                    foreach (var node in component.Nodes)
                    {
                        node.Position = new PointF(node.Position.X - deltaX, node.Position.Y - deltaY);
                    }
                    // capture last point
                    _lastPoint = e.Location;
                    // notify event and refresh window
                    OnPolygonMoved(_hitPolygonIndex);
                    break;
                case null:
                    return;
            }
            // Repaints after either kind of move.
            AutoRefreshWindow();
        }

        protected override void OnMouseUp(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock == this) UserInteractive.SelectionLock = null;
            if (_hitComponent != null)
            {
                if (!(_hitComponent is ValuedPolygon)) UserInteractive.MovementLock = null;
                if (_hitComponent is MarkerComponent marker)
                {
                    marker.Grabbed = false;
                    UserInteractive.RefreshWindow();
                }
                _hitComponent = null;
            }
        }

        protected override void OnMouseClick(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) return;
            // Keeps the grabbed polygon's index while a grab is held. Otherwise the out argument
            // takes the fresh hit test's index.
            var polygonId = _hitPolygonIndex;
            var hitComponent = _hitComponent ?? 
                GetHitComponentIfAny(e.Location, true, true, out polygonId);
            if (hitComponent != null)
            {
                UserInteractive.SelectionLock = this;
                if (hitComponent is NodeMarker marker)
                {
                    // A node hit reports both the polygon index and the node index. An interior
                    // hit reports the polygon with node -1.
                    OnNodeSelected(e, polygonId, _coloredPolygons[polygonId].Nodes.IndexOf(marker));
                }
                else
                {
                    OnPolygonSelected(e, polygonId);
                }
            }
        }

        protected override void Destroy() { }

        #endregion [Overrides]

        #region [Event Helpers]

        /// <summary>
        /// Tests nodes of every polygon before any interior, so a node of an earlier polygon beats
        /// the interior of a later one. Within each pass, later polygons win. Returns null with
        /// polygonId -1 on a miss.
        /// </summary>
        private GLComponentBase GetHitComponentIfAny(PointF location, Boolean testNodes, Boolean testInterior,
            out Int32 polygonId)
        {
            polygonId = -1;
            // test nodes first
            if (testNodes)
            {
                for (var i = _coloredPolygons.Count - 1; i >= 0; --i)
                {
                    var hitNode = _coloredPolygons[i].GetHitNodeIfAny(location);
                    if (hitNode != null)
                    {
                        polygonId = i;
                        return hitNode;
                    }
                }
            }
            // test interior
            if (testInterior)
            {
                for (var i = _coloredPolygons.Count - 1; i >= 0; --i)
                {
                    if (_coloredPolygons[i].HitTest(location))
                    {
                        polygonId = i;
                        return _coloredPolygons[i];
                    }
                }
            }
            return null;
        }

        #endregion [Event Helpers]

        #region [Events]

        /// <summary>
        /// A node of one of the managed colored polygons has been moved.
        /// </summary>
        public event EventHandler<PolygonChangedEventArgs> NodeMoved;

        private void OnNodeMoved(Int32 polygonId, Int32 nodeId)
        {
            // Reads the node's position after the move, so the event carries the new location.
            NodeMoved?.Invoke(this, new PolygonChangedEventArgs(polygonId, nodeId, 
                _coloredPolygons[polygonId].Nodes[nodeId].Position));
        }

        /// <summary>
        /// One of the managed colored polygons has been moved.
        /// </summary>
        private void OnPolygonMoved(Int32 polygonId)
        {
            // A whole-polygon move reuses NodeMoved with NodeId -1 and an empty position.
            NodeMoved?.Invoke(this, new PolygonChangedEventArgs(polygonId, -1, PointF.Empty));
        }

        /// <summary>
        /// A node of one of the managed colored polygons has been clicked and thus selected.
        /// </summary>
        public event EventHandler<PolygonSelectedEventArgs> PolygonSelected;

        private void OnNodeSelected(CanvasMouseEventArgs cmea, Int32 polygonId, Int32 nodeId)
        {
            PolygonSelected?.Invoke(this, new PolygonSelectedEventArgs(
                TransformOutgoingMouseCoords(cmea), polygonId, nodeId));
        }

        private void OnPolygonSelected(CanvasMouseEventArgs cmea, Int32 polygonId)
        {
            // A polygon selection uses NodeId -1, so subscribers can tell it apart from a node
            // selection.
            PolygonSelected?.Invoke(this, new PolygonSelectedEventArgs(
                TransformOutgoingMouseCoords(cmea), polygonId, -1));
        }

        #endregion [Events]
    }
}
