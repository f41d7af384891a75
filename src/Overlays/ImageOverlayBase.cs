/*
 * Base for overlays that draw an image through a GLSL 1.10 shader which can invert colors, mark
 * clippings, map luminance through a 1D lookup texture and apply transparency. Shader compilation
 * and every uniform change from a property are queued through RunOnRCThread. DoRender sets
 * transparency and the lookup sampler each frame and wraps the subclass's RenderImage between
 * ActivateShader and DeactivateShader. The toggle properties skip unchanged values, push the new
 * uniform and refresh only while Active, and the I, C and P keys without Control flip them and
 * raise PropertyChanged.
 */
using System;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Base image overlay class that provides basic shader program for image pixel colorspace transformation:
    ///     * invert
    ///     * transparency
    ///     * clippings
    ///     * pseudo colors
    /// </summary>
    public abstract class ImageOverlayBase : GLSceneOverlayBase
    {
        /// <summary>
        /// Cached flags mirror the shader uniforms, so the getters need no GL access and the
        /// setters can skip unchanged values.
        /// </summary>
        private bool _inverted;
        private bool _clippings;
        private bool _pseudoColors;

        /// <summary>
        /// Holds the result of Copy on the assigned reference; this overlay disposes that held
        /// reference when it is replaced or destroyed, apart from the caller's own reference.
        /// </summary>
        private CountedRef<ManagedTexture> _pseudoColorsTexture = null;

        /// <summary>
        /// Returns true if overlay is active, otherwise false
        /// </summary>
        public abstract bool Active { get; }

        /// <summary>
        /// The constructor, setters and Destroy queue their work on this shader through
        /// RunOnRCThread, while DoRender calls it directly.
        /// </summary>
        protected ManagedShader Shader { get; } = new ManagedShader();

        protected ImageOverlayBase(IUserInteractive userInteraction, bool autoRefresh) 
            : base(userInteraction, autoRefresh)
        {
            // shader tools!
            UserInteractive.RunOnRCThread(() =>
            {
                // Fragment steps, in order: discard texcoords outside 0..1, compute Rec. 601 luma
                // from the sampled color, optionally replace the color by the 1D lookup at that
                // luma, optionally invert, then mark clippings, and finally scale alpha by 1 -
                // transparency. Luma of exactly 1.0 becomes red; luma below 0.2 is mixed toward
                // blue with key luma*5, so luma 0.1 gives key 0.5, half blue. Clippings use the
                // luma of the original image, taken before mapping or inversion.
                Shader.RecompileShader(
                // vertex shader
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
                // fragment shader
    @"#version 110
            // varying variables
            varying vec2 texcoord;
            // uniform variables
            uniform sampler2D image;
            uniform sampler1D pseudoColors;
            uniform bool invert;
            uniform bool clippings;
            uniform bool mapPseudoColors;
            uniform float transparency;
            // main function
	        void main()
	        {
                if (texcoord.x < 0.0 || texcoord.x > 1.0 || texcoord.y < 0.0 || texcoord.y > 1.0)
                { // discard fragments not covered by the loaded texture
                  discard;
                }

                vec4 color = texture2D(image, texcoord);
                float luma = 0.299 * color.x + 0.587 * color.y + 0.114 * color.z;
                
                if (mapPseudoColors)
                { // map pseudo colors
                    color = texture1D(pseudoColors, luma);
                }
                
                if (invert)
                { // invert color
                    color.xyz = 1.0 - color.xyz;
                }
                
                if (clippings && luma == 1.0)
                { // detect highlight clippings with a hard threshold and replace color
                    color.xyz = vec3(1.0, 0.0, 0.0);
                }
                else if (clippings && luma < 0.2)
                { // detect shadow clippings with a soft threshold and mix color
                    float key = luma * 5.0;
                    color.xyz = mix(vec3(0.0, 0.0, 1.0), color.xyz, key);
                }

                // apply transparency and write resulting color
                color.a = color.a * (1.0 - transparency);
                gl_FragColor = color;
	        }
            ");
            });
        }

        #region Properties

        /// <summary>
        /// Gets or sets if the colors of rendered image should be inverted.
        /// </summary>
        public bool Inverted
        {
            get
            {
                return _inverted;
            }
            set
            {
                // Same order in all three toggles: return if unchanged, store the flag, queue the
                // uniform update, then refresh only while the overlay is Active.
                if (_inverted == value)
                    return;

                _inverted = value;
                UserInteractive.RunOnRCThread(() => Shader.SetUniformBool("invert", value));

                if (Active)
                    AutoRefreshWindow();
            }
        }

        /// <summary>
        /// Gets or sets if overlay highlights clippings, where over exposed pixels replace with red colors and
        /// underexposed pixels are mixed with blue colors.
        /// </summary>
        public bool Clippings
        {
            get
            {
                return _clippings;
            }
            set
            {
                if (_clippings == value)
                    return;

                _clippings = value;
                UserInteractive.RunOnRCThread(() => Shader.SetUniformBool("clippings", value));

                if (Active)
                    AutoRefreshWindow();
            }
        }

        /// <summary>
        /// Gets or sets if overlay maps grayscale image intensities to pseduo colors.
        /// </summary>
        public bool PseudoColors
        {
            get
            {
                return _pseudoColors;
            }
            set
            {
                if (_pseudoColors == value)
                    return;

                _pseudoColors = value;
                // Only switches the shader to the lookup path; the lookup texture is bound in
                // DoRender.
                UserInteractive.RunOnRCThread(() => Shader.SetUniformBool("mapPseudoColors", value));

                if (Active)
                    AutoRefreshWindow();
            }
        }

        /// <summary>
        /// Gets or sets reference for color look-up table. Make sure you manually own your reference,
        /// thanks :)
        /// </summary>
        public CountedRef<ManagedTexture> PseudoColorsTexture
        {
            get { return _pseudoColorsTexture; }
            set
            {
                // The held reference is released before a new copy is taken, so assigning null
                // just clears it. A refresh follows only when PseudoColors is on, since otherwise
                // the table is not sampled.
                RemovePseudoColorsTextureIfAny();

                if (value != null)
                {
                    _pseudoColorsTexture = value.Copy();
                }

                if (PseudoColors)
                    AutoRefreshWindow();
            }
        }
        /// <summary>
        /// Identifier handed to the pseudoColors sampler, 0 when no table is assigned.
        /// </summary>
        private uint PseudoColorsTextureId => PseudoColorsTexture?.Value.Identifier ?? 0;

        private void RemovePseudoColorsTextureIfAny()
        {
            if (_pseudoColorsTexture != null)
            {
                _pseudoColorsTexture.Dispose();
                _pseudoColorsTexture = null;
            }
        }
        #endregion

        #region Abstract implementation

        protected abstract void RenderImage();
        #endregion

        #region Overrides

        /// <summary>
        /// Rendering implementation to inherit.
        /// </summary>
        protected override void DoRender()
        {
            // An inactive overlay draws nothing; transparency and the lookup sampler on texture
            // unit 1 are set after activation on every frame.
            if (!Active)
                return;

            Shader.ActivateShader();
            Shader.SetUniformFloat("transparency", Transparency);
            Shader.SetUniformSampler1D("pseudoColors", PseudoColorsTextureId, 1);
            RenderImage();
            Shader.DeactivateShader();
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys with Control held are ignored; P toggles only while a lookup table is assigned,
            // so the keyboard cannot turn pseudo colors on without one.
            if (!e.Control && e.KeyCode == Keys.I)
            {
                Inverted = !Inverted;
                OnPropertyChanged();
            }
            else if (!e.Control && e.KeyCode == Keys.C)
            {
                Clippings = !Clippings;
                OnPropertyChanged();
            }
            else if (!e.Control && e.KeyCode == Keys.P)
            {
                if (PseudoColorsTexture != null)
                {
                    PseudoColors = !PseudoColors;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Releases all overlay resources manually.
        /// </summary>
        protected override void Destroy()
        {
            // The texture reference is disposed on the calling thread, while disposal of the
            // shader is queued to the rendering context thread.
            RemovePseudoColorsTextureIfAny();

            UserInteractive.RunOnRCThread(() =>
            {
                Shader.Dispose();
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when one of image settings has changed the values.
        /// </summary>
        public event EventHandler PropertyChanged;
        private void OnPropertyChanged()
        { // to ensure event handlers are safe for call
            PropertyChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
