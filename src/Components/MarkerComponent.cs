/*
 * Base class for point markers that holds position, size, colours and an optional template
 * rectangle, and gives subclasses hit testing and template drawing. The drawn size is Size times
 * Zoom, and the hit box is that size scaled by GrabFactor. While Grabbed is set, the background
 * and inverted colours swap, without changing the stored colour.
 */
using System;
using System.Drawing;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Components
{
    public abstract class MarkerComponent : GLComponentBase
    {
        public static readonly Color DefaultTemplateColor = Color.Black;
        
        private Color _backgroundColor;

        protected MarkerComponent()
        {
            // Alpha and every colour channel start at 191 out of 255.
            BackgroundColor = Color.FromArgb(191, 191, 191, 191);
            TemplateColor = DefaultTemplateColor;
        }

        public PointF Position { get; set; }

        public float Size { get; set; }

        public float GrabFactor { get; set; }

        public Color MarkerColor { get; set; }

        public Color BackgroundColor
        {
            get
            {
                // Inverts by taking 255 minus each RGB channel and keeping alpha, so
                // (191,191,191,191) becomes (191,64,64,64).
                return Grabbed
                    ? Color.FromArgb(_backgroundColor.A, 255 - _backgroundColor.R, 255 - _backgroundColor.G,
                        255 - _backgroundColor.B)
                    : _backgroundColor;
            }
            set { _backgroundColor = value; }
        }

        public Color BackgroundInvertedColor
        {
            get
            {
                return Grabbed
                    ? _backgroundColor
                    : Color.FromArgb(_backgroundColor.A, 255 - _backgroundColor.R, 255 - _backgroundColor.G,
                        255 - _backgroundColor.B);
            }
        }

        public SizeF TemplateSize { get; set; }

        public Color TemplateColor { get; set; }

        public bool TemplateHidden { get; set; }

        /// <summary>
        /// Protected and not set here, so subclasses must set it. At its default of zero,
        /// ActualSize and GrabSize are both zero.
        /// </summary>
        protected float Zoom { get; set; }

        internal float ActualSize
        {
            get { return Size*Zoom; }
        }

        protected float GrabSize
        {
            get
            {
                return GrabFactor*ActualSize;
            }
        }

        internal bool Grabbed { get; set; }

        /// <summary>
        /// Tests an inclusive box of side GrabSize centred on Position, with edges widened outward
        /// to whole numbers. For example, position (10.2,10.2) and grab size 3 give a corner at
        /// 8.7, so X and Y from 8 to 12 hit.
        /// </summary>
        public bool HitTest(PointF location)
        {
            float grabSize = GrabSize;
            var cornerPosition = new PointF(Position.X - grabSize * 0.5f, Position.Y - grabSize * 0.5f);
            return location.X >= Math.Floor(cornerPosition.X) && location.X <= Math.Ceiling(cornerPosition.X + grabSize) &&
                   location.Y >= Math.Floor(cornerPosition.Y) && location.Y <= Math.Ceiling(cornerPosition.Y + grabSize);
        }

        /// <summary>
        /// Draws nothing when TemplateSize is empty (both sides zero) or TemplateHidden is set.
        /// Otherwise it draws the quad at alpha 100 and leaves the current layer set to Background.
        /// </summary>
        internal void RenderTemplate(GLRenderingSettings renderingSettings, GLRenderingService2D renderService)
        {
            if (TemplateSize.IsEmpty || TemplateHidden)
            {
                return;
            }

            renderService.SetCurrentLayer(LayerType.Background);
            renderService.RenderOrthoQuad(Position, renderingSettings.TemplateOrientation, TemplateSize,
                Color.FromArgb(100, TemplateColor));
        }
    }
}
