/*
 * Groups one central named marker with any number of arrowed lines, each running from that marker
 * to its own end marker, and draws them as one component. Most public properties forward to
 * MainMarker, so they read and write whatever marker is assigned there. ChangeAnchors grows or
 * shrinks the line list to a requested count, and the indexer returns a line's end marker by its
 * place in that list. Rendering draws every anchor line first and the main marker last.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Components
{
    public class AnchoredMarker : GLComponentBase
    {
        public static readonly Color DefaultMainColor = Color.SaddleBrown;
        public static readonly Color DefaultTextColor = Color.Yellow;
        public static readonly float DefaultLineWidth = 2f;

        /// <summary>
        /// List order is the order used by the indexer and by ChangeAnchors, which always adds and
        /// removes at the end.
        /// </summary>
        private readonly List<MarkerLine> _anchorLines = new List<MarkerLine>();

        public AnchoredMarker()
            : this(null, null, new PointF(), DefaultMainColor)
        { }

        public AnchoredMarker(string name)
            : this(name, null, new PointF(), DefaultMainColor)
        { }

        public AnchoredMarker(PointF position)
            : this(null, null, position, DefaultMainColor)
        { }

        public AnchoredMarker(string name, PointF position)
            : this(name, null, position, DefaultMainColor)
        { }

        public AnchoredMarker(string name, PointF position, Color color)
            : this(name, null, position, color)
        { }

        public AnchoredMarker(string name, string info)
            : this(name, info, new PointF(), DefaultMainColor)
        { }

        public AnchoredMarker(string name, string info, PointF position)
            : this(name, info, position, DefaultMainColor)
        { }

        /// <summary>
        /// Every other constructor funnels here with defaults for the missing arguments. No anchor
        /// lines exist until ChangeAnchors is called.
        /// </summary>
        public AnchoredMarker(string name, string info, PointF position, Color color)
        {
            IsEnabled = true;
            MainMarker = new NamedMarker(name, info, position, color);
        }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Must not be null, because the forwarding properties, ChangeAnchors and DoRender all
        /// dereference it.
        /// </summary>
        public NamedMarker MainMarker { get; set; }

        public PointF Position
        {
            get { return MainMarker.Position; }
            set { MainMarker.Position = value; }
        }

        public Color Color
        {
            get { return MainMarker.MarkerColor; }
            set { MainMarker.MarkerColor = value; }
        }

        public string Name
        {
            get { return MainMarker.Name; }
            set { MainMarker.Name = value; }
        }

        public string Info
        {
            get { return MainMarker.Info; }
            set { MainMarker.Info = value; }
        }

        public SizeF TemplateSize
        {
            get { return MainMarker.TemplateSize; }
            set { MainMarker.TemplateSize = value; }
        }

        public Color TemplateColor
        {
            get { return MainMarker.TemplateColor; }
            set { MainMarker.TemplateColor = value; }
        }

        public PointF Vector
        {
            get { return MainMarker.Vector; }
            set { MainMarker.Vector = value; }
        }

        public Color VectorColor
        {
            get { return MainMarker.VectorColor; }
            set { MainMarker.VectorColor = value; }
        }

        public float VectorWidth
        {
            get { return MainMarker.VectorWidth; }
            set { MainMarker.VectorWidth = value; }
        }

        public bool VectorReversed
        {
            get { return MainMarker.VectorReversed; }
            set { MainMarker.VectorReversed = value; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException outside 0..Count-1, which covers any index before
        /// ChangeAnchors has added lines.
        /// </summary>
        public NamedMarker this[int index]
        {
            get { return _anchorLines[index].EndMarker; }
        }

        public IReadOnlyList<MarkerLine> AnchorLines
        {
            // AsReadOnly wraps the live list, so callers see later changes made by ChangeAnchors
            // but cannot add or remove lines themselves.
            get { return _anchorLines.AsReadOnly(); }
        }

        /// <summary>
        /// Appends default lines or removes lines from the end until Count equals count, and lines
        /// that survive keep their settings. For example, with 3 lines ChangeAnchors(5) appends 2,
        /// and a following ChangeAnchors(1) drops the last 4. A count of zero removes every line.
        /// </summary>
        public void ChangeAnchors(int count)
        {
            while (_anchorLines.Count < count)
            {
                // New end markers get the default marker colour and text colour, and the caller
                // positions them, for example through the indexer.
                var marker = new NamedMarker
                {
                    MarkerColor = DefaultMainColor,
                    TextColor = DefaultTextColor
                };

                // Each new line starts at the MainMarker assigned at the time of this call, ends
                // at the new marker, and is drawn with an arrow at that end.
                var anchorLine = new MarkerLine(MainMarker, marker)
                {
                    LineColor = DefaultMainColor,
                    LineWidth = DefaultLineWidth,
                    TextColor = DefaultTextColor,
                    StartMarkerShared = true,
                    EndsWithArrow = true
                };
                _anchorLines.Add(anchorLine);
            }

            while (_anchorLines.Count > count)
            {
                _anchorLines.RemoveAt(_anchorLines.Count - 1);
            }

        }

        /// <summary>
        /// Each anchor line is rendered without checking any flag. The main marker is rendered only
        /// when its own IsEnabled is set, and this component's IsEnabled is not read here.
        /// </summary>
        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService,
            ManagedShader activeShader)
        {
            foreach (var line in _anchorLines)
            {
                line.Render(renderingSettings, renderService);
            }

            if (MainMarker.IsEnabled)
            {
                MainMarker.Render(renderingSettings, renderService);
            }
        }
    }


}
