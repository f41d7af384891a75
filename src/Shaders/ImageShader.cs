/*
 * Displays a texture with optional pseudo-colouring, inversion and clipping marks. Fragments whose
 * texture coordinates fall outside 0..1 are discarded, so only the image area is drawn. Brightness
 * is taken as luma from the RGB weights 0.299, 0.587 and 0.114. Luma drives both the pseudo-colour
 * lookup and the clipping checks.
 */
namespace OpenGLCanvas2DProps.Shaders
{
    /// <summary>
    /// Luma is computed from the original texel, before pseudo-colouring or inversion, so clipping
    /// marks follow the source image. A luma of exactly 1 turns the pixel red. Below 0.2 the pixel
    /// is blended toward blue: fully blue at 0 and half blue at 0.1, since the mix key is luma
    /// times 5. These marks are applied after inversion, so they are not themselves inverted.
    /// </summary>
    internal struct ImageShader
    {
        #region ---------- variables -----------------------------------------------------------

        // definition of shared vertex shader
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

        // definition of shared fragment shader
        public const string FragmentShaderDefinition = @"#version 110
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
            ";

        // image uniform id
        public const string ImageUniform = "image";

        // pseudo colors uniform id
        public const string PseudoColorsUniform = "pseudoColors";

        // inverted colors id
        public const string InvertUniform = "invert";

        // clippings id
        public const string ClippingsUniform = "clippings";

        // map pseudo colors id
        public const string MapPseudoColorsUniform = "mapPseudoColors";

        // transparency uniform id
        public const string TransparencyUniform = "transparency";
            
        #endregion
    }
}
