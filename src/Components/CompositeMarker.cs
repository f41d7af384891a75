/*
 * Pairs a named marker with an optional width line whose two end markers sit on opposite sides of
 * it. The line's direction is ReferenceVector rotated by WidthLineAngle, and its ends lie
 * FirstWidthMarkerDistance along that direction and SecondWidthMarkerDistance against it, both
 * measured from the main marker. End positions are recomputed only when RepositionWidthMarkers
 * runs, so after moving the main marker or changing a distance, the angle or the reference, the
 * caller must call it. ForceWidthPoints works the other way, deriving the distances, and
 * optionally the angle, from two given points before repositioning.
 */
using System;
using System.Drawing;
using System.Windows;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Components
{
    public class CompositeMarker : GLComponentBase
    {
        public static readonly Color DefaultColor = Color.BlueViolet;

        public CompositeMarker()
            : this(null, null, new PointF(), DefaultColor)
        { }

        public CompositeMarker(string name)
            : this(name, null, new PointF(), DefaultColor)
        { }

        public CompositeMarker(PointF position)
            : this(null, null, position, DefaultColor)
        { }

        public CompositeMarker(string name, PointF position)
            : this(name, null, position, DefaultColor)
        { }

        public CompositeMarker(string name, PointF position, Color color)
            : this(name, null, position, color)
        { }

        public CompositeMarker(string name, string info)
            : this(name, info, new PointF(), DefaultColor)
        { }

        public CompositeMarker(string name, string info, PointF position)
            : this(name, info, position, DefaultColor)
        { }

        public CompositeMarker(string name, string info, PointF position, Color color)
        {
            IsEnabled = true;
            MainMarker = new NamedMarker(name, info, position, color);
            // The width line starts disabled, and IsWidthTrackingEnabled toggles it.
            WidthLine = new SimpleLine
            {
                IsEnabled = false
            };
            // The reference is the +X axis and the angle is 90 degrees, so the width direction
            // starts as (0,1). With both distances at their default of zero, the reposition below
            // puts both width markers on the main marker.
            ReferenceVector = new Vector(1, 0);
            WidthLineAngle = (float)(Math.PI / 2);
            RepositionWidthMarkers();
        }

        public bool IsEnabled { get; set; }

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
        /// Assigned only in the constructor. FirstWidthMarker and SecondWidthMarker are its start
        /// and end markers.
        /// </summary>
        public SimpleLine WidthLine { get; private set; }

        public float FirstWidthMarkerDistance { get; set; }

        public float SecondWidthMarkerDistance { get; set; }

        public bool IsWidthTrackingEnabled
        {
            get { return WidthLine.IsEnabled; }
            set { WidthLine.IsEnabled = value; }
        }

        public SimpleMarker FirstWidthMarker
        {
            get { return WidthLine.StartMarker; }
        }

        public SimpleMarker SecondWidthMarker
        {
            get { return WidthLine.EndMarker; }
        }

        internal Vector ReferenceVector { get; set; }

        internal float WidthLineAngle { get; set; }

        /// <summary>
        /// Rotates ReferenceVector by WidthLineAngle radians using the standard 2D rotation. For
        /// example, reference (1,0) and angle pi/2 give (0,1), while reference (0,1) with the same
        /// angle gives (-1,0). The result keeps the reference's length, so a reference that is not
        /// unit length scales both marker distances.
        /// </summary>
        internal Vector WidthLineDirection
        {
            get
            {
                var cos = (float) Math.Cos(WidthLineAngle);
                var sin = (float) Math.Sin(WidthLineAngle);
                return new Vector(ReferenceVector.X*cos - ReferenceVector.Y*sin,
                    ReferenceVector.X*sin + ReferenceVector.Y*cos);
            }
        }

        /// <summary>
        /// Places the first marker at main + direction * first distance and the second at main -
        /// direction * second distance. For example, main (10,10), direction (0,1) and distances 3
        /// and 5 give (10,13) and (10,5).
        /// </summary>
        public void RepositionWidthMarkers()
        {
            var direction = WidthLineDirection;
            FirstWidthMarker.Position = new PointF(
                MainMarker.Position.X + (float) direction.X*FirstWidthMarkerDistance,
                MainMarker.Position.Y + (float) direction.Y*FirstWidthMarkerDistance);

            SecondWidthMarker.Position = new PointF(
                MainMarker.Position.X - (float) direction.X*SecondWidthMarkerDistance,
                MainMarker.Position.Y - (float) direction.Y*SecondWidthMarkerDistance);
        }

        public void ForceWidthPoints(PointF widthPoint1, PointF widthPoint2)
        {
            // The public form always recomputes the angle from the first point.
            ForceWidthPoints(widthPoint1, widthPoint2, true);
        }

        /// <summary>
        /// Only the lengths from the main marker to each point are kept. The second point's
        /// direction is therefore dropped, and the second marker is placed
        /// SecondWidthMarkerDistance against WidthLineDirection rather than at the given point.
        /// With adjustDirection set, the angle becomes ComputeOrientedAngle from the reference to
        /// the first point. Without it, the old angle is kept and only the distances change.
        /// </summary>
        internal void ForceWidthPoints(PointF firstWidthPoint, PointF secondWidthPoint, bool adjustDirection)
        {
            var firstWidthVector = new Vector(firstWidthPoint.X - MainMarker.Position.X,
                firstWidthPoint.Y - MainMarker.Position.Y);
            var secondWidthVector = new Vector(secondWidthPoint.X - MainMarker.Position.X,
                secondWidthPoint.Y - MainMarker.Position.Y);
            FirstWidthMarkerDistance = (float) firstWidthVector.Length;
            SecondWidthMarkerDistance = (float) secondWidthVector.Length;

            if (adjustDirection)
            {
                WidthLineAngle = CanvasUtils.ComputeOrientedAngle(ReferenceVector, firstWidthVector);
            }

            RepositionWidthMarkers();
        }

        /// <summary>
        /// The main marker and the width line each draw only when their own IsEnabled is set, and
        /// this component's IsEnabled is not read here.
        /// </summary>
        protected override void DoRender(GLRenderingSettings renderingSettings, GLRenderingService2D renderService,
            ManagedShader activeShader)
        {
            if (MainMarker.IsEnabled)
            {
                MainMarker.Render(renderingSettings, renderService);
            }

            if (WidthLine.IsEnabled)
            {
                WidthLine.Render(renderingSettings, renderService);
            }
        }
    }
}
