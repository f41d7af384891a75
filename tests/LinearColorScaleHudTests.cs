/*
 * Drives LinearColorScaleHud through a TestCanvas: each test paints to a bitmap, finds the markers
 * and value labels by their exact drawn colours, then replays mouse input and checks the
 * ScaleChanged events and the hud's properties. Hud gives every test the same starting point: a
 * 0..10 global range holding a 2..8 local range, over a 10-entry colour texture. Tests paint
 * before any mouse input, because the points they press are measured from the rendered image. They
 * cover switching between global and local range with a click, making the range custom with a
 * drag, label placement, turning the scale with a right click and anchoring it by dragging.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DProps.HUDs;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class LinearColorScaleHudTests
    {
        /// <summary>
        /// The local range 2..8 lies inside the global 0..10, so the two ranges put the markers in
        /// different places. The marker drags below scale by this 6-wide local span.
        /// </summary>
        private static LinearColorScaleHud Hud(TestCanvas canvas)
        {
            var hud = new LinearColorScaleHud(canvas, true) { ControlEnabled = true, GlobalMin = 0, GlobalMax = 10, LocalMin = 2, LocalMax = 8 };
            using (var scale = new CountedRef<ManagedTexture>(new ManagedTexture(10, 1)))
            {
                hud.ColorScaleTexture = scale;
            }
            return hud;
        }

        // the min marker is left of or below the scale, the max marker right of or above it
        private static Point MinMarker(Rectangle markers) => new Point(markers.Left + 3, markers.Bottom - 3);

        /// <summary>
        /// Both helpers press 3 pixels inside opposite corners of the markers' combined bounds, so
        /// one box, measured once, gives a separate point on each marker.
        /// </summary>
        private static Point MaxMarker(Rectangle markers) => new Point(markers.Right - 3, markers.Top + 3);

        [Fact]
        public void ClickingAMarkerTogglesTheRangeAndDraggingOneMakesItCustom()
        {
            var canvas = new TestCanvas();
            LinearColorScaleHud hud = Hud(canvas);
            var changes = new List<ScaleChangedEventArgs>();
            hud.ScaleChanged += (sender, e) => changes.Add(e);

            // global range: the markers are off the local min and max
            Bitmap bitmap = canvas.PaintToBitmap();
            // In the global range the markers are drawn in the incorrect colour, so that colour is
            // what finds them in the first paint.
            Rectangle markers = bitmap.BoundsOf(LinearColorScaleHud.DefaultIncorrectMinMaxColor);
            Rectangle labels = bitmap.BoundsOf(ColorScaleHudBase.DefaultLabelColor);
            // A drag with only a start point is a plain click on the min marker; it raises the
            // first event, the switch to the local range.
            canvas.Drag(MouseButtons.Left, MinMarker(markers));
            // After the switch the markers sit on the local min and max in the correct colour, so
            // their bounds are measured again before the next press.
            markers = canvas.PaintToBitmap().BoundsOf(LinearColorScaleHud.DefaultCorrectMinMaxColor);
            // Moving the max marker 10 pixels right, away from the min, turns the range custom and
            // raises the second event.
            canvas.Drag(MouseButtons.Left, MaxMarker(markers), MaxMarker(markers) + new Size(10, 0));

            Assert.True(labels.Top < markers.Top - 15 && labels.Bottom > markers.Bottom + 15); // value labels above and below
            Assert.Equal(2, changes.Count); // the click ending the marker drag toggles nothing
            // The click's event carries the local limits 2 and 8.
            Assert.Equal((ScaleRangeType.Local, 2f, 8f), (changes[0].RangeType, changes[0].MinValue, changes[0].MaxValue));
            Assert.Equal(ScaleRangeType.Custom, changes[1].RangeType);
            Assert.Equal(2f, changes[1].MinValue);
            // Traced: 1.01^10 ≈ 1.10462, so 0.10462 × 6 ≈ 0.6277, and 8 + 0.6277 = 8.6277 compares
            // equal to 8.628 at three decimals.
            Assert.Equal(8.628f, changes[1].MaxValue, 3); // 8 + (1.01^10 - 1) * 6, rounded up
        }

        [Fact]
        public void TheMaxLabelIsDrawnAtTheMaxEndOfA256EntryScale()
        {
            var canvas = new TestCanvas { Size = new Size(673, 120) }; // picks a label step of 254 / 12
            // The range is set directly here; there is no global or local range and no marker
            // control.
            var hud = new LinearColorScaleHud(canvas, true) { MinValue = 0, MaxValue = 254 };
            using (var scale = new CountedRef<ManagedTexture>(new ManagedTexture(256, 1)))
            {
                hud.ColorScaleTexture = scale;
            }

            Rectangle labels = canvas.PaintToBitmap().BoundsOf(ColorScaleHudBase.DefaultLabelColor);

            // "0.000" is centred on the min end, the wider "254.000" as far right on the max end
            Assert.True(labels.Right - hud.Position.X > hud.Position.X - labels.Left);
        }

        /// <summary>
        /// Towards the max is +x on a horizontal scale but -y on a vertical one, where the min is
        /// at the bottom.
        /// </summary>
        [Theory]
        [InlineData(false, 10, 0)]
        [InlineData(true, 0, -10)]
        public void DraggingTheMinMarkerTowardsTheMaxRaisesTheMin(bool vertical, int dx, int dy)
        {
            var canvas = new TestCanvas();
            LinearColorScaleHud hud = Hud(canvas);
            // Local range first, so the markers are drawn in the correct colour at 2 and 8 and
            // BoundsOf can find them.
            hud.RangeType = ScaleRangeType.Local;
            hud.IsVertical = vertical;

            Point marker = MinMarker(canvas.PaintToBitmap().BoundsOf(LinearColorScaleHud.DefaultCorrectMinMaxColor));
            canvas.Drag(MouseButtons.Left, marker, marker + new Size(dx, dy));

            Assert.Equal(ScaleRangeType.Custom, hud.RangeType);
            // Same 10-pixel distance and 6-wide local span as the max drag in the first test,
            // applied to the min.
            Assert.Equal(2.627f, hud.MinValue, 3); // 2 + (1.01^10 - 1) * 6, rounded down
        }

        /// <summary>
        /// Each row gives a starting anchor and orientation and the anchor expected after one right
        /// click. Bottom and right swap, top and left swap, and the top-right corner keeps its
        /// anchor and only changes orientation.
        /// </summary>
        [Theory]
        [InlineData(AnchorStyles.Bottom, false, AnchorStyles.Right)]
        [InlineData(AnchorStyles.Right, true, AnchorStyles.Bottom)]
        [InlineData(AnchorStyles.Top, false, AnchorStyles.Left)]
        [InlineData(AnchorStyles.Left, true, AnchorStyles.Top)]
        [InlineData(AnchorStyles.Top | AnchorStyles.Right, false, AnchorStyles.Top | AnchorStyles.Right)]
        public void RightClickTurnsTheScaleToTheNextEdge(AnchorStyles anchor, bool vertical, AnchorStyles turnedAnchor)
        {
            var canvas = new TestCanvas();
            LinearColorScaleHud hud = Hud(canvas);
            hud.Anchor = anchor;
            hud.IsVertical = vertical;
            // The paint lays the hud out, so Position is where the scale is drawn when the right
            // click lands on it.
            canvas.PaintToBitmap();

            canvas.Drag(MouseButtons.Right, Point.Round(hud.Position));

            Assert.Equal(turnedAnchor, hud.Anchor);
            Assert.Equal(!vertical, hud.IsVertical);
        }

        [Fact]
        public void DraggingTheScaleToTheTopAnchorsItThere()
        {
            var canvas = new TestCanvas();
            LinearColorScaleHud hud = Hud(canvas);
            canvas.PaintToBitmap();
            PointF start = hud.Position;

            // The drag passes through the canvas centre and ends 5 pixels from the top edge.
            canvas.Drag(MouseButtons.Left, Point.Round(start), new Point(200, 150), new Point(200, 5));
            canvas.PaintToBitmap();

            Assert.Equal(AnchorStyles.Top, hud.Anchor);
            Assert.Equal(start.X, hud.Position.X);
            // Traced: a scale 30 pixels above the bottom of the 300-pixel-high canvas, at Y 270,
            // ends at Y 30.
            Assert.Equal(300 - start.Y, hud.Position.Y); // as far from the top as it was from the bottom
        }
    }
}
