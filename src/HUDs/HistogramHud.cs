/*
 * Draggable rectangle that draws a 256-bin histogram of the byte values in ImageData. The bins are
 * rebuilt lazily on the first render after ImageData changes, and every bar is scaled against the
 * tallest bin. Bars 0–50 blend from blue toward LineColor, and bar 255 is red. Dragging uses the
 * canvas-wide MovementLock and keeps the rectangle inside the canvas.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace OpenGLCanvas2DProps.HUDs
{
    public class HistogramHud : GLScreenOverlayBase
    {
        public static readonly SizeF DefaultSize = new SizeF(200.0f, 120.0f);
        public static readonly float DefaultPadding = 8.0f;
        public static readonly Color DefaultBackgroundColor = Color.Black;
        public static readonly Color DefaultLineColor = Color.White;
        private PointF _lastPoint;
        /// <summary>
        /// Each byte is one sample, and its value is the bin index.
        /// </summary>
        private byte[] _imageData;
        /// <summary>
        /// Null means stale. It is rebuilt on the next DoRender.
        /// </summary>
        private int[] _histogram;
        private int _histogramMax;

        public HistogramHud(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            Size = DefaultSize;
            Padding = DefaultPadding;
            TransparentBackgroundColor = Color.FromArgb(100, 0, 0, 0);
            BackgroundColor = DefaultBackgroundColor;
            LineColor = DefaultLineColor;
        }

        public PointF TopLeft { get; set; }

        public SizeF Size { get; set; }

        public float Padding { get; set; }

        public Color TransparentBackgroundColor { get; set; }

        public Color BackgroundColor { get; set; }

        public Color LineColor { get; set; }

        public byte[] ImageData
        {
            get { return _imageData; }
            set
            {
                // Compared by reference, so reassigning the same array after editing it in place
                // does not rebuild the histogram.
                if (_imageData == value) return;
                _imageData = value;
                _histogram = null;
                AutoRefreshWindow();
            }
        }

        private void RecomputeHistogram()
        {
            // Byte values 0–255 index the 256 bins directly, so no range check is needed.
            _histogram = new int[256];
            foreach (var pixel in _imageData) _histogram[pixel]++;
            _histogramMax = _histogram.Max();
        }

        protected override void DoRender()
        {
            if (_imageData == null) return;
            if (_histogram == null) RecomputeHistogram();
            var halfSize = new SizeF(Size.Width * 0.5f, Size.Height * 0.5f);
            // Both quads are centered on the rectangle. The inner, opaque one is inset by Padding
            // on every side.
            RenderService.RenderOrthoQuad(TopLeft + halfSize, Size, TransparentBackgroundColor);
            RenderService.RenderOrthoQuad(TopLeft + halfSize, Size - new SizeF(Padding * 2.0f, Padding * 2.0f), BackgroundColor);
            var x = TopLeft.X + Padding;
            // The step is the inner width over 255, so bar 0 sits on the left inner edge and bar
            // 255 on the right. With the defaults it is 184/255, about 0.72 px.
            var dx = (Size.Width - 2.0f * Padding) / 255.0f;
            var baseY = TopLeft.Y + Size.Height - Padding;
            // The full inner height, 104 px with the defaults, is reached only by the tallest bin.
            var dy = Size.Height - 2.0f * Padding;
            for (var i = 0; i < 256; i++)
            {
                var color = LineColor;
                // The mix factor runs from 0 at i = 0 to 1 at i = 50.
                if (i < 51) color = CanvasUtils.MixColors(Color.Blue, LineColor, i / 50.0f);
                else if (i == 255) color = Color.Red;
                var value = (float)(_histogram[i]) / _histogramMax * dy;
                // The line width equals the step, so neighboring bars touch.
                RenderService.RenderLine(new PointF(x, baseY), new PointF(x, baseY - value), color, dx, false);
                x += dx;
            }
        }

        protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
        {
            // do not allow movement during zoom operation
            if (UserInteractive.MovementLock != null) return;
            // only handle left mouse button events
            if (e.Button != MouseButtons.Left) return;
            // check whether the mouse was pressed on top of this overlay; if so, move this overlay
            if (UserInteractive.MovementLock == null && HitTest(e.Location))
            {
                _lastPoint = e.Location;
                UserInteractive.MovementLock = this;
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            // ignore mouse move event if this overlay is not currently on focus
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;
            if (UserInteractive.MovementLock == this || HitTest(e.Location)) this.SetCursor(Cursors.Hand);
            // move overlay if its movement is locked by this overlay instance
            if (UserInteractive.MovementLock == this)
            {
                PointF clampedPoint = ClampPointCoordsToWindow(e.Location, 0.0f);
                if (Math.Abs(_lastPoint.X - clampedPoint.X) < Double.Epsilon && Math.Abs(_lastPoint.Y - clampedPoint.Y) < Double.Epsilon) return;
                TopLeft -= new SizeF(_lastPoint.X - clampedPoint.X, _lastPoint.Y - clampedPoint.Y);
                // TopLeft is clamped so the whole rectangle stays on the canvas, not only the
                // pointer.
                TopLeft = new PointF(Math.Min(Math.Max(TopLeft.X, 0.0f), UserInteractive.CanvasSize.Width - Size.Width), Math.Min(Math.Max(TopLeft.Y, 0.0f), UserInteractive.CanvasSize.Height - Size.Height));
                _lastPoint = clampedPoint;
                UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // release overlay's movement lock, if set on this overlay instance
            if (UserInteractive.MovementLock == this) UserInteractive.MovementLock = null;
        }

        /// <summary>
        /// Owns no GL resources, so there is nothing to release.
        /// </summary>
        protected override void Destroy()
        {
        }

        private bool HitTest(PointF location)
        {
            // With no data nothing is drawn, so the overlay cannot be grabbed. The edges count as
            // inside.
            if (_imageData == null) return false;
            return (location.X >= TopLeft.X) && (location.X <= TopLeft.X + Size.Width) && (location.Y >= TopLeft.Y) && (location.Y <= TopLeft.Y + Size.Height);
        }
    }
}
