/*
 * Stand-in for the canvas library's overlay bases. An overlay attaches itself to the canvas when it
 * is created and detaches when it is disposed. Scene overlays get mouse coordinates in scene units
 * (screen pixels times ZoomFactor), screen overlays (HUDs) in screen pixels.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OpenGLCanvas2DLib
{
    public abstract class GLOverlayBase : IDisposable
    {
        private readonly bool _autoRefresh;

        protected GLOverlayBase(IUserInteractive userInteractive, bool autoRefresh)
        {
            UserInteractive = userInteractive;
            _autoRefresh = autoRefresh;
            userInteractive.CanvasMouseDown += HandleMouseDown;
            userInteractive.CanvasMouseMove += HandleMouseMove;
            userInteractive.CanvasMouseClick += HandleMouseClick;
            userInteractive.CanvasMouseUp += HandleMouseUp;
            userInteractive.KeyDown += HandleKeyDown;
            userInteractive.PaintOverlays += HandlePaint;
        }

        public IUserInteractive UserInteractive { get; }

        public GLRenderingService2D RenderService => UserInteractive.RenderService;

        public float Transparency { get; set; }

        /// <summary>
        /// Overlay units per screen pixel.
        /// </summary>
        internal abstract float PixelSize { get; }

        protected abstract void DoRender();

        protected abstract void Destroy();

        protected virtual void OnMouseDown(object sender, CanvasMouseEventArgs e) { }

        protected virtual void OnMouseMove(object sender, CanvasMouseEventArgs e) { }

        protected virtual void OnMouseClick(object sender, CanvasMouseEventArgs e) { }

        protected virtual void OnMouseUp(object sender, CanvasMouseEventArgs e) { }

        protected virtual void OnKeyDown(object sender, KeyEventArgs e) { }

        protected void SetCursor(Cursor cursor)
        {
            UserInteractive.Cursor = cursor;
        }

        protected void AutoRefreshWindow()
        {
            if (_autoRefresh) UserInteractive.RefreshWindow();
        }

        /// <summary>
        /// Returns the mouse data in screen pixels again.
        /// </summary>
        protected CanvasMouseEventArgs TransformOutgoingMouseCoords(CanvasMouseEventArgs e)
        {
            return new CanvasMouseEventArgs(e.Button, e.X / PixelSize, e.Y / PixelSize);
        }

        public void Dispose()
        {
            UserInteractive.CanvasMouseDown -= HandleMouseDown;
            UserInteractive.CanvasMouseMove -= HandleMouseMove;
            UserInteractive.CanvasMouseClick -= HandleMouseClick;
            UserInteractive.CanvasMouseUp -= HandleMouseUp;
            UserInteractive.KeyDown -= HandleKeyDown;
            UserInteractive.PaintOverlays -= HandlePaint;
            Destroy();
        }

        private CanvasMouseEventArgs Incoming(CanvasMouseEventArgs e)
        {
            return new CanvasMouseEventArgs(e.Button, e.X * PixelSize, e.Y * PixelSize);
        }

        private void HandleMouseDown(object sender, CanvasMouseEventArgs e) => OnMouseDown(sender, Incoming(e));

        private void HandleMouseMove(object sender, CanvasMouseEventArgs e) => OnMouseMove(sender, Incoming(e));

        private void HandleMouseClick(object sender, CanvasMouseEventArgs e) => OnMouseClick(sender, Incoming(e));

        private void HandleMouseUp(object sender, CanvasMouseEventArgs e) => OnMouseUp(sender, Incoming(e));

        private void HandleKeyDown(object sender, KeyEventArgs e) => OnKeyDown(sender, e);

        private void HandlePaint(bool screenPass)
        {
            if (screenPass != this is GLScreenOverlayBase) return;
            RenderService.Transparency = Transparency;
            DoRender();
        }
    }

    public abstract class GLSceneOverlayBase : GLOverlayBase
    {
        protected GLSceneOverlayBase(IUserInteractive userInteractive, bool autoRefresh) : base(userInteractive, autoRefresh) { }

        public PointF TopLeft { get; set; }

        public SizeF OverlaySize { get; set; }

        internal override float PixelSize => UserInteractive.RenderingSettings.ZoomFactor;
    }

    public abstract class GLScreenOverlayBase : GLOverlayBase
    {
        protected GLScreenOverlayBase(IUserInteractive userInteractive, bool autoRefresh) : base(userInteractive, autoRefresh) { }

        internal override float PixelSize => 1f;

        /// <summary>
        /// Keeps the point offset pixels inside the canvas.
        /// </summary>
        protected PointF ClampPointCoordsToWindow(PointF point, float offset)
        {
            Size canvasSize = UserInteractive.CanvasSize;
            return new PointF(Math.Min(Math.Max(point.X, offset), canvasSize.Width - offset),
                Math.Min(Math.Max(point.Y, offset), canvasSize.Height - offset));
        }
    }
}
