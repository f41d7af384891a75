using System;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a selected polygon node.
    /// </summary>
    public class PolygonSelectedEventArgs : CanvasMouseEventArgs
    {
        public PolygonSelectedEventArgs(CanvasMouseEventArgs cmea, Int32 polygonId, Int32 nodeId) : 
            base(cmea.Button, cmea.X, cmea.Y)
        {
            PolygonId = polygonId;
            NodeId = nodeId;
        }
        
        /// <summary>
        /// Gets the selected polygon's id.
        /// </summary>
        public Int32 PolygonId { get; }
        
        /// <summary>
        /// Gets the selected node's id. If less than zero, the polygon itself has been selected instead of a node.
        /// </summary>
        public Int32 NodeId { get; }
    }
}
