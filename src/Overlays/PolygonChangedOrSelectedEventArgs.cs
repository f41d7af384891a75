using System;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Encapsulates information about a changed or selected valued polygon.
    /// </summary>
    public class PolygonChangedOrSelectedEventArgs : CanvasMouseEventArgs
    {
        public PolygonChangedOrSelectedEventArgs(CanvasMouseEventArgs cmea, Int32 polygonId) : 
            base(cmea.Button, cmea.X, cmea.Y) { PolygonId = polygonId; }
        
        /// <summary>
        /// Gets the changed or selected polygon's id.
        /// </summary>
        public Int32 PolygonId { get; }
    }
}
