using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a moved composite marker.
    /// </summary>
    public class CompositeMarkerChangedEventArgs : EventArgs
    {
        public CompositeMarkerChangedEventArgs(Int32 markerId, PointF markerPosition, PointF firstWidthMarkerPosition,
            PointF secondWidthMarkerPosition)
        {
            MarkerId = markerId;
            MarkerPosition = markerPosition;
            FirstWidthMarkerPosition = firstWidthMarkerPosition;
            SecondWidthMarkerPosition = secondWidthMarkerPosition;
        }

        /// <summary>
        /// Gets the moved composite marker's id.
        /// </summary>
        public Int32 MarkerId { get; }

        /// <summary>
        /// Gets the moved composite marker's position.
        /// </summary>
        public PointF MarkerPosition { get; }

        /// <summary>
        /// Gets the moved composite marker's optional first width position.
        /// </summary>
        public PointF FirstWidthMarkerPosition { get; }

        /// <summary>
        /// Gets the moved composite marker's optional second width position.
        /// </summary>
        public PointF SecondWidthMarkerPosition { get; }
    }
}
