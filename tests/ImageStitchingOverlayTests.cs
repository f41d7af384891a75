/*
 * Tests the stitching overlay, which draws several images, each from a grid of points and its own
 * texture. The tests cover when it becomes active, the bounds it reports and the triangle indices
 * of a mesh. They also cover argument checks and what Reinit keeps. A nested subclass reads the
 * last texture set on the shader and, through reflection, the private per-image mesh data.
 */
using System;
using System.Drawing;
using System.Reflection;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Overlays;
using OpenGLCanvasBase;
using Xunit;

namespace OpenGLCanvas2DProps.Tests
{
    public class ImageStitchingOverlayTests
    {
        private sealed class ProbedStitchingOverlay : ImageStitchingOverlay
        {
            public ProbedStitchingOverlay(IUserInteractive canvas, int imageCount) : base(canvas, true, imageCount) { }

            public object DrawnTextureId => Shader.Uniforms["image"];

            /// <summary>The triangle indices of an image's mesh (a private field, read by reflection).</summary>
            public uint[] Mesh(int imageIndex) => ((ImageGridData[])typeof(ImageStitchingOverlay)
                .GetField("_imageDataArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this))[imageIndex].Indices;
        }

        /// <summary>
        /// Builds a 2 by 2 grid indexed [y, x] holding (x, y), optionally with one corner left
        /// null.
        /// </summary>
        private static PointF?[,] Grid(int missingY = -1, int missingX = -1)
        {
            var grid = new PointF?[2, 2];
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 2; x++)
                    grid[y, x] = y == missingY && x == missingX ? (PointF?)null : new PointF(x, y);
            return grid;
        }

        /// <summary>
        /// Each call makes a new 32 by 32 texture in its own counted handle.
        /// </summary>
        private static CountedRef<ManagedTexture> Texture() => new CountedRef<ManagedTexture>(new ManagedTexture(32, 32));

        [Fact]
        public void ImagesWithMeshesAndTexturesMakeItActiveOverTheirPositionsAndClearedOnesAreNotDrawn()
        {
            var canvas = new TestCanvas();
            var overlay = new ProbedStitchingOverlay(canvas, 2);
            overlay.SetImageGridData(0, Grid(), new Point(0, 0), new PointF(-10, -5), new PointF(20, 0));
            overlay.SetImageGridData(1, Grid(), new Point(1, 0), new PointF(20, 0), new PointF(20, 0));
            using (CountedRef<ManagedTexture> first = Texture(), second = Texture())
            {
                overlay.SetImageTexture(0, first);
                // One image with a texture is not enough; the overlay is expected active only once
                // both images have theirs.
                Assert.False(overlay.Active);
                overlay.SetImageTexture(1, second);
            }
            Assert.True(overlay.Active);
            // The expected bounds run from (-10, -5) over 30 by 25, that is x from -10 to 20 and y
            // from -5 to 20.
            Assert.Equal(new PointF(-10, -5), overlay.TopLeft);
            Assert.Equal(new SizeF(30, 25), overlay.OverlaySize);
            // The single cell of a 2 by 2 grid is expected as two triangles that share vertices 1
            // and 2.
            Assert.Equal(new uint[] { 0, 2, 1, 1, 2, 3 }, overlay.Mesh(0));

            canvas.PaintToBitmap();
            // The image uniform holds the texture set during the paint: image 0's before clearing,
            // and image 1's after image 0's grid data is cleared.
            Assert.Equal(overlay.GetImageTexture(0).Value.Identifier, overlay.DrawnTextureId);
            overlay.ClearImageGridData(0);
            canvas.PaintToBitmap();
            Assert.Equal(overlay.GetImageTexture(1).Value.Identifier, overlay.DrawnTextureId);
        }

        [Fact]
        public void ReinitAndSetImageGridDataRejectBadArguments()
        {
            var overlay = new ImageStitchingOverlay(new TestCanvas(), true);

            // Zero images is out of range, and a null grid is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => overlay.Reinit(0));
            Assert.Throws<ArgumentNullException>(() => overlay.SetImageGridData(0, null, Point.Empty, PointF.Empty, new PointF(1, 0)));
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0)]
        [InlineData(1, 1)]
        [InlineData(0, 1)]
        public void AGridCellWithAMissingCornerGetsNoTriangles(int missingY, int missingX)
        {
            var overlay = new ProbedStitchingOverlay(new TestCanvas(), 1);

            overlay.SetImageGridData(0, Grid(missingY, missingX), Point.Empty, PointF.Empty, new PointF(1, 0));

            // Whichever of the four corners of the only cell is null, no triangle is expected.
            Assert.Empty(overlay.Mesh(0));
        }

        [Fact]
        public void ReinitKeepsTheTexturesOfTheImagesItKeeps()
        {
            var overlay = new ImageStitchingOverlay(new TestCanvas(), true, 1);
            using (CountedRef<ManagedTexture> texture = Texture())
            {
                overlay.SetImageTexture(0, texture);
            }

            // Growing to two images adds one without a texture, so the overlay goes inactive. Back
            // at one, image 0 keeps its texture, which alone makes the overlay active again even
            // without grid data.
            overlay.Reinit(2);
            Assert.False(overlay.Active);
            overlay.Reinit(1);
            Assert.True(overlay.Active);
        }
    }
}
