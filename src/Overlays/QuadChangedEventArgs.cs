/*
 * Reports that a quad changed, giving its list index and all four marker positions. QuadsOverlay
 * fills the four positions in the order Marker0, MarkerX, MarkerY, MarkerXy.
 */
using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    public class QuadChangedEventArgs : EventArgs
    {
        public QuadChangedEventArgs(
            int quadId,
            PointF firstMarkerPosition,
            PointF secondMarkerPosition,
            PointF thirdMarkerPosition,
            PointF fourthMarkerPosition)
        {
            QuadId = quadId;
            FirstMarkerPosition = firstMarkerPosition;
            SecondMarkerPosition = secondMarkerPosition;
            ThirdMarkerPosition = thirdMarkerPosition;
            FourthMarkerPosition = fourthMarkerPosition;
        }

        /// <summary>
        /// The id is the quad's index in QuadsOverlay.Quads when the event is raised.
        /// </summary>
        public int QuadId { get; }
        public PointF FirstMarkerPosition { get; }
        public PointF SecondMarkerPosition { get; }
        public PointF ThirdMarkerPosition { get; }
        public PointF FourthMarkerPosition { get; }
    }
}
