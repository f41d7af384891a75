/*
 * Immutable event data giving a rectangle's id and a single size value after an expansion. Width
 * and height are not reported separately.
 */
using System;

namespace OpenGLCanvas2DProps.Overlays
{
    public class RectangleExpandedEventArgs : EventArgs
    {
        public RectangleExpandedEventArgs(int rectangleId, float rectangleSize)
        {
            RectangleId = rectangleId;
            RectangleSize = rectangleSize;
        }

        public int RectangleId { get; }
        public float RectangleSize { get; }
    }
}
