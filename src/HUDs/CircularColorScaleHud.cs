/*
 * Draws a round color-scale overlay whose fragment shader colors each pixel by its angle around
 * the center, with an underflow disc in the middle and a dark ring for angle labels around the
 * edge. The constructor compiles the shader once. Each render first lets the base class place the
 * disc from its anchor, then draws the shader-filled square, the four labels and the titles. While
 * the left button holds the shared MovementLock, mouse moves drag the disc, and each move snaps it
 * to the nearby edges again.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace OpenGLCanvas2DProps.HUDs
{
    public class CircularColorScaleHud : ColorScaleHudBase
    {
        public static readonly float DefaultRelativeSize = 0.25f;
        public static readonly AnchorStyles DefaultAnchor = AnchorStyles.Top | AnchorStyles.Right;
        private PointF _lastPoint;

        public CircularColorScaleHud(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            // The shader is compiled inside an action given to RunOnRCThread. With b =
            // relativeBgrSize and d = the distance from the quad center in texture units, pixels
            // with d < (0.5-b)/2 take texel 0 (underflow), pixels with d < 0.5-b take their
            // angle's color, pixels with d < 0.5 form the half-transparent black ring, and the
            // rest are discarded.
            UserInteractive.RunOnRCThread(new Action(() =>
            {
                // The angle maps as (atan(-y,x)/PI+1)/2: the right side gives 0.5, the top 0.75,
                // the bottom 0.25, and the seam is at the left. With numColors = n > 0,
                // value*(n-2)/n + 1/n squeezes it into [1/n, (n-1)/n], which keeps the first and
                // last texels out of the ring. For n = 10, 0.5 stays 0.5 and 0.0001 becomes about
                // 0.1.
                Shader.RecompileShader(
            @"#version 110
            // varying variables
            varying vec2 texcoord;
            // main function
            void main()
            {
                texcoord = gl_MultiTexCoord0.st;
                gl_Position = ftransform();
            }
            ",
            @"#version 110
            #define M_PI 3.1415926535897932384626433832795
            // varying variables
            varying vec2 texcoord;
            // uniform variables
            uniform sampler1D colorScale;
            uniform int numColors;
            uniform float relativeBgrSize;
            uniform float transparency;
            // main function
            void main()
            {
                // compute distance of the pixel from center of scale and its associated direction vector
                vec2 directionVec = texcoord - 0.5;
                float distanceFromCenter = length(directionVec);
                // determine color of the pixel according to these values
                vec4 color;
                if (distanceFromCenter < (0.5 - relativeBgrSize) / 2.0)
                { // pixel is part of the color scale - underflow color
                    color = texture1D(colorScale, 0.0);
                    color.a = 1.0;
                }
                else if (distanceFromCenter < (0.5 - relativeBgrSize))
                { // pixel is part of the color scale - normal color
                    // convert direction vector to a normalized float value
                    float value = clamp(((atan(-directionVec.y, directionVec.x) / M_PI + 1.0) / 2.0), 0.0001, 0.9999);
                    if (numColors > 0)
                    { // apply value offset and scale to fit the value onto a 1D color scale
                        float offset = 1.0 / float(numColors);
                        float scale = float(numColors - 2) / float(numColors);
                        value = (value * scale) + offset;
                    }
                    // retrieve color from 1D texture and force its opacity
                    color = texture1D(colorScale, value);
                    color.a = 1.0;
                }
                else if (distanceFromCenter < 0.5)
                { // pixel is part of the background
                    color = vec4(0.0, 0.0, 0.0, 0.5);
                }
                else
                { // pixel is not a part of the color scale
                    discard;
                }
                // apply transparency and write resulting color
                color.a = color.a * (1.0 - transparency);
                gl_FragColor = color;
            }
            ");
            }));
            RelativeSize = DefaultRelativeSize;
            Anchor = DefaultAnchor;
        }

        /// <summary>
        /// Diameter as a fraction of the smaller canvas dimension, read on every AbsoluteSize call.
        /// </summary>
        public float RelativeSize { get; set; }

        /// <summary>
        /// Ring thickness in pixels, taken as the rendered width of "PI" so the widest base label
        /// fits inside the ring.
        /// </summary>
        public float BackgroundSize { get { return RenderService.GetTextSize(DefaultFontType, "PI").Width; } }

        public bool LabelsAsPi { get; set; }

        /// <summary>
        /// The left label is the scale maximum, and the top and bottom labels are this string over
        /// 2 and its negative over 2.
        /// </summary>
        public string LabelMaxStr { get { return LabelsAsPi ? "PI" : "1"; } }

        protected override SizeF AbsoluteSize
        {
            get
            {
                // Example: an 800x600 canvas with RelativeSize 0.25 gives a 150x150 square.
                var size = Math.Min(UserInteractive.CanvasSize.Width, UserInteractive.CanvasSize.Height) * RelativeSize;
                return new SizeF(size, size);
            }
        }

        private void RenderScale()
        {
            var absSize = AbsoluteSize.Width;
            var halfSize = absSize / 2.0f;
            var bgrSize = BackgroundSize;
            // render scale and its background
            Shader.ActivateShader();
            Shader.SetUniformInt("numColors", ColorScaleTextureWidth);
            Shader.SetUniformFloat("transparency", Transparency);
            Shader.SetUniformSampler1D("colorScale", ColorScaleTextureId, 1);
            // Turns the pixel ring width into texture units: a 30 px ring on a 150 px disc gives
            // 0.2, so the color band ends at radius 0.3.
            Shader.SetUniformFloat("relativeBgrSize", bgrSize / absSize);
            // Position is the disc center, so the quad starts half a size up and left of it.
            RenderService.RenderTexturedQuad(Position - new SizeF(halfSize, halfSize), new SizeF(absSize, absSize));
            Shader.DeactivateShader();
        }

        private void RenderLabels()
        {
            var absSize = AbsoluteSize.Width;
            var halfSize = absSize / 2.0f;
            // Each label is centered midway across the ring, halfSize - halfBgrSize from the
            // center. Screen Y grows downward, so the top label subtracts.
            var halfBgrSize = BackgroundSize / 2.0f;
            // top side
            RenderService.RenderCenteredHudText(DefaultFontType, LabelMaxStr + "/2",
                new PointF(Position.X, Position.Y - halfSize + halfBgrSize), LabelColor, RenderService.GetTextSize(DefaultFontType, LabelMaxStr + "/2"));
            // right side
            RenderService.RenderCenteredHudText(DefaultFontType, "0", new PointF(Position.X + halfSize - halfBgrSize, Position.Y),
                LabelColor, RenderService.GetTextSize(DefaultFontType, "0"));
            // left side
            RenderService.RenderCenteredHudText(DefaultFontType, LabelMaxStr, new PointF(Position.X - halfSize + halfBgrSize, Position.Y),
                LabelColor, RenderService.GetTextSize(DefaultFontType, LabelMaxStr));
            // bottom side
            RenderService.RenderCenteredHudText(DefaultFontType, "-" + LabelMaxStr + "/2",
                new PointF(Position.X, Position.Y + halfSize - halfBgrSize), LabelColor, RenderService.GetTextSize(DefaultFontType, "-" + LabelMaxStr + "/2"));
        }

        protected override void DoRender()
        {
            // Without a texture nothing is drawn, not even the labels or titles.
            if (ColorScaleTexture == null) return;
            // update position
            UpdatePosition();
            // render scale and labels
            RenderScale();
            RenderLabels();
            RenderTitles(true);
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
                // Remembered so that later moves shift the disc by the pointer delta, not to the
                // pointer itself.
                _lastPoint = e.Location;
                UserInteractive.MovementLock = this;
            }
        }

        protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
        {
            // ignore mouse move event if this overlay is not currently on focus
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;
            // The hand cursor shows while dragging, or while hovering when no other overlay holds
            // the lock.
            if (UserInteractive.MovementLock == this || HitTest(e.Location)) this.SetCursor(Cursors.Hand);
            // move overlay if its movement is locked by this overlay instance
            if (UserInteractive.MovementLock == this)
            {
                // The pointer is clamped with the same Offset margin that anchoring uses.
                var clampedPoint = ClampPointCoordsToWindow(e.Location, Offset);
                // Skips the move and refresh when the clamped pointer has not moved.
                if (Math.Abs(_lastPoint.X - clampedPoint.X) < Double.Epsilon && Math.Abs(_lastPoint.Y - clampedPoint.Y) < Double.Epsilon) return;
                Position -= new SizeF(_lastPoint.X - clampedPoint.X, _lastPoint.Y - clampedPoint.Y);
                _lastPoint = clampedPoint;
                // After every step the disc is snapped to any edge within Offset, and Anchor and
                // RelativePosition are recomputed.
                OffsetPositionAndUpdateAnchorSettings();
                UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
        {
            // release overlay's movement lock, if set on this overlay instance
            if (UserInteractive.MovementLock == this) UserInteractive.MovementLock = null;
        }

        private bool HitTest(PointF location)
        {
            var halfSize = AbsoluteSize.Width / 2.0f;
            var distance = (float)Math.Sqrt(Math.Pow(Position.X - location.X, 2.0) + Math.Pow(Position.Y - location.Y, 2.0));
            // Circular test against the drawn radius. A point exactly on the rim counts as a hit.
            return halfSize >= distance;
        }
    }
}
