/*
 * Holds parallel vertex positions and texture coordinates plus an index list for drawing a
 * textured mesh.
 */
using System.Drawing;
using OpenGLCanvasBase;
using OpenGLCanvas2DLib;

namespace OpenGLCanvas2DProps.Overlays
{
    internal struct ImageGridData
    {
        #region ---------- variables -----------------------------------------------------------

        public PointF[] Positions;
        public PointF[] TexCoords;
        public uint[] Indices;

        #endregion
    }
}
