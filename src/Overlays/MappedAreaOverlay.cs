/*
 * Draws a list of valued polygons through a GLSL shader that maps each vertex value onto a
 * one-dimensional color-scale texture. When GrabInteriors is set, the left mouse button can drag a
 * whole polygon. The shader is compiled on the render-context thread in the constructor and
 * disposed there in Destroy. The color scale is held as this overlay's own CountedRef copy, which
 * is disposed when replaced or destroyed. Mouse moves either translate the grabbed polygon by the
 * cursor delta or, when nothing is grabbed, update each polygon's auto-selected node. Moves and
 * clicks both raise PolygonMovedOrSelected, using the polygon's index in the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    /// <summary>
    /// Displays valued polygons whose values are mapped to a color scale.
    /// </summary>
    public sealed class MappedAreaOverlay : GLSceneOverlayBase
    {
        /// <summary>
        /// The polygon being dragged. It is set only by a left mouse down while GrabInteriors is
        /// true, and cleared on mouse up.
        /// </summary>
        private PolygonComponent _hitPolygon;
        /// <summary>
        /// Cursor position at the previous drag step. Each move shifts the nodes by the difference
        /// from it and then replaces it, so dragging is incremental.
        /// </summary>
        private PointF _lastPoint;

        /// <summary>
        /// Holds a Copy of the reference given to ColorScaleTexture. RemoveColorScaleTextureIfAny
        /// disposes it.
        /// </summary>
        private CountedRef<ManagedTexture> _colorScaleTexture;
        private readonly List<ValuedPolygon> _valuedPolygons = new List<ValuedPolygon>();
        private readonly ManagedShader _shader = new ManagedShader();

        #region [.ctor]

        public MappedAreaOverlay(IUserInteractive userInteraction, Boolean autoRefresh) :
            base(userInteraction, autoRefresh)
        {
            // compile shader on RC thread
            UserInteractive.RunOnRCThread(delegate
            {
                // In circular mapping, the vertex shader maps a value from minValue..maxValue to
                // −π..π and passes it as a unit vector, so interpolation goes around the circle.
                // The fragment shader recovers it with atan, clamped to 0.0001..0.9999 of the
                // range. A vector shorter than 0.5 means interpolation cancelled out, and minValue
                // is used. After normalizing, a colour count N squeezes 0..1 into 1/N..(N−1)/N;
                // for example, N=10 maps 0 to 0.1 and 1 to 0.9. The final alpha is multiplied by
                // 1−transparency.
                _shader.RecompileShader(@"#version 110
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
            ", @"#version 110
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
            ");
            });
        }

        #endregion [.ctor]

        #region [Public Scope]

        /// <summary>
        /// Live list. A polygon's index here is the id reported in events.
        /// </summary>
        public IList<ValuedPolygon> ValuedPolygons { get { return _valuedPolygons; } }

        /// <summary>
        /// When false, mouse down never grabs a polygon and no move cursor is shown. Clicks still
        /// select polygons, and node auto-selection on hover still runs.
        /// </summary>
        public Boolean GrabInteriors { get; set; }

        public CountedRef<ManagedTexture> ColorScaleTexture
        {
            get { return _colorScaleTexture; }
            // The previous texture is released first. Assigning null therefore only clears it, and
            // a non-null value is stored as a new copy.
            set
            {
                RemoveColorScaleTextureIfAny();
                if (value != null) _colorScaleTexture = value.Copy();
                AutoRefreshWindow();
            }
        }

        #endregion [Public Scope]

        #region [Calculated Properties]

        /// <summary>
        /// Evaluates to 0 when no texture is held. For ColorScaleTextureWidth, 0 means numColors is
        /// 0, so the fragment shader skips its offset and scale step.
        /// </summary>
        private UInt32 ColorScaleTextureId { get { return _colorScaleTexture?.Value.Identifier ?? 0; } }

        private Int32 ColorScaleTextureWidth { get { return _colorScaleTexture?.Value.Width ?? 0; } }

        #endregion [Calculated Properties]

        #region [Private Methods]

        /// <summary>
        /// Deletes the artificial color scale texture if there is any.
        /// </summary>
        private void RemoveColorScaleTextureIfAny()
        {
            if (_colorScaleTexture != null)
            {
                _colorScaleTexture.Dispose();
                _colorScaleTexture = null;
            }
        }

        #endregion [Private Methods]

        #region [Overrides]

        protected override void DoRender()
        {
            // Uniforms are set after activation because they apply to the program in use.
            // minValue, maxValue and circularMapping are not set in this method.
            _shader.ActivateShader();
            _shader.SetUniformBool("forceOpacity", false);
            _shader.SetUniformBool("readValuesFromFloatArray", false);
            _shader.SetUniformInt("numColors", ColorScaleTextureWidth);
            _shader.SetUniformFloat("transparency", Transparency);
            // The color scale is bound to texture unit 1.
            _shader.SetUniformSampler1D("colorScale", ColorScaleTextureId, 1);
            foreach (var valuedPolygon in _valuedPolygons)
            {
                valuedPolygon.Render(UserInteractive.RenderingSettings, RenderService, _shader);
            }
            _shader.DeactivateShader();
        }

        protected override void OnMouseDown(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null) return;
            if (e.Button != MouseButtons.Left) return;
            // Only a left press while GrabInteriors is true can grab a polygon. Both locks are
            // taken only when a polygon is hit.
            if (GrabInteriors && _hitPolygon == null)
            {
                _hitPolygon = GetHitPolygonIfAny(e.Location);
                if (_hitPolygon != null)
                {
                    _lastPoint = e.Location;
                    UserInteractive.MovementLock = this;
                    UserInteractive.SelectionLock = this;
                }
            }
        }

        protected override void OnMouseMove(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.MovementLock != null && UserInteractive.MovementLock != this) return;
            if (GrabInteriors && (_hitPolygon ?? GetHitPolygonIfAny(e.Location)) != null)
            {
                this.SetCursor(Cursors.SizeAll);
            }
            if (_hitPolygon != null)
            {
                // The delta is last minus current and is subtracted, so nodes move by current
                // minus last. For example, last (10,10) and cursor (15,8) move each valid node by
                // (+5,−2). Invalid nodes stay where they are.
                var deltaX = _lastPoint.X - e.X;
                var deltaY = _lastPoint.Y - e.Y;
                // move all valid nodes of the hit polygon
                foreach (var node in _hitPolygon.Nodes.Where(item => item.IsValid))
                {
                    node.Position = new PointF(node.Position.X - deltaX, node.Position.Y - deltaY);
                }
                // capture last point
                _lastPoint = e.Location;
                // notify event and refresh window
                OnPolygonMovedOrSelected(e, ValuedPolygons.IndexOf((ValuedPolygon)_hitPolygon));
                AutoRefreshWindow();
            }
            else
            {
                // With no drag, each polygon with auto node selection and at least one node tracks
                // the node nearest the cursor, or -1. The window is repainted only when some
                // selection changed.
                var refresh = false;
                // search for any polygon that could track mouse movement
                foreach (var valuedPolygon in _valuedPolygons)
                {
                    if (valuedPolygon.AutoNodeSelectionEnabled && valuedPolygon.Nodes.Count > 0)
                    {
                        // The search radius is five times the first node's ActualSize. For
                        // example, a size of 4 gives 20.
                        var index = CanvasUtils.ClosestPolygonNodeToPoint(e.Location, valuedPolygon.Nodes.Select(
                            node => node.Position).ToArray(), valuedPolygon.Nodes.First().ActualSize * 5);
                        // A nearest node that is not valid counts as no selection.
                        if (index >= 0 && !valuedPolygon.Nodes[index].IsValid) index = -1;
                        if (valuedPolygon.AutoSelectedNodeId != index) refresh = true;
                        valuedPolygon.AutoSelectedNodeId = index;
                    }
                }
                if (refresh) UserInteractive.RefreshWindow();
            }
        }

        protected override void OnMouseUp(Object sender, CanvasMouseEventArgs e)
        {
            // Unlike the other overlays, nothing is repainted on release, since no grabbed state
            // was drawn.
            if (UserInteractive.SelectionLock == this) UserInteractive.SelectionLock = null;
            if (_hitPolygon != null)
            {
                UserInteractive.MovementLock = null;
                _hitPolygon = null;
            }
        }

        protected override void OnMouseClick(Object sender, CanvasMouseEventArgs e)
        {
            if (UserInteractive.SelectionLock != null && UserInteractive.SelectionLock != this) return;
            // A still-held grab is reported as is. Otherwise a fresh hit test picks the polygon,
            // independent of GrabInteriors.
            var hitPolygon = _hitPolygon ?? GetHitPolygonIfAny(e.Location);
            if (hitPolygon != null)
            {
                UserInteractive.SelectionLock = this;
                OnPolygonMovedOrSelected(e, ValuedPolygons.IndexOf((ValuedPolygon)hitPolygon));
            }
        }

        /// <summary>
        /// The shader is disposed on the render-context thread, where it was compiled.
        /// </summary>
        protected override void Destroy()
        {
            RemoveColorScaleTextureIfAny();
            UserInteractive.RunOnRCThread(delegate { _shader.Dispose(); });
        }

        #endregion [Overrides]

        #region [Event Helpers]

        /// <summary>
        /// Searches from the end of the list, so the last polygon under the point wins. Returns
        /// null on a miss.
        /// </summary>
        private PolygonComponent GetHitPolygonIfAny(PointF location)
        {
            for (var i = _valuedPolygons.Count - 1; i >= 0; --i)
            {
                if (_valuedPolygons[i].HitTest(location)) return _valuedPolygons[i];
            }
            return null;
        }

        #endregion [Event Helpers]

        #region [Events]

        /// <summary>
        /// A valued polygon has been either clicked and thus selected, or moved.
        /// </summary>
        public event EventHandler<PolygonChangedOrSelectedEventArgs> PolygonMovedOrSelected;

        private void OnPolygonMovedOrSelected(CanvasMouseEventArgs cmea, Int32 polygonId)
        {
            PolygonMovedOrSelected?.Invoke(this, new PolygonChangedOrSelectedEventArgs(
                TransformOutgoingMouseCoords(cmea), polygonId));
        }

        #endregion [Events]
    }
}
