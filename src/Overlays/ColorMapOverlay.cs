/*
 * Draws a 2D grid of float values as colors by sampling them from one texture and looking each one
 * up in a 1D color-scale texture, all inside a GLSL 1.10 shader pair. The constructor compiles the
 * shaders on the rendering thread. The caller supplies the two textures through their setters and
 * the value range through SetRange, and a window refresh is requested only once all three are
 * present. DoRender then binds both textures and the uniforms, and draws one textured quad sized
 * one unit per texel. Destroy releases both texture references and disposes the shader on the
 * rendering thread.
 */
using System.Drawing;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    public class ColorMapOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// In circular mode the vertex shader turns each value into an angle in [-π, π] and passes
        /// on the unit vector, not the raw float. For example, with minValue 0 and maxValue 10, a
        /// value of 5 gives angle 0 and vector (1, 0). Interpolating vectors instead of scalars
        /// lets values on either side of the wrap point blend across it and not through the middle
        /// of the range.
        /// </summary>
        private const string VertexShaderSource =
            "#version 110\r\n" +
            "            #define M_PI 3.1415926535897932384626433832795\r\n" +
            "            // attribute variables\r\n" +
            "            attribute float valueAttrib;\r\n" +
            "            // varying variables\r\n" +
            "            varying float valueVar;\r\n" +
            "            varying vec2 valueVec;\r\n" +
            "            varying vec2 texcoord;\r\n" +
            "            // uniform variables\r\n" +
            "            uniform float minValue;\r\n" +
            "            uniform float maxValue;\r\n" +
            "            uniform bool circularMapping;\r\n" +
            "            // main function\r\n" +
            "            void main()\r\n" +
            "            {\r\n" +
            "                if (circularMapping)\r\n" +
            "                { // forward float values as vectors\r\n" +
            "                    float valueRadians = (((valueAttrib - minValue) / (maxValue - minValue)) * 2.0 - 1.0) * M_PI;\r\n" +
            "                    valueVec = vec2(cos(valueRadians), sin(valueRadians));\r\n" +
            "                }\r\n" +
            "                else\r\n" +
            "                { // forward float values as they are\r\n" +
            "                    valueVar = valueAttrib;\r\n" +
            "                }\r\n" +
            "                // forward texture coordinates and write vertex position\r\n" +
            "                texcoord = gl_MultiTexCoord0.st;\r\n" +
            "                gl_Position = ftransform();\r\n" +
            "            }\r\n" +
            "            ";

        /// <summary>
        /// The fragment shader gets a value from the interpolated vector or scalar, and the
        /// float-array texture's red channel replaces it when readValuesFromFloatArray is set. The
        /// value is normalized to [0, 1] and then squeezed by offset 1/n and scale (n-2)/n, where n
        /// is numColors. With n = 4, 0 maps to 0.25 and 1 maps to 0.75. In circular mode, an
        /// interpolated vector shorter than 0.5 means the neighbouring angles nearly cancelled, so
        /// minValue is used instead.
        /// </summary>
        private const string FragmentShaderSource =
            "#version 110\r\n" +
            "            #define M_PI 3.1415926535897932384626433832795\r\n" +
            "            // varying variables\r\n" +
            "            varying float valueVar;\r\n" +
            "            varying vec2 valueVec;\r\n" +
            "            varying vec2 texcoord;\r\n" +
            "            // uniform variables\r\n" +
            "            uniform sampler1D colorScale;\r\n" +
            "            uniform sampler2D floatArray;\r\n" +
            "            uniform int numColors;\r\n" +
            "            uniform float minValue;\r\n" +
            "            uniform float maxValue;\r\n" +
            "            uniform float transparency;\r\n" +
            "            uniform bool forceOpacity;\r\n" +
            "            uniform bool readValuesFromFloatArray;\r\n" +
            "            uniform bool circularMapping;\r\n" +
            "            // main function\r\n" +
            "            void main()\r\n" +
            "            {\r\n" +
            "                float value;\r\n" +
            "                if (circularMapping)\r\n" +
            "                { // restore float value from passed vector\r\n" +
            "                    if (length(valueVec) < 0.5)\r\n" +
            "                    { // vector too small - underflow\r\n" +
            "                        value = minValue;\r\n" +
            "                    }\r\n" +
            "                    else\r\n" +
            "                    {\r\n" +
            "                        value = clamp(((atan(valueVec.y, valueVec.x) / M_PI + 1.0) / 2.0), 0.0001, 0.9999) * (maxValue - minValue) + minValue;\r\n" +
            "                    }\r\n" +
            "                }\r\n" +
            "                else\r\n" +
            "                { // read float value from passed varying\r\n" +
            "                    value = valueVar;\r\n" +
            "                }\r\n" +
            "                if (readValuesFromFloatArray)\r\n" +
            "                { // read values from float array instead of using the ones passed as attributes\r\n" +
            "                    value = texture2D(floatArray, texcoord).r;\r\n" +
            "                }\r\n" +
            "                // normalize incoming value\r\n" +
            "                value = (value - minValue) / (maxValue - minValue);\r\n" +
            "                // compute and apply value offset and scale\r\n" +
            "                if (numColors > 0)\r\n" +
            "                { // possible division by zero ahead\r\n" +
            "                    float offset = 1.0 / float(numColors);\r\n" +
            "                    float scale = float(numColors - 2) / float(numColors);\r\n" +
            "                    value = (value * scale) + offset;\r\n" +
            "                }\r\n" +
            "                // map color to color scale\r\n" +
            "                vec4 mappedColor = texture1D(colorScale, value);\r\n" +
            "                if (forceOpacity)\r\n" +
            "                { // force opacity if needed\r\n" +
            "                    mappedColor.a = 1.0;\r\n" +
            "                }\r\n" +
            "                // apply transparency and write mapped color\r\n" +
            "                mappedColor.a = mappedColor.a * (1.0 - transparency);\r\n" +
            "                gl_FragColor = mappedColor;\r\n" +
            "            }\r\n" +
            "            ";

        /// <summary>
        /// Each texture is held through its own counted reference, which the setters and Destroy
        /// dispose.
        /// </summary>
        private CountedRef<ManagedTexture> _colorScaleTexture;
        private CountedRef<ManagedTexture> _floatArrayTexture;
        /// <summary>
        /// Becomes true on the first SetRange call and is never reset. The two texture setters
        /// check it before refreshing.
        /// </summary>
        private bool _rangeReady;
        /// <summary>
        /// Created on the UI side, but compiled, configured and disposed through RunOnRCThread.
        /// </summary>
        private readonly ManagedShader _shader = new ManagedShader();

        public ColorMapOverlay(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
        {
            // Compilation is queued on the rendering thread, where shader and uniform calls on
            // this object are made.
            UserInteractive.RunOnRCThread(() => _shader.RecompileShader(VertexShaderSource, FragmentShaderSource));
        }

        #region ColorScaleTexture

        /// <summary>
        /// The setter disposes any held reference first and then keeps value.Copy(), not the
        /// caller's object, so this overlay and the caller each dispose their own reference.
        /// Assigning null just clears the texture.
        /// </summary>
        public CountedRef<ManagedTexture> ColorScaleTexture
        {
            get { return _colorScaleTexture; }
            set
            {
                RemoveColorScaleTextureIfAny();
                if (value != null) { _colorScaleTexture = value.Copy(); }
                // refresh only if both textures and the range are set
                if (FloatArrayTexture != null && _rangeReady) { AutoRefreshWindow(); }
            }
        }

        private uint ColorScaleTextureId
        {
            // Falls back to 0 when no texture is set, so a missing texture binds id 0.
            get { return ColorScaleTexture?.Value.Identifier ?? 0; }
        }

        private int ColorScaleTextureWidth
        {
            // Width in texels. DoRender passes it as numColors, so 0 here skips the offset and
            // scale step in the fragment shader.
            get { return ColorScaleTexture?.Value.Width ?? 0; }
        }

        #endregion

        #region FloatArrayTexture

        /// <summary>
        /// Works like ColorScaleTexture. The refresh waits until the color scale and the range are
        /// also set.
        /// </summary>
        public CountedRef<ManagedTexture> FloatArrayTexture
        {
            get { return _floatArrayTexture; }
            set
            {
                RemoveFloatArrayTextureIfAny();
                if (value != null) { _floatArrayTexture = value.Copy(); }
                // refresh only if both textures and the range are set
                if (ColorScaleTexture != null && _rangeReady) { AutoRefreshWindow(); }
            }
        }

        private uint FloatArrayTextureId
        {
            // Bound to texture unit 0 in DoRender. Falls back to 0 when unset.
            get { return FloatArrayTexture?.Value.Identifier ?? 0; }
        }

        private int FloatArrayTextureWidth
        {
            get { return FloatArrayTexture?.Value.Width ?? 0; }
        }

        private int FloatArrayTextureHeight
        {
            // The width and height set the quad size in DoRender, one unit per texel, and are 0
            // when unset.
            get { return FloatArrayTexture?.Value.Height ?? 0; }
        }

        #endregion

        /// <summary>
        /// Each bound is widened by 0.0001, so maxValue - minValue in the shaders is never zero
        /// even when both arguments are equal. For example, 5 and 5 become 4.9999 and 5.0001.
        /// </summary>
        public void SetRange(float minValue, float maxValue)
        {
            UserInteractive.RunOnRCThread(() =>
            {
                _shader.SetUniformFloat("minValue", minValue - 0.0001f);
                _shader.SetUniformFloat("maxValue", maxValue + 0.0001f);
            });
            // Set right away, even though the uniform upload is queued on the rendering thread.
            _rangeReady = true;
            // refresh if and only if both textures are set
            if (ColorScaleTexture != null && FloatArrayTexture != null && _rangeReady) { AutoRefreshWindow(); }
        }

        /// <summary>
        /// Disposes and clears the held reference. It is called before a new texture is stored and
        /// again in Destroy.
        /// </summary>
        private void RemoveColorScaleTextureIfAny()
        {
            if (_colorScaleTexture != null)
            {
                _colorScaleTexture.Dispose();
                _colorScaleTexture = null;
            }
        }

        private void RemoveFloatArrayTextureIfAny()
        {
            if (_floatArrayTexture != null)
            {
                _floatArrayTexture.Dispose();
                _floatArrayTexture = null;
            }
        }

        /// <summary>
        /// The shader must be active before uniforms are set, because the values are sent to
        /// whichever program is bound. It is deactivated after the quad so other overlays draw with
        /// their own state.
        /// </summary>
        protected override void DoRender()
        {
            _shader.ActivateShader();
            _shader.SetUniformBool("forceOpacity", false);
            // Per-vertex value attributes are ignored here, and every value comes from the
            // float-array texture.
            _shader.SetUniformBool("readValuesFromFloatArray", true);
            _shader.SetUniformInt("numColors", ColorScaleTextureWidth);
            _shader.SetUniformFloat("transparency", Transparency);
            // The float array uses texture unit 0 and the color scale uses unit 1. Both samplers
            // need distinct units to be read in the same pass.
            _shader.SetUniformSampler2D("floatArray", FloatArrayTextureId, 0);
            _shader.SetUniformSampler1D("colorScale", ColorScaleTextureId, 1);
            // The quad starts half a unit before the origin and spans width × height units, so
            // texel i covers [i - 0.5, i + 0.5] and its center lands on integer coordinate i.
            RenderService.RenderTexturedQuad(new PointF(-0.5f, -0.5f), new SizeF(FloatArrayTextureWidth, FloatArrayTextureHeight));
            _shader.DeactivateShader();
        }

        protected override void Destroy()
        {
            RemoveColorScaleTextureIfAny();
            RemoveFloatArrayTextureIfAny();
            // The textures are released here, while shader disposal is queued on the rendering
            // thread like its compilation.
            UserInteractive.RunOnRCThread(_shader.Dispose);
        }
    }
}
