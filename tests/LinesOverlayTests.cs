/*
 * Covers LinesOverlay mouse handling on a painted canvas and MarkerLine geometry without a canvas.
 * Each LinesOverlayTests instance owns one horizontal line with id 0 and collects the MarkerMoved
 * events in _moves, so every test starts from the same line. MarkerLineTests calls MarkerLine
 * directly and checks dividing markers, segment linking, width points and the middle marker's
 * relative position.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvas2DProps.Overlays;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class LinesOverlayTests
    {
        private readonly TestCanvas _canvas = new TestCanvas();
        private readonly LinesOverlay _overlay;
        /// <summary>
        /// 200 pixels long along y = 100. This length sets the relative positions that the tests
        /// below check.
        /// </summary>
        private readonly MarkerLine _line = new MarkerLine(new NamedMarker(new PointF(100, 100)), new NamedMarker(new PointF(300, 100)));
        private readonly List<LineChangedEventArgs> _moves = new List<LineChangedEventArgs>();

        public LinesOverlayTests()
        {
            _overlay = new LinesOverlay(_canvas, true);
            _overlay.Lines.Add(_line);
            _overlay.MarkerMoved += (sender, e) => _moves.Add(e);
        }

        [Fact]
        public void DraggingEndMarkersMovesThemAndClickSelectsTheLine()
        {
            var selections = new List<LineSelectedEventArgs>();
            _overlay.LineSelected += (sender, e) => selections.Add(e);
            // Paint before dragging, so the markers exist where the presses land.
            _canvas.PaintToBitmap();

            // The end marker is dragged first and the start marker second, so _moves[0] and
            // _moves[1] are the end drag and the start drag.
            _canvas.Drag(MouseButtons.Left, new Point(300, 100), new Point(300, 140));
            _canvas.Drag(MouseButtons.Left, new Point(100, 100), new Point(110, 90));

            Assert.Equal(0, _moves[0].LineId);
            Assert.Equal(new PointF(100, 100), _moves[0].StartMarkerPosition);
            Assert.Equal(new PointF(300, 140), _moves[0].EndMarkerPosition);
            Assert.Equal(new PointF(110, 90), _moves[1].StartMarkerPosition);
            // Grabbed points are reported by relative position along the line: 1 for the end
            // marker and 0 for the start.
            Assert.Equal(new[] { 1f, 0f }, _moves.ConvertAll(moved => moved.DraggedRelativePosition));
            Assert.Equal(new[] { 0, 0 }, selections.ConvertAll(selected => selected.LineId));
        }

        [Fact]
        public void DraggingTheLineMovesBothEnds()
        {
            _canvas.PaintToBitmap();

            // The press at x 150 is 50 of 200 pixels from the start, a relative position of 0.25.
            // The drag moves both ends by (0, 20).
            _canvas.Drag(MouseButtons.Left, new Point(150, 100), new Point(150, 120));

            Assert.Equal(new PointF(100, 120), _line.StartMarker.Position);
            Assert.Equal(new PointF(300, 120), _line.EndMarker.Position);
            Assert.Equal(0.25f, Assert.Single(_moves).DraggedRelativePosition);
        }

        [Fact]
        public void DraggingTheMiddleMarkerSlidesItAlongTheLine()
        {
            // A vertical width line through x 200 puts the middle marker at the line's midpoint.
            _line.ForceWidthPoints(new PointF(200, 80), new PointF(200, 120));
            _canvas.PaintToBitmap();

            // Only the part of the drag along the line counts. Traced: x 250 is (250 - 100) / 200
            // = 0.75 along, and the 30-pixel vertical part is dropped.
            _canvas.Drag(MouseButtons.Left, new Point(200, 100), new Point(250, 130));

            Assert.Equal(0.75f, _line.MiddleMarkerRelPos);
            // -1 marks the middle marker as the grabbed point instead of a place on the line.
            Assert.Equal(-1, Assert.Single(_moves).DraggedRelativePosition);
            PointAssert.Near(new PointF(250, 120), _moves[0].FirstWidthMarkerPosition.Value);
        }

        /// <summary>
        /// The second width point (200, 120) is dragged by (30, 30). Locked, it keeps only the part
        /// along the vertical width line and lands on (200, 150). Unlocked, it follows the mouse to
        /// (230, 150).
        /// </summary>
        [Theory]
        [InlineData(true, 200, 150)]
        [InlineData(false, 230, 150)]
        public void DraggingAWidthMarkerFollowsTheMouseOnlyAlongTheWidthLineWhenRotationIsLocked(bool lockRotation, float x, float y)
        {
            _overlay.LockWidthRotation = lockRotation;
            _line.ForceWidthPoints(new PointF(200, 80), new PointF(200, 120));
            _canvas.PaintToBitmap();

            _canvas.Drag(MouseButtons.Left, new Point(200, 120), new Point(230, 150));

            PointAssert.Near(new PointF(x, y), Assert.Single(_moves).FirstWidthMarkerPosition.Value);
        }

        [Fact]
        public void DraggingADividingMarkerReportsItsIndexAndPosition()
        {
            // One dividing marker lands at the midpoint (200, 100), and EditDividingMarkers lets
            // it be dragged.
            _line.DivideLine(1);
            _line.EditDividingMarkers = true;
            var dividingMoves = new List<DividingMarkerChangedEventArgs>();
            _overlay.DividingMarkerMoved += (sender, e) => dividingMoves.Add(e);
            _canvas.PaintToBitmap();

            _canvas.Drag(MouseButtons.Left, new Point(200, 100), new Point(210, 130));

            DividingMarkerChangedEventArgs moved = Assert.Single(dividingMoves);
            // Index 0 is the only dividing marker; the reported position is the drag's end point,
            // vertical part included.
            Assert.Equal(0, moved.MarkerId);
            Assert.Equal(new PointF(210, 130), moved.MarkerPosition);
        }
    }

    public class MarkerLineTests
    {
        /// <summary>
        /// 30 pixels long on the x axis, so dividing it into n + 1 equal parts gives whole-number
        /// marker positions.
        /// </summary>
        private readonly MarkerLine _line = new MarkerLine(new NamedMarker(new PointF(0, 0)), new NamedMarker(new PointF(30, 0)));

        [Fact]
        public void DivideLineWithoutSpanLinksAllMarkersFromStartToEnd()
        {
            _line.DivideLine(2);

            Assert.Equal(new[] { new PointF(10, 0), new PointF(20, 0) }, System.Array.ConvertAll(_line.DividingMarkers, marker => marker.Position));
            // Three segments chain start, first dividing marker, second dividing marker and end.
            Assert.Equal(3, _line.LineSegments.Length);
            Assert.Same(_line.StartMarker, _line.LineSegments[0].StartMarker);
            Assert.Same(_line.EndMarker, _line.LineSegments[2].EndMarker);
        }

        /// <summary>
        /// Four dividing markers sit at x 6, 12, 18 and 24. Span 2 links markers two apart, the
        /// first segment being marker 0 to marker 2, and gives 2 segments. Spans 4 and 0 give none.
        /// </summary>
        [Theory]
        [InlineData(2, 2)]
        [InlineData(4, 0)]
        [InlineData(0, 0)]
        public void DivideLineWithSpanLinksDividingMarkersThatFarApart(int span, int segments)
        {
            _line.DivideLine(4, span);

            Assert.Equal(segments, _line.LineSegments.Length);
            if (segments > 0)
            {
                Assert.Same(_line.DividingMarkers[0], _line.LineSegments[0].StartMarker);
                Assert.Same(_line.DividingMarkers[2], _line.LineSegments[0].EndMarker);
            }
        }

        [Fact]
        public void ForceWidthPointsPutsTheMiddleMarkerWhereTheWidthLineCrosses()
        {
            var line = new MarkerLine(new NamedMarker(new PointF(0, 0)), new NamedMarker(new PointF(10, 0)));

            // Traced: the width line x = 3 crosses the line at (3, 0), 3 / 10 = 0.3 of the way
            // along.
            line.ForceWidthPoints(new PointF(3, -2), new PointF(3, 2));

            Assert.Equal(0.3f, line.MiddleMarkerRelPos, 5);
            PointAssert.Near(new PointF(3, 0), line.MiddleMarker.Position);
        }

        [Fact]
        public void ForceWidthPointsParallelToTheLineKeepsTheOldPosition()
        {
            _line.MiddleMarkerRelPos = 0.2f;

            // The width line y = 5 never crosses the line, so 0.2 stays. Traced: 0.2 × 30 = 6,
            // giving (6, 0).
            _line.ForceWidthPoints(new PointF(0, 5), new PointF(30, 5));

            Assert.Equal(0.2f, _line.MiddleMarkerRelPos);
            PointAssert.Near(new PointF(6, 0), _line.MiddleMarker.Position);
        }

        [Fact]
        public void WidthTrackingIsOffWhileTheRelativePositionIsOutOfRange()
        {
            // 1.5 lies past the end of the line, and the later attempt to enable tracking leaves
            // it off.
            _line.MiddleMarkerRelPos = 1.5f;
            _line.IsWidthTrackingEnabled = true;

            Assert.False(_line.IsWidthTrackingEnabled);
        }
    }
}
