/*
 * Draws a grid of 2D points as line segments and labels its axes with physical coordinates.
 * Segments fall into three groups with their own color and width: axis lines, limiter lines and
 * all others. SetData validates and stores the grid, then only marks the GPU buffers stale. The
 * next DoRender rebuilds one vertex buffer and three index buffers from that state and draws them,
 * optionally through a geometry shader that adds short ticks to every segment, then draws the
 * labels. All work on shader and buffer objects goes through RunOnRCThread callbacks or the render
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    public class LatticeOverlay : GLSceneOverlayBase
    {
        public static readonly Color DefaultPrimaryColor = Color.DodgerBlue;
        public static readonly Color DefaultSecondaryColor = Color.DarkBlue;
        public static readonly Color DefaultLimiterColor = Color.Red;
        public static readonly Color DefaultTextColor = Color.Yellow;
        public static readonly Font DefaultFontType = new Font("Verdana", 12, FontStyle.Bold);
        public static readonly float DefaultLineWidth = 2.0f;
        public static readonly string DefaultPhysicaltUnit = "mm";

        /// <summary>
        /// Set from RecompileShader's result; when false, DoRender draws without the shader
        /// whatever ShaderEnabled says.
        /// </summary>
        private bool _shaderSupported;

        private readonly ManagedShader _shader = new ManagedShader();

        /// <summary>
        /// Indexed [row, column]: GetLength(0) is the row count and GetLength(1) the column count.
        /// A null cell gets no vertex, and no segment touches it.
        /// </summary>
        private PointF?[,] _points = null;
        /// <summary>
        /// Row holding the x axis, or -1 for none; it selects the primary horizontal segments and
        /// anchors the x labels.
        /// </summary>
        private int _xAxisIndex = -1;
        /// <summary>
        /// Column holding the y axis, or -1 for none; it selects the primary vertical segments and
        /// anchors the y labels.
        /// </summary>
        private int _yAxisIndex = -1;
        /// <summary>
        /// Column indices whose vertical segments go to the limiter group; _yLimiterIndices holds
        /// row indices for horizontal segments.
        /// </summary>
        private int[] _xLimiterIndices = null;
        private int[] _yLimiterIndices = null;
        /// <summary>
        /// Column indices whose incoming horizontal segment is not drawn and whose x label is
        /// skipped; _ySkipIndices does the same for rows.
        /// </summary>
        private int[] _xSkipIndices = null;
        private int[] _ySkipIndices = null;
        /// <summary>
        /// One value per column, used as x label text; an empty array disables all labels.
        /// _yPhysicalCoords holds one value per row.
        /// </summary>
        private float[] _xPhysicalCoords = null;
        private float[] _yPhysicalCoords = null;

        /// <summary>
        /// Raised by SetData and cleared by DoRender after the rebuild, so the buffers are rebuilt
        /// at most once per data change.
        /// </summary>
        private bool _refreshBuffers;
        /// <summary>
        /// Holds x, y, z floats for each non-null point in row-major order; the three index buffers
        /// hold positions in this buffer.
        /// </summary>
        private ManagedGenericArrayBuffer _validPointsBuf = null;
        private ManagedElementArrayBuffer _primaryIndicesBuf = null;
        private ManagedElementArrayBuffer _secondaryIndicesBuf = null;
        private ManagedElementArrayBuffer _limiterIndicesBuf = null;

        public Color PrimaryColor { get; set; }
        public Color SecondaryColor { get; set; }
        public Color LimiterColor { get; set; }
        public Color TextColor { get; set; }
        public float PrimaryLineWidth { get; set; }
        public float SecondaryLineWidth { get; set; }
        public float LimiterLineWidth { get; set; }
        public string PhysicalUnit { get; set; }
        public bool ShaderEnabled { get; set; }

        /// <summary>
        /// Sets the public defaults, then compiles the shader and creates the four GPU buffers
        /// inside a RunOnRCThread callback.
        /// </summary>
        public LatticeOverlay(IUserInteractive userInteraction, bool autoRefresh)
            : base(userInteraction, autoRefresh)
        {
            PrimaryColor = DefaultPrimaryColor;
            SecondaryColor = DefaultSecondaryColor;
            LimiterColor = DefaultLimiterColor;
            TextColor = DefaultTextColor;
            SecondaryLineWidth = LimiterLineWidth = PrimaryLineWidth = DefaultLineWidth;
            PhysicalUnit = DefaultPhysicaltUnit;
            ShaderEnabled = true;
            
            // Shader initializer
            UserInteractive.RunOnRCThread(() =>
            {
                // The vertex stage passes position and color, and the fragment stage writes the
                // color. The geometry stage re-emits each line, then adds M_NUMCUTS ticks at
                // fractions 0.2, 0.4, 0.6 and 0.8 of its length, using 2 + 4 × 2 = 10 vertices.
                // cutVector is the line's perpendicular corrected for the window aspect and
                // divided by 8, so each tick spans about a quarter of the segment's on-screen
                // length.
                _shaderSupported = _shader.RecompileShader(@"#version 130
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
            ", @"#version 130
            // input variables
            in vec4 fragColor;
            // main function
            void main()
            {
                gl_FragColor = fragColor;
            }
            ", @"#version 150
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
            ");
                // These buffers are created even when the shader fails to compile; DoRender then
                // draws without it.
                _validPointsBuf = new ManagedGenericArrayBuffer(true);
                _primaryIndicesBuf = new ManagedElementArrayBuffer(true);
                _secondaryIndicesBuf = new ManagedElementArrayBuffer(true);
                _limiterIndicesBuf = new ManagedElementArrayBuffer(true);
            });
        }

        /// <summary>
        /// With empty physical coordinates, RenderLabels returns at once, so only the lattice is
        /// drawn.
        /// </summary>
        public void SetData(PointF?[,] points, int xAxisIndex, int yAxisIndex, bool copyData)
        {
            SetData(points, xAxisIndex, yAxisIndex, new float[] { }, new float[] { }, copyData);
        }

        /// <summary>
        /// Passes empty limiter and skip lists, so every segment is either primary or secondary.
        /// </summary>
        public void SetData(PointF?[,] points, int xAxisIndex, int yAxisIndex,
            float[] xPhysicalCoords, float[] yPhysicalCoords, bool copyData)
        {
            SetData(points, xAxisIndex, yAxisIndex, new int[] { }, new int[] { }, new int[] { }, new int[] { },
                xPhysicalCoords, yPhysicalCoords, copyData);
        }

        /// <summary>
        /// Takes physical coordinates per column and per row, checks every argument, then stores
        /// them. With copyData false the caller's arrays are kept, so later edits show in labels on
        /// the next render but reach the GPU buffers only after another SetData call.
        /// </summary>
        public void SetData(PointF?[,] points, int xAxisIndex, int yAxisIndex, int[] xLimiterIndices, int[] yLimiterIndices,
            int[] xSkipIndices, int[] ySkipIndices, float[] xPhysicalCoords, float[] yPhysicalCoords, bool copyData)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }
            if (xLimiterIndices == null)
            {
                throw new ArgumentNullException(nameof(xLimiterIndices));
            }
            if (yLimiterIndices == null)
            {
                throw new ArgumentNullException(nameof(yLimiterIndices));
            }
            if (xSkipIndices == null)
            {
                throw new ArgumentNullException(nameof(xSkipIndices));
            }
            if (ySkipIndices == null)
            {
                throw new ArgumentNullException(nameof(ySkipIndices));
            }
            if (xPhysicalCoords == null)
            {
                throw new ArgumentNullException(nameof(xPhysicalCoords));
            }
            if (yPhysicalCoords == null)
            {
                throw new ArgumentNullException(nameof(yPhysicalCoords));
            }
            // -1 means no axis. For a 3×5 grid, xAxisIndex may be -1 to 2 and yAxisIndex -1 to 4.
            if (xAxisIndex < -1 || xAxisIndex >= points.GetLength(0))
            {
                throw new ArgumentOutOfRangeException(nameof(xAxisIndex));
            }
            if (yAxisIndex < -1 || yAxisIndex >= points.GetLength(1))
            {
                throw new ArgumentOutOfRangeException(nameof(yAxisIndex));
            }
            // x values label columns, so a non-empty array must have one entry per column; an
            // empty array passes and turns labels off.
            if (xPhysicalCoords.Length > 0 && points.GetLength(1) != xPhysicalCoords.Length)
            {
                throw new ArgumentException($"{nameof(points)}.{nameof(points.GetLength)}(1) != {nameof(xPhysicalCoords)}.{nameof(xPhysicalCoords.Length)}");
            }
            if (yPhysicalCoords.Length > 0 && points.GetLength(0) != yPhysicalCoords.Length)
            {
                throw new ArgumentException($"{nameof(points)}.{nameof(points.GetLength)}(0) != {nameof(yPhysicalCoords)}.{nameof(yPhysicalCoords.Length)}");
            }

            // Array.Clone copies the elements, and PointF? is a value type, so the stored grid is
            // independent of the caller's.
            _points = copyData ? (PointF?[,])points.Clone() : points;
            _xAxisIndex = xAxisIndex;
            _yAxisIndex = yAxisIndex;
            _xLimiterIndices = copyData ? (int[])xLimiterIndices.Clone() : xLimiterIndices;
            _yLimiterIndices = copyData ? (int[])yLimiterIndices.Clone() : yLimiterIndices;
            _xSkipIndices = copyData ? (int[])xSkipIndices.Clone() : xSkipIndices;
            _ySkipIndices = copyData ? (int[])ySkipIndices.Clone() : ySkipIndices;
            _xPhysicalCoords = copyData ? (float[])xPhysicalCoords.Clone() : xPhysicalCoords;
            _yPhysicalCoords = copyData ? (float[])yPhysicalCoords.Clone() : yPhysicalCoords;
            // Only flags the change; the buffers are rebuilt in DoRender.
            _refreshBuffers = true;

            AutoRefreshWindow();
        }

        /// <summary>
        /// Nulls the stored data and clears the flag so DoRender does not rebuild from a null grid.
        /// The buffers are shrunk to zero on the RC thread, which leaves DoRender's Empty check to
        /// stop drawing.
        /// </summary>
        public void ClearData()
        {
            _points = null;
            _xAxisIndex = _yAxisIndex = -1;
            _xLimiterIndices = _yLimiterIndices = _xSkipIndices = _ySkipIndices = null;
            _xPhysicalCoords = _yPhysicalCoords = null;
            _refreshBuffers = false;
            UserInteractive.RunOnRCThread(() =>
            {
                _validPointsBuf.Reallocate(0);
                _primaryIndicesBuf.Reallocate(0);
                _secondaryIndicesBuf.Reallocate(0);
                _limiterIndicesBuf.Reallocate(0);
            });
        }

        /// <summary>
        /// Compacts the non-null cells row by row into the vertex buffer and returns a map from
        /// each cell to its vertex index, or null. Example: for a 2×2 grid with cell [0,1] null,
        /// cells [0,0], [1,0] and [1,1] get indices 0, 1 and 2, and the map is [[0, null], [1, 2]].
        /// </summary>
        private uint?[,] BuildArrayOfValidPoints(PointF?[,] srcPoints)
        {
            int dimX = srcPoints.GetLength(1);
            int dimY = srcPoints.GetLength(0);
            List<PointF> validPoints = new List<PointF>(dimX * dimY);
            uint?[,] indexMap = new uint?[dimY, dimX];
            // build index map and buffer of valid points
            uint currIndex = 0;
            for (int i = 0; i < dimY; i++)
            {
                for (int j = 0; j < dimX; j++)
                {
                    PointF? point = srcPoints[i, j];
                    if (point != null)
                    {
                        validPoints.Add(point.Value);
                        indexMap[i, j] = currIndex++;
                    }
                }
            }
            // Three floats per vertex; z is RenderService.ZIndex at the time of the rebuild.
            _validPointsBuf.Reallocate(validPoints.Count * 3);
            _validPointsBuf.LoadVertices(validPoints.SelectMany(pt => new float[] { pt.X, pt.Y, RenderService.ZIndex }).ToArray(), 3, 0);
            return indexMap;
        }

        /// <summary>
        /// Emits pairs of vertex indices, one pair per segment between adjacent cells. A horizontal
        /// segment in row i is primary if i is the x-axis row, a limiter if i is in
        /// yLimiterIndices, and secondary otherwise. A vertical segment in column i is sorted the
        /// same way using yAxisIndex and xLimiterIndices.
        /// </summary>
        private void BuildArraysOfIndices(uint?[,] indexMap, int xAxisIndex, int yAxisIndex, int[] xLimiterIndices, 
            int[] yLimiterIndices, int[] xSkipIndices, int[] ySkipIndices)
        {
            int dimX = indexMap.GetLength(1);
            int dimY = indexMap.GetLength(0);
            // These are only list capacity hints, and Math.Max keeps the last one from going
            // negative. For 3 rows and 4 columns, primaryCount is 2 × (3 + 2) = 10, and all 3 × 3
            // + 2 × 4 = 17 segments total 34 indices.
            int primaryCount = 2 * (dimX - 1 + dimY - 1);
            int limiterCount = 2 * (yLimiterIndices.Length * (dimX - 1) + xLimiterIndices.Length * (dimY - 1));
            int secondaryCount = Math.Max(0, 2 * ((dimX - 1) * dimY + (dimY - 1) * dimX) - primaryCount - limiterCount);
            List<uint> primaryIndices = new List<uint>(primaryCount);
            List<uint> secondaryIndices = new List<uint>(secondaryCount);
            List<uint> limiterIndices = new List<uint>(limiterCount);
            // build indices along y axis
            for (int i = 0; i < dimY; i++)
            {
                // linkedIndex carries the previous cell's vertex. A null on either end drops that
                // segment, so a hole breaks the line.
                uint? linkedIndex = indexMap[i, 0];
                for (int j = 0; j < dimX - 1; j++)
                {
                    uint? linkingIndex = indexMap[i, j + 1];
                    // linkedIndex is not advanced on a skip. For example, skipping column 1 drops
                    // segment 0–1 and the next step links column 0 straight to column 2. Index 0
                    // is never checked here.
                    if (xSkipIndices.Contains(j + 1))
                    { // connection of points on this line is disabled, skip
                        continue;
                    }
                    if (linkedIndex != null && linkingIndex != null)
                    {
                        // The axis test comes before the limiter test, so an axis row that is also
                        // listed as a limiter is drawn as primary.
                        if (i == xAxisIndex)
                        {
                            primaryIndices.Add(linkedIndex.Value);
                            primaryIndices.Add(linkingIndex.Value);
                        }
                        else if (yLimiterIndices.Contains(i))
                        {
                            limiterIndices.Add(linkedIndex.Value);
                            limiterIndices.Add(linkingIndex.Value);
                        }
                        else
                        {
                            secondaryIndices.Add(linkedIndex.Value);
                            secondaryIndices.Add(linkingIndex.Value);
                        }
                    }
                    linkedIndex = linkingIndex;
                }
            }
            // build indices along x axis
            for (int i = 0; i < dimX; i++)
            {
                // The same walk down each column, linking row j to row j + 1, with the same skip
                // and null rules.
                uint? linkedIndex = indexMap[0, i];
                for (int j = 0; j < dimY - 1; j++)
                {
                    uint? linkingIndex = indexMap[j + 1, i];
                    if (ySkipIndices.Contains(j + 1))
                    { // connection of points on this line is disabled, skip
                        continue;
                    }
                    if (linkedIndex != null && linkingIndex != null)
                    {
                        if (i == yAxisIndex)
                        {
                            primaryIndices.Add(linkedIndex.Value);
                            primaryIndices.Add(linkingIndex.Value);
                        }
                        else if (xLimiterIndices.Contains(i))
                        {
                            limiterIndices.Add(linkedIndex.Value);
                            limiterIndices.Add(linkingIndex.Value);
                        }
                        else
                        {
                            secondaryIndices.Add(linkedIndex.Value);
                            secondaryIndices.Add(linkingIndex.Value);
                        }
                    }
                    linkedIndex = linkingIndex;
                }
            }
            // Each list holds whole pairs, so each buffer can be read as independent line
            // segments.
            _primaryIndicesBuf.LoadIndices(primaryIndices.ToArray());
            _secondaryIndicesBuf.LoadIndices(secondaryIndices.ToArray());
            _limiterIndicesBuf.LoadIndices(limiterIndices.ToArray());
        }

        /// <summary>
        /// Draws the origin value, the "X" and "Y" captions, then three-decimal values along each
        /// axis. A label is dropped when it would overlap the last one actually drawn. Nothing is
        /// drawn unless both axes are set and both physical arrays are non-empty.
        /// </summary>
        private void RenderLabels()
        {
            if (UserInteractive.RenderingSettings.HideLabels || _xPhysicalCoords.Length == 0 || _yPhysicalCoords.Length == 0)
            {
                return;
            }
            if (_xAxisIndex < 0 || _yAxisIndex < 0)
            { // labels are anchored to the axes
                return;
            }

            // render zero first
            PointF? zeroPoint = _points[_xAxisIndex, _yAxisIndex];
            if (zeroPoint != null)
            {
                // The origin's x comes from the y-axis column and its y from the x-axis row. (0,
                // 0) prints "0", and (1.5, 0) prints "[1.500; 0.000]". This text is placed at the
                // grid point itself.
                var point = new PointF(_xPhysicalCoords[_yAxisIndex], _yPhysicalCoords[_xAxisIndex]);
                string coordsString = point.IsEmpty ? "0" : $"[{point.X:0.000}; {point.Y:0.000}]";
                SizeF textSize = RenderService.GetTextSize(DefaultFontType, coordsString);
                RenderService.RenderTextWithBackground(DefaultFontType, coordsString,
                    zeroPoint.Value, TextColor, textSize);
            }

            // render global labels
            PointF? xAxisEndPoint = _points[_xAxisIndex, _points.GetUpperBound(1)];
            // The caption goes at the last column of the x-axis row, with the unit when one is
            // set, e.g. "X [mm]".
            if (xAxisEndPoint != null)
            {
                string xLabelString = "X";
                if (!string.IsNullOrWhiteSpace(PhysicalUnit))
                {
                    xLabelString += " [" + PhysicalUnit + "]";
                }
                SizeF xLabelSize = RenderService.GetTextSize(DefaultFontType, xLabelString);
                RenderService.RenderTextWithBackground(DefaultFontType, xLabelString,
                    xAxisEndPoint.Value, TextColor, xLabelSize);
            }
            PointF? yAxisEndPoint = _points[_points.GetUpperBound(0), _yAxisIndex];
            // The caption goes at the last row of the y-axis column.
            if (yAxisEndPoint != null)
            {
                string yLabelString = "Y";
                if (!string.IsNullOrWhiteSpace(PhysicalUnit))
                {
                    yLabelString += " [" + PhysicalUnit + "]";
                }
                SizeF yLabelSize = RenderService.GetTextSize(DefaultFontType, yLabelString);
                RenderService.RenderTextWithBackground(DefaultFontType, yLabelString,
                    yAxisEndPoint.Value, TextColor, yLabelSize);
            }

            // render values along x axis
            float zoomFactor = UserInteractive.RenderingSettings.ZoomFactor;
            // An empty position and size mean no label has been drawn yet, so the first label is
            // always drawn.
            PointF prevLabelPos = PointF.Empty;
            SizeF prevLabelSize = SizeF.Empty;
            // The width of "O" serves as the minimum horizontal gap between neighbouring labels.
            SizeF separatorSize = RenderService.GetTextSize(DefaultFontType, "O");
            for (int i = 0; i < _xPhysicalCoords.Length; i++)
            {
                // The axis-crossing column is already covered by the origin label.
                if (i == _yAxisIndex || _xSkipIndices.Contains(i))
                {
                    continue;
                }
                PointF? point = _points[_xAxisIndex, i];
                if (point != null)
                {
                    float value = _xPhysicalCoords[i];
                    string labelString = value.ToString("F3");
                    SizeF labelSize = RenderService.GetTextSize(DefaultFontType, labelString);
                    if (prevLabelPos != PointF.Empty && prevLabelSize != SizeF.Empty)
                    { // estimate degree of overlap
                        // Both gaps are scaled by 1 / zoomFactor before comparing with text sizes.
                        // Example: with zoom 1, a previous label 40 wide, an "O" 10 wide and
                        // points on the same row 30 apart, 30 < 50, so this label is dropped.
                        PointF diff = new PointF(Math.Abs(point.Value.X - prevLabelPos.X) * (1.0f / zoomFactor),
                            Math.Abs(point.Value.Y - prevLabelPos.Y) * (1.0f / zoomFactor));
                        if (diff.X < prevLabelSize.Width + separatorSize.Width && diff.Y < prevLabelSize.Height + 4.0f)
                        { // overlap, skip this label
                            continue;
                        }
                    }
                    PointF labelPos = RenderService.PositionTextAsLabelToPoint(UserInteractive.RenderingSettings,
                        point.Value, labelSize, 0.0f, true);
                    RenderService.RenderTextWithBackground(DefaultFontType, labelString, labelPos, TextColor,
                        labelSize);
                    prevLabelPos = point.Value;
                    prevLabelSize = labelSize;
                }
            }

            // render values along y axis
            prevLabelPos = PointF.Empty;
            prevLabelSize = SizeF.Empty;
            for (int i = 0; i < _yPhysicalCoords.Length; i++)
            {
                if (i == _xAxisIndex || _ySkipIndices.Contains(i))
                {
                    continue;
                }
                PointF? point = _points[i, _yAxisIndex];
                if (point != null)
                {
                    float value = _yPhysicalCoords[i];
                    string labelString = value.ToString("F3");
                    SizeF labelSize = RenderService.GetTextSize(DefaultFontType, labelString);
                    if (prevLabelPos != PointF.Empty && prevLabelSize != SizeF.Empty)
                    { // estimate degree of overlap
                        PointF diff = new PointF(Math.Abs(point.Value.X - prevLabelPos.X) * (1.0f / zoomFactor),
                            Math.Abs(point.Value.Y - prevLabelPos.Y) * (1.0f / zoomFactor));
                        // Here the limits use <=, so labels that exactly touch also count as
                        // overlapping.
                        if (diff.X <= prevLabelSize.Width + separatorSize.Width && diff.Y <= prevLabelSize.Height + 4.0f)
                        { // overlap, skip this label
                            continue;
                        }
                    }
                    PointF labelPos = RenderService.PositionTextAsLabelToPoint(UserInteractive.RenderingSettings,
                        point.Value, labelSize, 0.0f, true);
                    RenderService.RenderTextWithBackground(DefaultFontType, labelString, labelPos, TextColor,
                        labelSize);
                    prevLabelPos = point.Value;
                    prevLabelSize = labelSize;
                }
            }
        }

        /// <summary>
        /// Rebuilds the stale buffers, returns early when there are no points, and draws the three
        /// groups with the shader active when it is supported and enabled. The buffer, color and
        /// width arrays are parallel: entry k of each belongs together. Labels come after
        /// DeactivateShader, so they are not drawn through the tick shader.
        /// </summary>
        protected override void DoRender()
        {
            if (_refreshBuffers)
            { // rebuild buffers
                uint?[,] indexMap = BuildArrayOfValidPoints(_points);
                BuildArraysOfIndices(indexMap, _xAxisIndex, _yAxisIndex, _xLimiterIndices, _yLimiterIndices,
                    _xSkipIndices, _ySkipIndices);
                _refreshBuffers = false;
            }
            if (_validPointsBuf.Empty)
            {
                return;
            }
            // activate shader
            if (_shaderSupported && ShaderEnabled)
            {
                _shader.ActivateShader();
                _shader.SetUniformInt("windowWidth", UserInteractive.CanvasSize.Width);
                // Canvas size feeds the geometry shader's aspect correction of tick direction.
                _shader.SetUniformInt("windowHeight", UserInteractive.CanvasSize.Height);
            }
            RenderService.RenderLattice(_validPointsBuf, new[] { _secondaryIndicesBuf, _primaryIndicesBuf, _limiterIndicesBuf },
                new[] { SecondaryColor, PrimaryColor, LimiterColor }, new[] { SecondaryLineWidth, PrimaryLineWidth, LimiterLineWidth });
            // deactivate shader
            if (_shaderSupported && ShaderEnabled)
            {
                _shader.DeactivateShader();
            }
            RenderLabels();
        }

        /// <summary>
        /// The shader and buffers are released on the RC thread.
        /// </summary>
        protected override void Destroy()
        {
            UserInteractive.RunOnRCThread(() =>
            {
                _shader.Dispose();
                _validPointsBuf.Dispose();
                _primaryIndicesBuf.Dispose();
                _secondaryIndicesBuf.Dispose();
                _limiterIndicesBuf.Dispose();
            });
        }
    }
}
