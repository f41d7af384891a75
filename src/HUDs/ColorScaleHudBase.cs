/*
 * Shared base for color-scale overlays. It holds the overlay's own counted reference to the scale
 * texture, a shader for the derived class, the colors, the anchor, offset and relative-position
 * layout state, and up to two titles. A derived class supplies AbsoluteSize. It calls
 * UpdatePosition before drawing, OffsetPositionAndUpdateAnchorSettings after a drag step and
 * RenderTitles after drawing. Destroy releases the texture reference and queues shader disposal on
 * the render-context thread.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace OpenGLCanvas2DProps.HUDs
{
    public abstract class ColorScaleHudBase : GLScreenOverlayBase
    {
        public static readonly float DefaultOffset = 10.0f;
        public static readonly float DefaultRelativePosition = 0.5f;
        public static readonly Font DefaultFontType = new Font("Verdana", 12.0f, FontStyle.Bold);
        public static readonly Color DefaultLabelColor = Color.Gold;
        public static readonly Color DefaultTitleColor = Color.White;
        /// <summary>
        /// This overlay's own copy of the caller's counted reference. It is disposed when replaced
        /// and in Destroy.
        /// </summary>
        private CountedRef<ManagedTexture> _colorScaleTexture;

        protected ColorScaleHudBase(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            // Black at alpha 100, painted behind the titles.
            BackgroundColor = Color.FromArgb(100, 0, 0, 0);
            LabelColor = DefaultLabelColor;
            TitleColor = DefaultTitleColor;
            Offset = DefaultOffset;
            RelativePosition = DefaultRelativePosition;
        }

        public Color BackgroundColor { get; set; }

        public Color LabelColor { get; set; }

        public Color TitleColor { get; set; }

        public float Offset { get; set; }

        public AnchorStyles Anchor { get; set; }

        public float RelativePosition { get; set; }

        /// <summary>
        /// Center of the overlay in canvas pixels, with Y growing downward.
        /// </summary>
        public PointF Position { get; set; }

        protected ManagedShader Shader { get; } = new ManagedShader();

        public CountedRef<ManagedTexture> ColorScaleTexture
        {
            get { return _colorScaleTexture; }
            set
            {
                // The old copy is released first. Assigning null therefore only clears the
                // texture, and assigning a new one never leaks the previous count.
                RemoveColorScaleTextureIfAny();
                if (value != null) _colorScaleTexture = value.Copy();
                AutoRefreshWindow();
            }
        }

        /// <summary>
        /// Both helpers yield 0 when no texture is set, which the derived class treats as nothing
        /// to draw.
        /// </summary>
        protected uint ColorScaleTextureId { get { return ColorScaleTexture?.Value.Identifier ?? 0; } }
        protected int ColorScaleTextureWidth { get { return ColorScaleTexture?.Value.Width ?? 0; } }
        /// <summary>
        /// Texture width minus the two end texels (underflow and overflow). It is -2 when no
        /// texture is set.
        /// </summary>
        protected int NumColors { get { return ColorScaleTextureWidth - 2; } }

        public string TitleFirst { get; set; }
        public string TitleSecond { get; set; }

        protected abstract SizeF AbsoluteSize { get; }

        /// <summary>
        /// A Left flag wins over Right and Top wins over Bottom. A side anchor alone places the
        /// other axis at RelativePosition of the canvas. With no anchor, Position is kept. Example:
        /// 800x600 canvas, 150 px overlay, Offset 10, Right only gives (715, 300); Top|Right gives
        /// (715, 85).
        /// </summary>
        protected void UpdatePosition()
        {
            var posX = Position.X;
            var posY = Position.Y;
            var halfSizeX = AbsoluteSize.Width / 2.0f;
            var halfSizeY = AbsoluteSize.Height / 2.0f;
            if (Anchor.HasFlag(AnchorStyles.Left)) posX = Offset + halfSizeX;
            else if (Anchor.HasFlag(AnchorStyles.Right)) posX = UserInteractive.CanvasSize.Width - Offset - halfSizeX;
            if (Anchor.HasFlag(AnchorStyles.Top)) posY = Offset + halfSizeY;
            else if (Anchor.HasFlag(AnchorStyles.Bottom)) posY = UserInteractive.CanvasSize.Height - Offset - halfSizeY;
            if ((Anchor.HasFlag(AnchorStyles.Left) || Anchor.HasFlag(AnchorStyles.Right)) && !Anchor.HasFlag(AnchorStyles.Top) && !Anchor.HasFlag(AnchorStyles.Bottom))
            {
                posY = UserInteractive.CanvasSize.Height * RelativePosition;
            }
            else if ((Anchor.HasFlag(AnchorStyles.Top) || Anchor.HasFlag(AnchorStyles.Bottom)) && !Anchor.HasFlag(AnchorStyles.Left) && !Anchor.HasFlag(AnchorStyles.Right))
            {
                posX = UserInteractive.CanvasSize.Width * RelativePosition;
            }
            Position = new PointF(posX, posY);
        }

        /// <summary>
        /// The off values measure how far the overlay reaches into or past the Offset margin on
        /// each side, with a positive value meaning too close. Example: canvas width 800, size 150,
        /// Offset 10, X = 80 gives offLeft = 5 and offRight = -635, so X snaps to 85 and Left is
        /// set.
        /// </summary>
        protected void OffsetPositionAndUpdateAnchorSettings()
        {
            var halfSizeX = AbsoluteSize.Width / 2.0f;
            var halfSizeY = AbsoluteSize.Height / 2.0f;
            var offLeft = halfSizeX + Offset - Position.X;
            var offRight = Position.X + halfSizeX + Offset - UserInteractive.CanvasSize.Width;
            var offTop = halfSizeY + Offset - Position.Y;
            var offBottom = Position.Y + halfSizeY + Offset - UserInteractive.CanvasSize.Height;
            // Cleared first, so an overlay dropped away from every margin keeps no anchor, and
            // UpdatePosition then leaves its Position alone.
            Anchor = AnchorStyles.None;
            // When both margins are reached on one axis, the overlay fills that axis, so neither
            // side anchor is set.
            if (offLeft >= 0.0f && offRight < 0.0f)
            { // suggest left anchoring
                Position = new PointF(Position.X + offLeft, Position.Y);
                Anchor |= AnchorStyles.Left;
                RelativePosition = Position.Y / UserInteractive.CanvasSize.Height;
            }
            else if (offRight >= 0.0f && offLeft < 0.0f)
            { // suggest right anchoring
                Position = new PointF(Position.X - offRight, Position.Y);
                Anchor |= AnchorStyles.Right;
                RelativePosition = Position.Y / UserInteractive.CanvasSize.Height;
            }
            if (offTop >= 0.0f && offBottom < 0.0f)
            { // suggest top anchoring
                Position = new PointF(Position.X, Position.Y + offTop);
                Anchor |= AnchorStyles.Top;
                // In a corner this overwrites the ratio set above. That is harmless, because
                // UpdatePosition ignores RelativePosition when both axes are anchored.
                RelativePosition = Position.X / UserInteractive.CanvasSize.Width;
            }
            else if (offBottom >= 0.0f && offTop < 0.0f)
            { // suggest bottom anchoring
                Position = new PointF(Position.X, Position.Y - offBottom);
                Anchor |= AnchorStyles.Bottom;
                RelativePosition = Position.X / UserInteractive.CanvasSize.Width;
            }
        }

        protected void RenderTitles(bool firstAboveSecond)
        {
            if (string.IsNullOrEmpty(TitleFirst)) return;
            var absSize = AbsoluteSize;
            // Titles go above the overlay only if the space over its top edge is at least twice
            // the first title's height. Otherwise they go below.
            var isAbove = (Position.Y - absSize.Height * 0.5f) >= (RenderService.GetTextSize(DefaultFontType, TitleFirst).Height * 2.0f);
            if (firstAboveSecond)
            {
                var sizeFirst = RenderService.GetTextSize(DefaultFontType, TitleFirst);
                var sizeSecond = string.IsNullOrEmpty(TitleSecond) ? new SizeF() : RenderService.GetTextSize(DefaultFontType, TitleSecond);
                var firstTitlePos = new PointF(Position.X, isAbove ? Position.Y - absSize.Height * 0.5f - sizeFirst.Height * 0.5f : Position.Y + absSize.Height * 0.5f + sizeFirst.Height * 0.5f);
                var secondTitlePos = new PointF();
                if (!sizeSecond.IsEmpty)
                {
                    // Above the overlay, the first title is pushed up by the second's height so
                    // that the second sits next to the overlay. Below it, the first is placed next
                    // to the overlay and the second after it.
                    if (isAbove) firstTitlePos -= new SizeF(0.0f, sizeSecond.Height);
                    secondTitlePos = new PointF(Position.X, isAbove ? Position.Y - absSize.Height * 0.5f - sizeSecond.Height * 0.5f : Position.Y + absSize.Height * 0.5f + sizeFirst.Height + sizeSecond.Height * 0.5f);
                }
                var quadPos = secondTitlePos.IsEmpty ? firstTitlePos : new PointF((firstTitlePos.X + secondTitlePos.X) * 0.5f, (firstTitlePos.Y + secondTitlePos.Y) * 0.5f);
                var quadSize = new SizeF(Math.Max(sizeFirst.Width, sizeSecond.Width), sizeFirst.Height + sizeSecond.Height);
                RenderService.RenderOrthoQuad(quadPos, quadSize, BackgroundColor);
                RenderService.RenderCenteredHudText(DefaultFontType, TitleFirst, firstTitlePos, TitleColor, sizeFirst);
                if (!sizeSecond.IsEmpty) RenderService.RenderCenteredHudText(DefaultFontType, TitleSecond, secondTitlePos, TitleColor, sizeSecond);
            }
            else
            {
                var titleStr = TitleFirst;
                // The single-line mode joins both titles with a space and draws one background
                // box.
                if (!string.IsNullOrEmpty(TitleSecond)) titleStr += " " + TitleSecond;
                var titleSize = RenderService.GetTextSize(DefaultFontType, titleStr);
                var titlePos = new PointF(Position.X, isAbove ? Position.Y - absSize.Height * 0.5f - titleSize.Height * 0.5f : Position.Y + absSize.Height * 0.5f + titleSize.Height * 0.5f);
                RenderService.RenderOrthoQuad(titlePos, titleSize, BackgroundColor);
                RenderService.RenderCenteredHudText(DefaultFontType, titleStr, titlePos, TitleColor, titleSize);
            }
        }

        private void RemoveColorScaleTextureIfAny()
        {
            if (_colorScaleTexture != null)
            {
                _colorScaleTexture.Dispose();
                // Nulled after disposal so that later calls do nothing.
                _colorScaleTexture = null;
            }
        }

        protected override void Destroy()
        {
            RemoveColorScaleTextureIfAny();
            UserInteractive.RunOnRCThread(new Action(() =>
            {
                Shader.Dispose();
            }));
        }
    }
}
