/*
 * Paints a flat colour over every pixel marked in a mask texture and leaves the rest untouched.
 */
namespace OpenGLCanvas2DProps.Shaders
{
    internal struct PixelMaskShader
    {
        #region ---------- variables -----------------------------------------------------------

        public const string VertexShaderDefinition = @"#version 110
            // varying variables
            varying vec2 texcoord;
            // main function
            void main()
            {
                texcoord = gl_MultiTexCoord0.st;
                gl_Position = ftransform();
            }
            ";

        /// <summary>
        /// Any nonzero red value in the mask counts as marked; a zero discards the fragment, so no
        /// colour or blending reaches it. The colour's alpha is then scaled by 1 - transparency, so
        /// a transparency of 0.25 keeps three quarters of it.
        /// </summary>
        public const string FragmentShaderDefinition = @"#version 110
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
            ";

        public const string MaskUniform = "mask";

        public const string ColorUniform = "color";

        public const string TransparencyUniform = "transparency";

        #endregion
    }
}
