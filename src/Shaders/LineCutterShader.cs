/*
 * Draws each line segment together with short cross ticks, using a vertex, geometry and fragment
 * shader chain. The vertex shader passes colour and position through. The geometry shader re-emits
 * the original line and adds four evenly spaced ticks across it, and the fragment shader writes
 * the colour it receives. The window size uniforms correct the tick direction for the aspect
 * ratio.
 */
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Shaders
{
    /// <summary>
    /// Ticks sit at 1/5, 2/5, 3/5 and 4/5 along the segment, computed after dividing by w. Each
    /// tick is the segment vector turned a quarter turn and scaled by 1/8 to each side, so on
    /// screen it is a quarter of the segment's length. With a 200 by 100 window, the X and Y parts
    /// are scaled by 0.5 and 2 to keep the tick perpendicular on screen. One line plus four
    /// two-point ticks make the ten vertices the output limit allows.
    /// </summary>
    internal struct LineCutterShader
    {
        #region ---------- variables -----------------------------------------------------------

        // definition of the vertex shader
        public const string VertexShaderDefinition = @"#version 130
            // output variables
            out vec4 vertColor;
            // uniform variables
            uniform float zIndex;
            // main function
            void main()
            {
                vertColor = gl_Color;
                gl_Position = ftransform();
            }
            ";

        // definition of the fragment shader
        public const string FragmentShaderDefinition = @"#version 130
            // input variables
            in vec4 fragColor;
            // main function
            void main()
            {
                gl_FragColor = fragColor;
            }
            ";

        // definition of the geometry shader
        public const string GeometryShaderDefinition = @"#version 150
            #define M_NUMCUTS 4
            // primitive type layout
            layout(lines) in;
            layout(line_strip, max_vertices = 10) out;
            // input/output variables
            in vec4 vertColor[];
            out vec4 fragColor;
            // uniform variables
            uniform int windowWidth;
            uniform int windowHeight;
            // main function
            void main()
            {
                vec4 color = vertColor[0];

                for (int i = 0; i < gl_in.length(); i++)
                { // forward the original line
                    gl_Position = gl_in[i].gl_Position;
                    fragColor = color;
                    EmitVertex();
                }

                // commit the original line
                EndPrimitive();

                vec4 startPosition = gl_in[0].gl_Position;
                vec4 startPosDivW = startPosition / startPosition.w;
                vec4 endPosition = gl_in[1].gl_Position;
                vec4 endPosDivW = endPosition / endPosition.w;
                vec4 lineVector = endPosDivW - startPosDivW;
                vec4 cutVector = vec4(-(lineVector.y * windowHeight / windowWidth) / float(M_NUMCUTS) / 2.0,
                    (lineVector.x * windowWidth / windowHeight) / float(M_NUMCUTS) / 2.0, 0.0, 0.0);
                float relativeStep = 1.0 / float(M_NUMCUTS + 1);
                
                for (int i = 1; i <= M_NUMCUTS; i++)
                { // generate cuts
                    vec4 cutPosition = mix(startPosDivW, endPosDivW, i * relativeStep);

                    gl_Position = cutPosition + cutVector;
                    fragColor = color;
                    EmitVertex();

                    gl_Position = cutPosition - cutVector;
                    fragColor = color;
                    EmitVertex();

                    // commit cut
                    EndPrimitive();
                }
            }
            ";

        // windowWidth uniform
        public const string WindowWidthUniform = "windowWidth";

        // windowHeight uniform
        public const string WindowHeightUniform = "windowHeight";

        #endregion
    }
}
