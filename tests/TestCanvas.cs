using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpenGLCanvas2DProps.Tests
{
    /// <summary>
    /// The stand-in canvas, with the input a user gives it raised through the control's own
    /// handlers. Coordinates are screen pixels.
    /// </summary>
    internal sealed class TestCanvas : GLCanvas2DControl
    {
        public TestCanvas(float zoomFactor = 1f)
        {
            Size = new Size(400, 300);
            RenderingSettings.ZoomFactor = zoomFactor;
        }

        public Bitmap PaintToBitmap()
        {
            var bitmap = new Bitmap(Width, Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                OnPaint(new PaintEventArgs(graphics, ClientRectangle));
            }
            return bitmap;
        }

        /// <summary>
        /// Mouse down at the first point, a move to each next one, then click and up at the last.
        /// </summary>
        public void Drag(MouseButtons button, params Point[] path)
        {
            OnMouseDown(new MouseEventArgs(button, 1, path[0].X, path[0].Y, 0));
            for (int i = 1; i < path.Length; i++)
            {
                OnMouseMove(new MouseEventArgs(button, 0, path[i].X, path[i].Y, 0));
            }
            Point end = path[path.Length - 1];
            OnMouseClick(new MouseEventArgs(button, 1, end.X, end.Y, 0));
            OnMouseUp(new MouseEventArgs(button, 1, end.X, end.Y, 0));
        }

        public void Hover(int x, int y)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
        }

        public void Press(Keys key)
        {
            OnKeyDown(new KeyEventArgs(key));
        }
    }
}
