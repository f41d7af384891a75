/*
 * Event data for marker-dragging events: each class copies the button and coordinates of an
 * existing canvas mouse event and adds the line index and marker positions that were in effect
 * when it was raised.
 */
using OpenGLCanvas2DLib;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    public class DividingMarkerChangedEventArgs : CanvasMouseEventArgs
    {
        /// <summary>
        /// Only Button, X and Y are taken from cmea, which LinesOverlay has already passed through
        /// TransformOutgoingMouseCoords.
        /// </summary>
        public DividingMarkerChangedEventArgs(CanvasMouseEventArgs cmea, int lineId, int markerId, PointF markerPosition) : base(cmea.Button, cmea.X, cmea.Y)
        {
            LineId = lineId;
            // Index into the dragged line's DividingMarkers list at the time of the move.
            MarkerId = markerId;
            MarkerPosition = markerPosition;
        }

        public int LineId { get; }

        public int MarkerId { get; }

        public PointF MarkerPosition { get; }
    }

    public class LineChangedEventArgs : CanvasMouseEventArgs
    {
        /// <summary>
        /// The nullable positions are null when the matching marker is disabled, or, for the width
        /// markers, when width tracking is off.
        /// </summary>
        public LineChangedEventArgs(CanvasMouseEventArgs cmea, int lineId, PointF? startMarkerPosition, PointF? endMarkerPosition, PointF? firstWidthMarkerPosition,
            PointF? secondWidthMarkerPosition, PointF[] dividingMarkerPositions, float draggedRelativePosition) : base(cmea.Button, cmea.X, cmea.Y)
        {
            LineId = lineId;
            StartMarkerPosition = startMarkerPosition;
            EndMarkerPosition = endMarkerPosition;
            FirstWidthMarkerPosition = firstWidthMarkerPosition;
            SecondWidthMarkerPosition = secondWidthMarkerPosition;
            DividingMarkerPositions = dividingMarkerPositions;
            DraggedRelativePosition = draggedRelativePosition;
        }

        public int LineId { get; }

        public PointF? StartMarkerPosition { get; }

        public PointF? EndMarkerPosition { get; }

        public PointF? FirstWidthMarkerPosition { get; }

        public PointF? SecondWidthMarkerPosition { get; }

        /// <summary>
        /// Positions of every dividing marker on the line, in list order. The array is empty, not
        /// null, when the line has none.
        /// </summary>
        public PointF[] DividingMarkerPositions { get; }

        /// <summary>
        /// In LinesOverlay this is 0 for a dragged start marker and 1 for an end marker. It is -1
        /// for width or middle markers, and the cursor's projected relative position on the line
        /// when the whole line is dragged.
        /// </summary>
        public float DraggedRelativePosition { get; }
    }
}
