using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a modified polygon node.
    /// </summary>
    public class PolygonChangedEventArgs : EventArgs
    {
        public PolygonChangedEventArgs(Int32 polygonId, Int32 nodeId, PointF nodePosition)
        {
            PolygonId = polygonId;
            NodeId = nodeId;
            NodePosition = nodePosition;
        }

        /// <summary>
        /// Gets the modified polygon's id.
        /// </summary>
        public Int32 PolygonId { get; }

        /// <summary>
        /// Gets the modified node's id. If less than zero, the node is not valid or the whole polygon was moved.
        /// </summary>
        public Int32 NodeId { get; }

        /// <summary>
        /// Gets the modified node's position.
        /// </summary>
        public PointF NodePosition { get; }
    }
}
