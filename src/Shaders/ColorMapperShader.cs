/*
 * Maps a value per vertex, or per texel of a float texture, onto a 1D colour table. The vertex
 * shader either passes the value on for plain interpolation or, with circularMapping, turns it
 * into an angle across minValue..maxValue and passes the unit vector instead, so values
 * interpolate around a circle. The fragment shader recovers the value, normalises it to 0..1 and
 * squeezes it by the colour count: with numColors 10, 0..1 becomes 0.1..0.9. ValuedPolygon feeds
 * this shader through the value attribute and the min, max and circular uniforms.
 */
namespace OpenGLCanvas2DProps.Shaders
{
    /// <summary>
    /// Circular example with minValue 0 and maxValue 360: vertex values 350 and 10 become angles of
    /// about 0.94π and -0.94π. Halfway between them the averaged vector points near ±π, so the
    /// fragment recovers a value near 360 or 0 rather than 180. Where opposite values average to a
    /// vector shorter than 0.5, the fragment falls back to minValue. With readValuesFromFloatArray
    /// set, the red channel of floatArray at the texture coordinate replaces the vertex value.
    /// forceOpacity sets alpha to 1 before transparency scales it.
    /// </summary>
    internal struct ColorMapperShader
    {
        #region ---------- variables -----------------------------------------------------------

        // definition of legacy no-brainer vertex shader
        public const string VertexShaderDefinition = @"#version 110
            #define M_PI 3.1415926535897932384626433832795
            // attribute variables
            attribute float valueAttrib;
            // varying variables
            varying float valueVar;
            varying vec2 valueVec;
            varying vec2 texcoord;
            // uniform variables
            uniform float minValue;
            uniform float maxValue;
            uniform bool circularMapping;
            // main function
            void main()
            {
                if (circularMapping)
                { // forward float values as vectors
                    float valueRadians = (((valueAttrib - minValue) / (maxValue - minValue)) * 2.0 - 1.0) * M_PI;
                    valueVec = vec2(cos(valueRadians), sin(valueRadians));
                }
                else
                { // forward float values as they are
                    valueVar = valueAttrib;
                }
                // forward texture coordinates and write vertex position
                texcoord = gl_MultiTexCoord0.st;
                gl_Position = ftransform();
            }
            ";

        // definition of legacy no-brainer fragment shader
        public const string FragmentShaderDefinition = @"#version 110
            #define M_PI 3.1415926535897932384626433832795
            // varying variables
            varying float valueVar;
            varying vec2 valueVec;
            varying vec2 texcoord;
            // uniform variables
            uniform sampler1D colorScale;
            uniform sampler2D floatArray;
            uniform int numColors;
            uniform float minValue;
            uniform float maxValue;
            uniform float transparency;
            uniform bool forceOpacity;
            uniform bool readValuesFromFloatArray;
            uniform bool circularMapping;
            // main function
            void main()
            {
                float value;
                if (circularMapping)
                { // restore float value from passed vector
                    if (length(valueVec) < 0.5)
                    { // vector too small - underflow
                        value = minValue;
                    }
                    else
                    {
                        value = clamp(((atan(valueVec.y, valueVec.x) / M_PI + 1.0) / 2.0), 0.0001, 0.9999) * (maxValue - minValue) + minValue;
                    }
                }
                else
                { // read float value from passed varying
                    value = valueVar;
                }
                if (readValuesFromFloatArray)
                { // read values from float array instead of using the ones passed as attributes
                    value = texture2D(floatArray, texcoord).r;
                }
                // normalize incoming value
                value = (value - minValue) / (maxValue - minValue);
                // compute and apply value offset and scale
                if (numColors > 0)
                { // possible division by zero ahead
                    float offset = 1.0 / float(numColors);
                    float scale = float(numColors - 2) / float(numColors);
                    value = (value * scale) + offset;
                }
                // map color to color scale
                vec4 mappedColor = texture1D(colorScale, value);
                if (forceOpacity)
                { // force opacity if needed
                    mappedColor.a = 1.0;
                }
                // apply transparency and write mapped color
                mappedColor.a = mappedColor.a * (1.0 - transparency);
                gl_FragColor = mappedColor;
            }
            ";

        // uniform of the color scale
        public const string ColorScaleUniform = "colorScale";

        // uniform of a float array
        public const string FloatArrayUniform = "floatArray";

        // number of colors
        public const string NumColorsUniform = "numColors";

        // min value used for normalization
        public const string MinValueUniform = "minValue";

        // max value used for normalization
        public const string MaxValueUniform = "maxValue";

        // transparency uniform id
        public const string TransparencyUniform = "transparency";

        // forced opacity
        public const string ForceOpacityUniform = "forceOpacity";

        // read colors from float array
        public const string ReadValuesFromFloatArrayUniform = "readValuesFromFloatArray";

        // circular mapping enabled
        public const string CircularMappingUniform = "circularMapping";

        // value attribute
        public const string ValueAttribute = "valueAttrib";

        #endregion
    }
}
