/*
 * Mouse event arguments for selecting a rectangle, adding the rectangle id and a width-line id to
 * the button and coordinates copied from cmea.
 */
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    public class RectangleSelectedEventArgs : CanvasMouseEventArgs
    {
        /// <summary>
        /// cmea is read at once in the base call, so it must not be null.
        /// </summary>
        public RectangleSelectedEventArgs(CanvasMouseEventArgs cmea, int rectangleId, int widthLineId)
            : base(cmea.Button, cmea.X, cmea.Y)
        {
            RectangleId = rectangleId;
            WidthLineId = widthLineId;
        }

        public int RectangleId { get; }
        public int WidthLineId { get; }
    }
}
