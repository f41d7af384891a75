using System.Collections.Generic;
using System.Drawing;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Simple overlay that enables basic graphics primitives drawing: dots representing either circles or square
    /// planes and lines.
    /// </summary>
    public class CustomOverlay : GLSceneOverlayBase
    {
        private readonly List<SimpleLine> _lines = new List<SimpleLine>();

        #region Default settings

        /// <summary>
        /// Default color of rendered template overlay.
        /// </summary>
        public static readonly Color DefaultTemplateColor = Color.Black;

        /// <summary>
        /// Default color for dots.
        /// </summary>
        public static readonly Color DefaultDotColor = Color.Yellow;

        /// <summary>
        /// Default size of a dot.
        /// </summary>
        public static readonly float DefaultDotSize = 1f;

        #endregion

        #region Constructor

        public CustomOverlay(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            DotColor = DefaultDotColor;
            DotSize = DefaultDotSize;
            TemplateColor = DefaultTemplateColor;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// An array of dot coordinates.
        /// </summary>
        public PointF[] Dots { get; set; }

        /// <summary>
        /// Dots color.
        /// </summary>
        public Color DotColor { get; set; }

        /// <summary>
        /// Dot size.
        /// </summary>
        public float DotSize { get; set; }

        /// <summary>
        /// A list of simple lines.
        /// </summary>
        public IList<SimpleLine> Lines
        {
            get { return _lines; }
        }

        /// <summary>
        /// Size of template overlay computed relatively to the template object. It is a size of object under template
        /// in rendered image resolution times pixel width and height.
        /// </summary>
        public SizeF TemplateSize { get; set; }

        /// <summary>
        /// Color of rendered template overlay. The color is pre-multiplied by renderer so the format is:
        /// A8:R8:G8:B8
        /// </summary>
        public Color TemplateColor { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Rendering implementation to inherit.
        /// </summary>
        protected override void DoRender()
        {
            var size = TemplateSize;
            if (!size.IsEmpty && Dots != null && Dots.Length > 0)
            {
                RenderService.RenderOverlappingOrthoQuads(
                    Dots, UserInteractive.RenderingSettings.TemplateOrientation, TemplateSize,
                    Color.FromArgb(100, TemplateColor));
            }

            foreach (var line in _lines)
            {
                if (line.IsEnabled)
                    line.Render(UserInteractive.RenderingSettings, RenderService);
            }

            foreach (var line in _lines)
            {
                if (line.IsEnabled)
                    line.RenderOptionalText(UserInteractive.RenderingSettings, RenderService);
            }

            if (Dots != null && DotSize > 0f)
            {
                RenderService.RenderCircles(Dots, DotColor,
                                             DotSize/UserInteractive.RenderingSettings.ZoomFactor);
            }
        }

        /// <summary>
        /// Releases all overlay resources manually.
        /// </summary>
        protected override void Destroy()
        {
        }

        #endregion
    }
}
