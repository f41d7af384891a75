using System;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a selected composite marker.
    /// </summary>
    public class MarkerSelectedEventArgs : CanvasMouseEventArgs
    {
        public MarkerSelectedEventArgs(CanvasMouseEventArgs cmea, Int32 markerId) : base(cmea.Button, cmea.X, cmea.Y)
        {
            MarkerId = markerId;
        }
        
        /// <summary>
        /// Gets the selected composite marker's id.
        /// </summary>
        public Int32 MarkerId { get; }
    }
}
