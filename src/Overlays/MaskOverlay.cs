/*
 * Tints the pixels where a mask texture's red channel is nonzero with one color, faded by the
 * overlay's transparency. The Color setter pushes the color uniform on the RC thread. The
 * MaskTexture setter releases any held texture and keeps its own counted copy of the new one.
 * DoRender binds the shader and draws a quad the size of the texture.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    public class MaskOverlay : GLSceneOverlayBase
    {
        public static readonly Color DefaultColor = Color.Red;

        private Color _color;
        /// <summary>
        /// The overlay owns this reference, made with Copy and released by RemoveMaskTextureIfAny.
        /// </summary>
        private CountedRef<ManagedTexture> _maskTexture;

        private readonly ManagedShader _shader = new ManagedShader();

        public Color Color
        {
            get { return _color; }
            set
            {
                // An unchanged color neither touches the shader nor triggers a refresh.
                if (_color == value)
                {
                    return;
                }
                _color = value;
                UserInteractive.RunOnRCThread(() =>
                {
                    // Channels are scaled to 0 to 1; for example, red (255, 0, 0, 255) becomes (1,
                    // 0, 0, 1).
                    _shader.SetUniformVector4f("color", value.R / 255.0f, value.G / 255.0f, value.B / 255.0f, value.A / 255.0f);
                });
                if (MaskTexture != null)
                {
                    AutoRefreshWindow();
                }
            }
        }
        public CountedRef<ManagedTexture> MaskTexture
        {
            get { return _maskTexture; }
            set
            {
                // Any previous reference is released first, so assigning null just drops the mask.
                RemoveMaskTextureIfAny();
                if (value != null)
                {
                    _maskTexture = value.Copy();
                }
                AutoRefreshWindow();
            }
        }
        /// <summary>
        /// These return 0 without a texture, which gives a zero-sized quad.
        /// </summary>
        private uint MaskTextureId => MaskTexture?.Value.Identifier ?? 0;
        private int MaskTextureWidth => MaskTexture?.Value.Width ?? 0;
        private int MaskTextureHeight => MaskTexture?.Value.Height ?? 0;

        public MaskOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
          // Shader initializer
            UserInteractive.RunOnRCThread(() =>
            {
                // The fragment stage discards texels whose mask red is 0 and scales alpha by 1 −
                // transparency; for example, transparency 0.25 turns alpha 1 into 0.75.
                _shader.RecompileShader(@"#version 110
            // varying variables
            varying vec2 texcoord;
            // main function
            void main()
            {
                texcoord = gl_MultiTexCoord0.st;
                gl_Position = ftransform();
            }
            ", @"#version 110
            // varying variables
            varying vec2 texcoord;
            // uniform variables
            uniform sampler2D mask;
            uniform vec4 color;
            uniform float transparency;
            // main function
            void main()
            {
                float flag = texture2D(mask, texcoord).r;
                // filter out unaffected pixels
                if (flag == 0.0)
                {
                    discard;
                }
                // write resulting color and apply transparency
                gl_FragColor = color;
                gl_FragColor.a = gl_FragColor.a * (1.0 - transparency);
            }
            ");
            });

            // Set through the property so the color uniform is written.
            Color = DefaultColor;
        }

        private void RemoveMaskTextureIfAny()
        {
            if (_maskTexture != null)
            {
                _maskTexture.Dispose();
                _maskTexture = null;
            }
        }

        protected override void DoRender()
        {
            _shader.ActivateShader();
            _shader.SetUniformFloat("transparency", Transparency);
            _shader.SetUniformSampler2D("mask", MaskTextureId, 0);
            // The quad's size is the mask's width and height.
            RenderService.RenderTexturedQuad(new PointF(-0.5f, -0.5f), new SizeF(MaskTextureWidth, MaskTextureHeight));
            _shader.DeactivateShader();
        }

        protected override void Destroy()
        {
            // The texture reference is released directly, while the shader is disposed on the RC
            // thread.
            RemoveMaskTextureIfAny();
            UserInteractive.RunOnRCThread(() =>
            {
                _shader.Dispose();
            });
        }
    }
}
