/*
 * Gives a rotated quad's index and the angle of one mouse-move rotation step, not the total
 * rotation.
 */
using System;

namespace OpenGLCanvas2DProps.Overlays
{
    public class QuadRotatedEventArgs : EventArgs
    {
        public QuadRotatedEventArgs(int quadId, float angle)
        {
            QuadId = quadId;
            Angle = angle;
        }

        public int QuadId { get; }
        public float Angle { get; }
    }
}
