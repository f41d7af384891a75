/*
 * Immutable event data for a moved width line. It names the line by both its rectangle id and its
 * own id and gives the positions of its start and end markers.
 */
using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    public class WidthLineChangedEventArgs : EventArgs
    {
        public WidthLineChangedEventArgs(int rectangleId, int widthLineId, PointF startMarkerPosition, PointF endMarkerPosition)
        {
            RectangleId = rectangleId;
            WidthLineId = widthLineId;
            StartMarkerPosition = startMarkerPosition;
            EndMarkerPosition = endMarkerPosition;
        }

        /// <summary>
        /// Together with WidthLineId this identifies the line, so a subscriber needs both values to
        /// find it.
        /// </summary>
        public int RectangleId { get; }
        public int WidthLineId { get; }
        public PointF StartMarkerPosition { get; }
        public PointF EndMarkerPosition { get; }
    }
}
