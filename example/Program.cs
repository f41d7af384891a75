/*
 * The host's part, once for every overlay and HUD: a form with the canvas, each overlay created on
 * it with a little data of its own, and each event written to the console, one line each.
 * Scene units are screen pixels here (ZoomFactor 1); the layout fits a 1200 x 800 canvas.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.HUDs;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var form = new Form { Text = "OpenGLCanvas2DProps example", ClientSize = new Size(1200, 800) };
            var canvas = new GLCanvas2DControl { Dock = DockStyle.Fill };
            form.Controls.Add(canvas);
            // Keys reach the overlays (the image overlay's I, C and P) only while the canvas has focus.
            form.Shown += (s, e) => canvas.Focus();
            canvas.MouseDown += (s, e) => canvas.Focus();
            var colorScale = Texture(10, 1);

            // Image overlays: the mask and the colour map draw at the scene origin, the image beside them.
            var mask = new MaskOverlay(canvas, true) { MaskTexture = Texture(220, 170), Color = Color.Red, Transparency = 0.5f };
            var colorMap = new ColorMapOverlay(canvas, true) { ColorScaleTexture = colorScale, FloatArrayTexture = Texture(140, 100) };
            colorMap.SetRange(0f, 1f);
            var image = new ImageOverlay(canvas, true) { TopLeft = new PointF(250, 10), ImageTexture = Texture(160, 120), PseudoColorsTexture = colorScale };
            image.PropertyChanged += (s, e) => Log($"ImagePropertyChanged inverted={image.Inverted} clippings={image.Clippings} pseudoColors={image.PseudoColors}");
            var stitching = new ImageStitchingOverlay(canvas, true, 2);
            var grid = new PointF?[3, 3];
            for (int y = 0; y < 3; y++) for (int x = 0; x < 3; x++) grid[y, x] = new PointF(x / 2f, y / 2f);
            stitching.SetImageGridData(0, grid, new Point(0, 0), new PointF(0, 0), new PointF(50, 0));
            stitching.SetImageGridData(1, grid, new Point(0, 0), new PointF(60, 40), new PointF(50, 0));
            stitching.SetImageTexture(0, Texture(64, 64));
            stitching.SetImageTexture(1, Texture(64, 64));
            stitching.PropertyChanged += (s, e) => Log($"StitchingPropertyChanged inverted={stitching.Inverted} clippings={stitching.Clippings}");

            // A 4 x 4 lattice: X axis on the top row, Y axis on the left column, limiters on the last ones.
            var lattice = new LatticeOverlay(canvas, true);
            var points = new PointF?[4, 4];
            for (int y = 0; y < 4; y++) for (int x = 0; x < 4; x++) points[y, x] = new PointF(450 + 55 * x, 30 + 45 * y);
            float[] millimetres = { 0f, 5f, 10f, 15f };
            lattice.SetData(points, 0, 0, new[] { 3 }, new[] { 3 }, new int[0], new int[0], millimetres, millimetres, true);

            var custom = new CustomOverlay(canvas, true)
            {
                Dots = Enumerable.Range(0, 5).Select(i => new PointF(730 + 40 * i, 60 + 10 * (i % 2))).ToArray(),
                DotSize = 8f, TemplateSize = new SizeF(18, 18), TemplateColor = Color.White
            };
            custom.Lines.Add(new SimpleLine(new SimpleMarker(new PointF(730, 140)), new SimpleMarker(new PointF(890, 140))) { Text = "custom line" });

            // Second row: quad, rectangle, lines, anchored marker.
            var quads = new QuadsOverlay(canvas, true);
            quads.Quads.Add(new MarkerQuad
            {
                Mode = QuadDisplayType.Outline, Name = "quad",
                Marker0 = { Position = new PointF(50, 240) }, MarkerX = { Position = new PointF(170, 240) },
                MarkerY = { Position = new PointF(50, 340) }, MarkerXy = { Position = new PointF(170, 340) }
            });
            quads.MarkerMoved += (s, e) => Log($"QuadMarkerMoved quad={e.QuadId} corners " +
                $"{P(e.FirstMarkerPosition)} {P(e.SecondMarkerPosition)} {P(e.ThirdMarkerPosition)} {P(e.FourthMarkerPosition)}");
            quads.QuadRotated += (s, e) => Log($"QuadRotated quad={e.QuadId} angle={e.Angle:0.###}");
            quads.QuadSelected += (s, e) => Log($"QuadSelected quad={e.QuadId} at {P(e.Location)}");

            var rectangles = new RectanglesOverlay(canvas, true);
            var rectangle = new CompositeRect(new PointF(300, 290), 120, 100);
            var anchor = new CompositeMarker(new PointF(300, 290)) { IsWidthTrackingEnabled = true };
            anchor.ForceWidthPoints(new PointF(270, 290), new PointF(330, 290));
            rectangle.AnchorMarkers.Add(anchor);
            rectangles.Rectangles.Add(rectangle);
            rectangles.RectangleMoved += (s, e) => Log($"RectangleMoved rectangle={e.RectangleId} at {P(e.RectanglePosition)} " +
                $"size {e.RectangleWidth}x{e.RectangleHeight} divider {P(e.DivLineStartPosition)}-{P(e.DivLineEndPosition)}");
            rectangles.RectangleExpanded += (s, e) => Log($"RectangleExpanded rectangle={e.RectangleId} size={e.RectangleSize}");
            rectangles.WidthMarkerMoved += (s, e) => Log($"WidthMarkerMoved rectangle={e.RectangleId} widthLine={e.WidthLineId} {P(e.StartMarkerPosition)}-{P(e.EndMarkerPosition)}");
            rectangles.RectangleSelected += (s, e) => Log($"RectangleSelected rectangle={e.RectangleId} widthLine={e.WidthLineId} at {P(e.Location)}");

            var lines = new LinesOverlay(canvas, true);
            var divided = new MarkerLine(new NamedMarker("A", new PointF(420, 250)), new NamedMarker("B", new PointF(640, 250))) { EditDividingMarkers = true };
            divided.DivideLine(2);
            var tracked = new MarkerLine(new NamedMarker("C", new PointF(420, 330)), new NamedMarker("D", new PointF(640, 330))) { IsWidthTrackingEnabled = true };
            tracked.ForceWidthPoints(new PointF(530, 305), new PointF(530, 355));
            lines.Lines.Add(divided);
            lines.Lines.Add(tracked);
            lines.MarkerMoved += (s, e) => Log($"LineMarkerMoved line={e.LineId} relative={e.DraggedRelativePosition:0.###} " +
                $"start {P(e.StartMarkerPosition)} end {P(e.EndMarkerPosition)} " +
                $"width {P(e.FirstWidthMarkerPosition)}-{P(e.SecondWidthMarkerPosition)} dividers [{string.Join(" ", e.DividingMarkerPositions.Select(P))}]");
            lines.DividingMarkerMoved += (s, e) => Log($"DividingMarkerMoved line={e.LineId} marker={e.MarkerId} to {P(e.MarkerPosition)}");
            lines.LineSelected += (s, e) => Log($"LineSelected line={e.LineId} at {P(e.Location)}");

            var anchored = new AnchoredMarkersOverlay(canvas, true);
            var anchoredMarker = new AnchoredMarker("M", new PointF(740, 290));
            anchoredMarker.ChangeAnchors(2);
            anchoredMarker[0].Position = new PointF(860, 240);
            anchoredMarker[1].Position = new PointF(860, 340);
            anchored.AnchoredMarkers.Add(anchoredMarker);
            anchored.MarkerMoved += (s, e) => Log($"AnchoredMarkerMoved marker={e.MarkerId} anchor={e.AnchorId} main {P(e.MarkerPosition)} anchor {P(e.AnchorPosition)}");
            anchored.MarkerSelected += (s, e) => Log($"AnchoredMarkerSelected marker={e.MarkerId} anchor={e.AnchorId} at {P(e.Location)}");

            // Third row: perspectives, polygons, composite marker.
            var perspective = new PerspectiveOverlay(canvas, true) { CentralLabel = "perspective", AxisLabel = "X" };
            perspective.Marker0.Position = new PointF(60, 620);
            perspective.MarkerX.Position = new PointF(200, 620);
            perspective.MarkerY.Position = new PointF(60, 480);
            perspective.MarkerXy.Position = new PointF(200, 480);
            perspective.MarkerMoved += (s, e) => Log($"PerspectiveMarkerMoved marker={e.MarkerId} to {P(e.MarkerPosition)}");
            perspective.PerspectiveSelected += (s, e) => Log($"PerspectiveSelected at {P(e.Location)}");

            var separable = new SeparablePerspectiveOverlay(canvas, true);
            separable.Origin.Position = new PointF(280, 620);
            separable.XAxis.EndMarker.Position = new PointF(420, 620);
            separable.YAxis.EndMarker.Position = new PointF(280, 480);
            separable.SystemChanged += (s, e) => Log($"SystemChanged origin {P(separable.Origin.Position)} " +
                $"x {P(separable.XAxis.StartMarker.Position)}-{P(separable.XAxis.EndMarker.Position)} " +
                $"y {P(separable.YAxis.StartMarker.Position)}-{P(separable.YAxis.EndMarker.Position)}");
            separable.SystemSelected += (s, e) => Log($"SystemSelected at {P(e.Location)}");

            var monoArea = new MonoAreaOverlay(canvas, true);
            var colored = new ColoredPolygon(Color.Teal) { Name = "polygon" };
            colored.Nodes.AddRange(new[] { new PointF(480, 480), new PointF(620, 470), new PointF(640, 600), new PointF(540, 640), new PointF(470, 580) }.Select(p => new NodeMarker(p)));
            monoArea.ColoredPolygons.Add(colored);
            monoArea.NodeMoved += (s, e) => Log($"NodeMoved polygon={e.PolygonId} node={e.NodeId} to {P(e.NodePosition)}");
            monoArea.PolygonSelected += (s, e) => Log($"PolygonSelected polygon={e.PolygonId} node={e.NodeId} at {P(e.Location)}");

            var mappedArea = new MappedAreaOverlay(canvas, true) { ColorScaleTexture = colorScale, GrabInteriors = true };
            var valued = new ValuedPolygon { DisplayMode = ValuedPolygonDisplayMode.PolygonWithMesh, ScaleMin = 0f, ScaleMax = 3f, AlwaysShowAutoSelectedNodeValue = true };
            valued.Nodes.AddRange(new[] { new PointF(700, 480), new PointF(840, 480), new PointF(840, 620), new PointF(700, 620) }.Select((p, i) => new NodeMarker(p, i)));
            valued.SetIndices(new uint[] { 0, 1, 2, 0, 2, 3 });
            mappedArea.ValuedPolygons.Add(valued);
            mappedArea.PolygonMovedOrSelected += (s, e) => Log($"PolygonMovedOrSelected polygon={e.PolygonId} at {P(e.Location)}");

            var composites = new CompositeMarkersOverlay(canvas, true);
            var composite = new CompositeMarker("W", new PointF(900, 550)) { IsWidthTrackingEnabled = true };
            composite.ForceWidthPoints(new PointF(900, 510), new PointF(900, 590));
            composites.CompositeMarkers.Add(composite);
            composites.MarkerMoved += (s, e) => Log($"CompositeMarkerMoved marker={e.MarkerId} at {P(e.MarkerPosition)} width {P(e.FirstWidthMarkerPosition)}-{P(e.SecondWidthMarkerPosition)}");
            composites.MarkerSelected += (s, e) => Log($"CompositeMarkerSelected marker={e.MarkerId} at {P(e.Location)}");

            // Two targeter lines in the gaps between the items: one vertical, one horizontal.
            var targeter = new TargeterOverlay(canvas, true);
            targeter.VerticalLineOrigins.Add(new PointF(965, 0));
            targeter.HorizontalLineOrigins.Add(new PointF(0, 705));
            targeter.TargeterMoved += (s, e) => Log($"TargeterMoved vertical {P(targeter.VerticalLineOrigins[0])} horizontal {P(targeter.HorizontalLineOrigins[0])}");

            // HUDs: circular scale top right, histogram under it, linear scale bottom centre, message in the middle.
            new CircularColorScaleHud(canvas, true) { ColorScaleTexture = colorScale, LabelsAsPi = true };
            var random = new Random(1);
            var bytes = Enumerable.Range(0, 20000).Select(i => (byte)((random.Next(256) + random.Next(256)) / 2)).ToArray();
            new HistogramHud(canvas, true) { TopLeft = new PointF(990, 240), ImageData = bytes };
            var linearScale = new LinearColorScaleHud(canvas, true)
            {
                ColorScaleTexture = colorScale, ControlEnabled = true, RangeType = ScaleRangeType.Local,
                LocalMin = 0f, LocalMax = 3f, GlobalMin = -1f, GlobalMax = 5f
            };
            linearScale.ScaleChanged += (s, e) => Log($"ScaleChanged range={e.RangeType} min={e.MinValue} max={e.MaxValue}");
            new MessageHud(canvas, true)
            {
                Message = "Drag any marker, line, polygon, targeter line or HUD; events go to the console." + Environment.NewLine +
                          "Click the canvas, then press I, C or P for the image overlay.",
                TextColor = Color.White, BackgroundEnabled = true
            };

            Application.Run(form);
        }

        private static CountedRef<ManagedTexture> Texture(int width, int height) => new CountedRef<ManagedTexture>(new ManagedTexture(width, height));

        private static string P(PointF point) => $"({point.X:0.#}, {point.Y:0.#})";

        private static string P(PointF? point) => point.HasValue ? P(point.Value) : "-";

        private static void Log(string line) => Console.WriteLine(line);
    }
}
