/*
 * Immutable event data for a change to a rectangle: its id, position, width and height, plus the
 * start and end positions of its div line. Every value is fixed in the constructor and exposed
 * through get-only properties.
 */
using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    public class RectangleChangedEventArgs : EventArgs
    {
        public RectangleChangedEventArgs(
            int rectangleId,
            PointF rectanglePosition,
            float rectangleWidth,
            float rectangleHeight,
            PointF divLineStartPosition,
            PointF divLineEndPosition)
        {
            RectangleId = rectangleId;
            RectanglePosition = rectanglePosition;
            RectangleWidth = rectangleWidth;
            RectangleHeight = rectangleHeight;
            DivLineStartPosition = divLineStartPosition;
            DivLineEndPosition = divLineEndPosition;
        }

        /// <summary>
        /// The id's meaning is set by whichever code raises the event; nothing here ties it to a
        /// list.
        /// </summary>
        public int RectangleId { get; }
        public PointF RectanglePosition { get; }
        public float RectangleWidth { get; }
        public float RectangleHeight { get; }
        public PointF DivLineStartPosition { get; }
        public PointF DivLineEndPosition { get; }
    }
}
