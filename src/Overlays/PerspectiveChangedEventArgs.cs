using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a moved perspective plane.
    /// </summary>
    public class PerspectiveChangedEventArgs : EventArgs
    {
        public PerspectiveChangedEventArgs(Int32 markerId, PointF markerPosition)
        {
            MarkerId = markerId;
            MarkerPosition = markerPosition;
        }

        /// <summary>
        /// Gets the moved perspective marker's id.
        /// </summary>
        public Int32 MarkerId { get; }

        /// <summary>
        /// Gets the moved perspective marker's position.
        /// </summary>
        public PointF MarkerPosition { get; }
    }
}
