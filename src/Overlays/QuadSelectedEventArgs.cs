/*
 * Mouse event arguments with the selected quad's index added. The button and coordinates are
 * copied from the given event.
 */
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    public class QuadSelectedEventArgs : CanvasMouseEventArgs
    {
        /// <summary>
        /// cmea is dereferenced at once, so it must not be null.
        /// </summary>
        public QuadSelectedEventArgs(CanvasMouseEventArgs cmea, int quadId)
            : base(cmea.Button, cmea.X, cmea.Y)
        {
            QuadId = quadId;
        }

        public int QuadId { get; }
    }
}
