/*
 * Stand-in for the canvas library's render services: each shape is drawn with one or two GDI+
 * calls on the Graphics the canvas is painting, with alpha scaled by 1 - Transparency. Textured and
 * value-mapped shapes are grey placeholders of the right place and size; stencil calls draw nothing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DLib
{
    public abstract class GLRenderingServiceBase
    {
        private static readonly Graphics MeasuringGraphics = Graphics.FromImage(new Bitmap(1, 1));

        /// <summary>
        /// Size of the text in screen pixels.
        /// </summary>
        public SizeF GetTextSize(Font font, string text)
        {
            return MeasuringGraphics.MeasureString(text, font);
        }
    }

    public class GLRenderingService2D : GLRenderingServiceBase
    {
        private static readonly Color TextBackgroundColor = Color.FromArgb(100, 0, 0, 0);
        private static readonly Color PlaceholderColor = Color.Gray;

        private Graphics _graphics;
        private float _pixelSize = 1f;
        private LayerType _layer;

        public float Transparency { get; set; }

        public float ZIndex => (float)_layer;

        public void SetCurrentLayer(LayerType layer) => _layer = layer;

        /// <summary>
        /// Starts painting overlays whose coordinates have pixelSize units per screen pixel.
        /// </summary>
        internal void BeginPass(Graphics graphics, float pixelSize)
        {
            _graphics = graphics;
            _pixelSize = pixelSize;
            graphics.ResetTransform();
            graphics.ScaleTransform(1f / pixelSize, 1f / pixelSize);
        }

        #region Text

        /// <summary>
        /// Top-left corner, in scene units, of a text centred on the point.
        /// </summary>
        public PointF PositionTextWithPointAsCenter(GLRenderingSettings renderingSettings, PointF point, SizeF textSize)
        {
            float zoom = renderingSettings.ZoomFactor;
            return new PointF(point.X - textSize.Width * zoom * 0.5f, point.Y - textSize.Height * zoom * 0.5f);
        }

        /// <summary>
        /// Top-left corner, in scene units, of a label offset pixels below the point: to its right,
        /// or centred under it.
        /// </summary>
        public PointF PositionTextAsLabelToPoint(GLRenderingSettings renderingSettings, PointF point, SizeF textSize, float offset, bool centered)
        {
            float zoom = renderingSettings.ZoomFactor;
            float x = centered ? point.X - textSize.Width * zoom * 0.5f : point.X + offset * zoom;
            return new PointF(x, point.Y + offset * zoom);
        }

        public void RenderTextWithBackground(Font font, string text, PointF topLeft, Color color, SizeF textSize)
        {
            DrawText(font, text, topLeft, color, TextBackgroundColor, textSize);
        }

        public void RenderCenteredHudText(Font font, string text, PointF center, Color color, SizeF textSize)
        {
            DrawText(font, text, new PointF(center.X - textSize.Width * _pixelSize * 0.5f, center.Y - textSize.Height * _pixelSize * 0.5f), color, Color.Empty, textSize);
        }

        #endregion

        #region Lines

        public void RenderLine(PointF start, PointF end, Color color, float width, bool stipple)
        {
            using (var pen = PixelPen(color, width))
            {
                pen.DashStyle = stipple ? DashStyle.Dash : DashStyle.Solid;
                _graphics.DrawLine(pen, start, end);
            }
        }

        public void RenderVector(PointF origin, PointF vector, Color color, float width, bool bidirectional, float arrowSize = 0f)
        {
            var start = bidirectional ? new PointF(origin.X - vector.X, origin.Y - vector.Y) : origin;
            using (var pen = PixelPen(color, width))
            {
                pen.EndCap = LineCap.ArrowAnchor;
                pen.StartCap = bidirectional ? LineCap.ArrowAnchor : LineCap.Flat;
                _graphics.DrawLine(pen, start, new PointF(origin.X + vector.X, origin.Y + vector.Y));
            }
        }

        public void RenderGradientCross(PointF position, PointF xAxis, PointF yAxis, Color color, float size, float width)
        {
            using (var pen = new Pen(Fade(color), width))
            {
                _graphics.DrawLine(pen, Offset(position, xAxis, -size * 0.5f), Offset(position, xAxis, size * 0.5f));
                _graphics.DrawLine(pen, Offset(position, yAxis, -size * 0.5f), Offset(position, yAxis, size * 0.5f));
            }
        }

        public void RenderDuoColorCrossOutline(PointF position, PointF xAxis, PointF yAxis, Color color, Color invertedColor, float size, float width, float zoom)
        {
            using (var pen = new Pen(Fade(color), zoom))
            {
                _graphics.DrawPolygon(pen, Corners(position, xAxis, yAxis, size, width));
                _graphics.DrawPolygon(pen, Corners(position, xAxis, yAxis, width, size));
            }
        }

        public void RenderLattice(ManagedGenericArrayBuffer vertices, ManagedElementArrayBuffer[] lineIndices, Color[] colors, float[] widths)
        {
            for (int k = 0; k < lineIndices.Length; k++)
            {
                uint[] indices = lineIndices[k].Indices;
                using (var pen = PixelPen(colors[k], widths[k]))
                {
                    for (int i = 0; i + 1 < indices.Length; i += 2)
                    {
                        _graphics.DrawLine(pen, Vertex(vertices.Data, vertices.VertexComponents, indices[i]), Vertex(vertices.Data, vertices.VertexComponents, indices[i + 1]));
                    }
                }
            }
        }

        #endregion

        #region Areas

        public void RenderQuad(PointF first, PointF second, PointF third, PointF fourth, Color color)
        {
            FillPolygon(new[] { first, second, third, fourth }, color);
        }

        public void RenderPolygon(PointF[] points, Color color)
        {
            if (points.Length >= 3) FillPolygon(points, color);
        }

        public void RenderOrthoQuad(PointF center, SizeF size, Color color)
        {
            RenderOrthoQuad(center, new PointF(1, 0), size, color);
        }

        public void RenderOrthoQuad(PointF center, PointF orientation, SizeF size, Color color)
        {
            FillPolygon(Corners(center, orientation, new PointF(-orientation.Y, orientation.X), size.Width, size.Height), color);
        }

        public void RenderOverlappingOrthoQuads(PointF[] centers, PointF orientation, SizeF size, Color color)
        {
            foreach (PointF center in centers) RenderOrthoQuad(center, orientation, size, color);
        }

        public void RenderGradientOrthoQuad(PointF position, PointF xAxis, PointF yAxis, float size, Color color)
        {
            FillPolygon(Corners(position, xAxis, yAxis, size, size), color);
        }

        public void RenderDuoColorOrthoQuadOutline(PointF position, PointF xAxis, PointF yAxis, Color color, Color invertedColor, float size, float zoom)
        {
            using (var pen = new Pen(Fade(color), zoom))
            {
                _graphics.DrawPolygon(pen, Corners(position, xAxis, yAxis, size, size));
            }
        }

        public void RenderGradientArrowTip(PointF position, PointF direction, PointF xAxis, PointF yAxis, Color color, float size, float width)
        {
            FillPolygon(ArrowTip(position, direction, size), color);
        }

        public void RenderDuoColorArrowTipOutline(PointF position, PointF direction, Color color, Color invertedColor, float size, float width, float zoom)
        {
            using (var pen = new Pen(Fade(color), zoom))
            {
                _graphics.DrawPolygon(pen, ArrowTip(position, direction, size));
            }
        }

        /// <summary>
        /// Circles of the given diameter in screen pixels.
        /// </summary>
        public void RenderCircles(PointF[] centers, Color color, float size)
        {
            float diameter = size * _pixelSize;
            using (var brush = new SolidBrush(Fade(color)))
            {
                foreach (PointF center in centers)
                {
                    _graphics.FillEllipse(brush, center.X - diameter * 0.5f, center.Y - diameter * 0.5f, diameter, diameter);
                }
            }
        }

        public void RenderColoredTriangles(float[] positions, Color color, uint[] indices, bool outline)
        {
            for (int i = 0; i + 2 < indices.Length; i += 3)
            {
                PointF[] triangle = { Vertex(positions, 3, indices[i]), Vertex(positions, 3, indices[i + 1]), Vertex(positions, 3, indices[i + 2]) };
                if (!outline)
                {
                    FillPolygon(triangle, color);
                    continue;
                }
                using (var pen = PixelPen(color, 1f))
                {
                    _graphics.DrawPolygon(pen, triangle);
                }
            }
        }

        public void RenderValuedTriangles(float[] positions, float[] values, uint[] indices, int valueAttributeLocation)
        {
            RenderColoredTriangles(positions, PlaceholderColor, indices, false);
        }

        public void RenderTexturedQuad(PointF topLeft, SizeF size)
        {
            using (var brush = new SolidBrush(Fade(PlaceholderColor)))
            {
                _graphics.FillRectangle(brush, topLeft.X, topLeft.Y, size.Width, size.Height);
            }
        }

        public void EnableStencilWrite() { }

        public void RenderOrthoQuadOnStencilOverlap(PointF topLeft, SizeF size, Color color) { }

        #endregion

        #region Helpers

        private Color Fade(Color color)
        {
            return Color.FromArgb((int)(color.A * (1f - Transparency)), color);
        }

        private Pen PixelPen(Color color, float width)
        {
            return new Pen(Fade(color), width * _pixelSize);
        }

        private void FillPolygon(PointF[] points, Color color)
        {
            using (var brush = new SolidBrush(Fade(color)))
            {
                _graphics.FillPolygon(brush, points);
            }
        }

        private void DrawText(Font font, string text, PointF topLeft, Color color, Color background, SizeF textSize)
        {
            GraphicsState state = _graphics.Save();
            _graphics.TranslateTransform(topLeft.X, topLeft.Y);
            _graphics.ScaleTransform(_pixelSize, _pixelSize);
            using (var backgroundBrush = new SolidBrush(Fade(background)))
            using (var textBrush = new SolidBrush(Fade(color)))
            {
                _graphics.FillRectangle(backgroundBrush, new RectangleF(PointF.Empty, textSize));
                _graphics.DrawString(text, font, textBrush, 0f, 0f);
            }
            _graphics.Restore(state);
        }

        private static PointF Offset(PointF point, PointF direction, float length)
        {
            return new PointF(point.X + direction.X * length, point.Y + direction.Y * length);
        }

        private static PointF[] Corners(PointF center, PointF xAxis, PointF yAxis, float width, float height)
        {
            PointF Corner(float sx, float sy) => Offset(Offset(center, xAxis, sx * width * 0.5f), yAxis, sy * height * 0.5f);
            return new[] { Corner(-1, -1), Corner(1, -1), Corner(1, 1), Corner(-1, 1) };
        }

        private static PointF[] ArrowTip(PointF tip, PointF direction, float size)
        {
            float length = (float)System.Math.Sqrt(direction.X * direction.X + direction.Y * direction.Y);
            var unit = length > 0f ? new PointF(direction.X / length, direction.Y / length) : new PointF(1, 0);
            PointF baseCenter = Offset(tip, unit, -size);
            var normal = new PointF(-unit.Y, unit.X);
            return new[] { tip, Offset(baseCenter, normal, size * 0.5f), Offset(baseCenter, normal, -size * 0.5f) };
        }

        private static PointF Vertex(float[] data, int components, uint index)
        {
            return new PointF(data[index * components], data[index * components + 1]);
        }

        #endregion
    }
}
