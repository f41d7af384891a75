/*
 * Shows a single image texture through the shader and quad setup of ImageOverlayBase. Assigning a
 * texture also sets the overlay size and requests a refresh, and Destroy releases the texture
 * before the base class cleans up.
 */
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;
using System.Drawing;

namespace OpenGLCanvas2DProps.Overlays
{
    public class ImageOverlay : ImageOverlayBase
    {
        private CountedRef<ManagedTexture> _imageTexture;

        public ImageOverlay(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
        }

        /// <summary>
        /// The overlay counts as active only while an image is assigned.
        /// </summary>
        public override bool Active => ImageTexture != null;

        /// <summary>
        /// The setter disposes the old reference, keeps a Copy of the new one, and sets OverlaySize
        /// one less than the texture size in each direction. For example, a 640×480 texture gives
        /// 639×479, and null gives 0×0.
        /// </summary>
        public CountedRef<ManagedTexture> ImageTexture
        {
            get { return _imageTexture; }
            set
            {
                RemoveImageTextureIfAny();
                if (value != null)
                {
                    _imageTexture = value.Copy();
                    OverlaySize = new Size(ImageTextureWidth - 1, ImageTextureHeight - 1);
                }
                else
                {
                    OverlaySize = new Size(0, 0);
                }
                // Refreshes on every assignment, including null, so removing the image also clears
                // it from the window.
                AutoRefreshWindow();
            }
        }

        private uint ImageTextureId =>  ImageTexture?.Value.Identifier ?? 0;

        private int ImageTextureWidth => ImageTexture?.Value.Width ?? 0;

        private int ImageTextureHeight => ImageTexture?.Value.Height ?? 0;

        private void RemoveImageTextureIfAny()
        {
            if (_imageTexture != null)
            {
                _imageTexture.Dispose();
                _imageTexture = null;
            }
        }

        protected override void RenderImage()
        {
            Shader.SetUniformSampler2D("image", ImageTextureId, 0);
            // Drawn half a unit up and left of TopLeft at one unit per texel, so each texel's
            // center falls on an integer coordinate offset from TopLeft.
            RenderService.RenderTexturedQuad(new PointF(TopLeft.X - 0.5f, TopLeft.Y - 0.5f), new SizeF(ImageTextureWidth, ImageTextureHeight));
        }

        protected override void Destroy()
        {
            RemoveImageTextureIfAny();
            // The texture is released before the base class destroys its own resources.
            base.Destroy();
        }
    }
}
