/*
 * Stand-in for the canvas library's OpenGLCanvas2DLib namespace: the settings, mouse data, layers,
 * component base and the canvas interface that the props use. See README.md.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DLib
{
    public class CanvasMouseEventArgs : EventArgs
    {
        public CanvasMouseEventArgs(MouseButtons button, float x, float y)
        {
            Button = button;
            X = x;
            Y = y;
        }

        public MouseButtons Button { get; }

        public float X { get; }

        public float Y { get; }

        public PointF Location => new PointF(X, Y);
    }

    /// <summary>
    /// Drawing layers from back to front; the render service's ZIndex follows the current one.
    /// </summary>
    public enum LayerType
    {
        BackgroundBelow,
        Background,
        Template,
        OpaqueFill,
        QuadFill,
        Main,
        GridAndMarkers,
        Lines,
        Line,
        QuadVector,
        PointObjects,
        Additional_1,
        Additional_2,
        Additional_3,
        Additional_4,
        Additional_5
    }

    public class GLRenderingSettings
    {
        /// <summary>
        /// Scene units per screen pixel.
        /// </summary>
        public float ZoomFactor { get; set; } = 1f;

        public PointF XAxisOrientation { get; set; } = new PointF(1, 0);

        public PointF YAxisOrientation { get; set; } = new PointF(0, 1);

        public PointF TemplateOrientation { get; set; } = new PointF(1, 0);

        public float VectorMultiplier { get; set; } = 1f;

        public bool HideLabels { get; set; }

        public bool IsRotated { get; set; }
    }

    public abstract class GLComponentBase
    {
        public bool AlwaysShowLabels { get; set; }

        public void Render(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            DoRender(renderingSettings, renderService, null);
        }

        public void Render(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader)
        {
            DoRender(renderingSettings, renderService, activeShader);
        }

        protected abstract void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService, ManagedShader activeShader);
    }

    /// <summary>
    /// The canvas as the overlays see it. Mouse coordinates in its events are screen pixels.
    /// </summary>
    public interface IUserInteractive
    {
        GLRenderingSettings RenderingSettings { get; }

        GLRenderingService2D RenderService { get; }

        object MovementLock { get; set; }

        object SelectionLock { get; set; }

        Size CanvasSize { get; }

        /// <summary>
        /// The visible scene area.
        /// </summary>
        RectangleF BoundingRectangle { get; }

        Cursor Cursor { get; set; }

        event EventHandler<CanvasMouseEventArgs> CanvasMouseDown;

        event EventHandler<CanvasMouseEventArgs> CanvasMouseMove;

        event EventHandler<CanvasMouseEventArgs> CanvasMouseClick;

        event EventHandler<CanvasMouseEventArgs> CanvasMouseUp;

        event KeyEventHandler KeyDown;

        /// <summary>
        /// Raised twice a paint: for the scene overlays (false), then for the screen overlays (true).
        /// </summary>
        event Action<bool> PaintOverlays;

        void RefreshWindow();

        void RunOnRCThread(Action action);
    }
}
