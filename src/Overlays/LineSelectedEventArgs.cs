/*
 * Event data naming the index of the line a click selected.
 */
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    public class LineSelectedEventArgs : CanvasMouseEventArgs
    {
        public LineSelectedEventArgs(CanvasMouseEventArgs cmea, int lineId) : base(cmea.Button, cmea.X, cmea.Y)
        {
            LineId = lineId;
        }

        public int LineId { get; }
    }
}
