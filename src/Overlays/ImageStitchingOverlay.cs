/*
 * Draws several images as textured triangle meshes, then tints the areas where they overlap. Each
 * image slot gets a grid of optional texture coordinates. SetImageGridData turns that grid into
 * positions and triangle indices on the CPU and marks the slot dirty. RenderImage uploads dirty
 * slots to their vertex and element buffers, draws them with stencil writing enabled, and then
 * fills stencil-overlap pixels across the combined bounding box with OverlapColor. Reinit must
 * size the slots before any per-index call, because every per-slot array starts empty. GPU buffers
 * and textures are created and released through RunOnRCThread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.Overlays
{
    public class ImageStitchingOverlay : ImageOverlayBase
    {
        public static readonly Color DefaultOverlapColor = Color.Yellow;

        public ImageStitchingOverlay(IUserInteractive userInteraction, bool autoRefresh, int initImageCount = 0)
            : base(userInteraction, autoRefresh)
        {
            if (initImageCount > 0)
            {
                Reinit(initImageCount);
            }
            // The alpha of 127 keeps the overlap tint translucent, so the images underneath stay
            // visible.
            OverlapColor = Color.FromArgb(127, DefaultOverlapColor);
        }

        public Color OverlapColor { get; set; }

        private ImageGridData[] _imageDataArray = new ImageGridData[0];

        private bool[] _refreshBuffers = new bool[0];
        private ManagedGenericArrayBuffer[] _imageGridVbos = new ManagedGenericArrayBuffer[0];
        private ManagedElementArrayBuffer[] _imageGridEbos = new ManagedElementArrayBuffer[0];

        private CountedRef<ManagedTexture>[] _imageTextures = new CountedRef<ManagedTexture>[0];

        public override bool Active
        {
            // This is true only when at least one slot exists and every slot holds a texture.
            // RenderImage reads each slot's texture without a null check.
            get
            {
                if (_imageTextures.Any())
                {
                    return _imageTextures.All(item => item != null);
                }
                return false;
            }
        }

        #region Initialization/Destruction

        /// <summary>
        /// Buffers and textures in slots below both the old and new counts are kept, while grid
        /// data and dirty flags are reset for every slot. For example, going from 3 to 5 keeps
        /// slots 0–2 and creates buffers for 3 and 4. Going from 5 to 2 releases slots 2–4.
        /// </summary>
        public void Reinit(int imageCount)
        {
            if (imageCount <= 0)
            {
                throw new ArgumentOutOfRangeException("imageCount");
            }
            _imageDataArray = new ImageGridData[imageCount];
            _refreshBuffers = new bool[imageCount];

            var oldImageCount = _imageTextures.Length;
            //Delete
            UserInteractive.RunOnRCThread(() =>
              {
                  for (int i = imageCount; i < oldImageCount; ++i)
                  {
                      _imageGridVbos[i].Dispose();
                      _imageGridEbos[i].Dispose();
                      RemoveImageTextureIfAny(i);
                  }
              });
            //Resize
            _imageGridVbos = _imageGridVbos.Take(Math.Min(oldImageCount, imageCount)).Concat(new ManagedGenericArrayBuffer[Math.Max(imageCount - oldImageCount, 0)]).ToArray();
            _imageGridEbos = _imageGridEbos.Take(Math.Min(oldImageCount, imageCount)).Concat(new ManagedElementArrayBuffer[Math.Max(imageCount - oldImageCount, 0)]).ToArray();
            _imageTextures = _imageTextures.Take(Math.Min(oldImageCount, imageCount)).Concat(new CountedRef<ManagedTexture>[Math.Max(imageCount - oldImageCount, 0)]).ToArray();
            //Create
            UserInteractive.RunOnRCThread(() =>
              {
                  for (int i = oldImageCount; i < imageCount; ++i)
                  {
                      _imageGridVbos[i] = new ManagedGenericArrayBuffer(true);
                      _imageGridEbos[i] = new ManagedElementArrayBuffer(true);
                  }
              });
        }

        protected override void Destroy()
        {
            UserInteractive.RunOnRCThread(() =>
            {
                foreach (var vbo in _imageGridVbos)
                {
                    vbo.Dispose();
                }
                foreach (var ebo in _imageGridEbos)
                {
                    ebo.Dispose();
                }
                for (int i = 0; i < _imageTextures.Length; ++i)
                {
                    RemoveImageTextureIfAny(i);
                }
            });
            base.Destroy();
        }

        #endregion

        #region Action

        public void ClearImageGridData(int imageIndex)
        {
            // The default value leaves Positions null, so UpdateOverlayMetrics skips this slot.
            // Reallocating to zero leaves both buffers empty, so RenderImage draws nothing for it.
            _imageDataArray[imageIndex] = default(ImageGridData);
            _refreshBuffers[imageIndex] = false;
            _imageGridVbos[imageIndex].Reallocate(0);
            _imageGridEbos[imageIndex].Reallocate(0);
        }

        public void SetImageGridData(int imageIndex, PointF?[,] texCoordGrid, Point originCoords, PointF originOffset, PointF xAxisStep)
        {
            // The default y step is the x step rotated by 90 degrees: (-Y, X). An x step of (2, 0)
            // gives a y step of (0, 2).
            SetImageGridData(imageIndex, texCoordGrid, originCoords, originOffset, xAxisStep, new PointF(-xAxisStep.Y, xAxisStep.X));
        }

        /// <summary>
        /// Grid rows are y and columns are x. Null entries are holes that get no vertex and are not
        /// part of any triangle.
        /// </summary>
        public void SetImageGridData(int imageIndex, PointF?[,] texCoordGrid, Point originCoords, PointF originOffset, PointF xAxisStep, PointF yAxisStep)
        {
            if (texCoordGrid == null)
            {
                throw new ArgumentNullException("texCoordGrid");
            }

            // The vertex position is originOffset + (x - originCoords.X) * xAxisStep + (y -
            // originCoords.Y) * yAxisStep. With origin (1, 1), offset (10, 5) and steps (2, 0) and
            // (0, 2), cell x = 3, y = 1 gives (14, 5).
            int w = texCoordGrid.GetLength(1);
            int h = texCoordGrid.GetLength(0);
            var rawPositionUnrenderedList = new List<PointF>(w * h);
            var rawTexCoordUnrenderedList = new List<PointF>(w * h);
            // This maps each grid cell to its compact vertex number. The number counts only
            // non-null cells in row-major order, so holes don't waste vertex slots.
            var imageIndexMap = new uint?[h, w];
            uint currentIndex = 0;
            for(int y = 0; y < h; ++y)
            {
                var normalizedY = y - originCoords.Y;
                var yOrigin = new PointF(yAxisStep.X * normalizedY, yAxisStep.Y * normalizedY);
                for(int x = 0; x < w; ++x)
                {
                    var texCoord = texCoordGrid[y, x];
                    if (texCoord.HasValue)
                    {
                        var normalizedX = x - originCoords.X;
                        var xOffset = new PointF(xAxisStep.X * normalizedX, xAxisStep.Y * normalizedX);
                        var position = new PointF(xOffset.X + yOrigin.X + originOffset.X, xOffset.Y + yOrigin.Y + originOffset.Y);
                        rawPositionUnrenderedList.Add(position);
                        rawTexCoordUnrenderedList.Add(texCoord.Value);
                        imageIndexMap[y, x] = currentIndex;
                        ++currentIndex;
                    }
                }
            }

            var rawIndexList = new List<uint>((w - 1) * (h - 1) * 4);
            // A cell becomes a quad only when all four corners exist. Its two triangles are
            // topLeft-bottomLeft-topRight and topRight-bottomLeft-bottomRight, so both share the
            // same winding.
            for (var y = 0; y < h - 1; ++y)
            {
                for (int x = 0; x < w - 1; ++x)
                {
                    var topLeft = imageIndexMap[y, x];
                    if (topLeft.HasValue)
                    {
                        var bottomLeft = imageIndexMap[y + 1, x];
                        if (bottomLeft.HasValue)
                        {
                            var bottomRight = imageIndexMap[y + 1, x + 1];
                            if (bottomRight.HasValue)
                            {
                                var topRight = imageIndexMap[y, x + 1];
                                if (topRight.HasValue)
                                {
                                    rawIndexList.Add(topLeft.Value);
                                    rawIndexList.Add(bottomLeft.Value);
                                    rawIndexList.Add(topRight.Value);
                                    rawIndexList.Add(topRight.Value);
                                    rawIndexList.Add(bottomLeft.Value);
                                    rawIndexList.Add(bottomRight.Value);
                                }
                            }
                        }
                    }
                }
            }

            _imageDataArray[imageIndex] = new ImageGridData
                                              {
                                                  Positions = rawPositionUnrenderedList.ToArray(),
                                                  TexCoords = rawTexCoordUnrenderedList.ToArray(),
                                                  Indices = rawIndexList.ToArray()
                                              };
            // The bounding box is recomputed over all slots, because it sets the area later tinted
            // for overlap.
            UpdateOverlayMetrics();

            // The upload is deferred to RenderImage, which runs where the GPU buffers can be
            // written.
            _refreshBuffers[imageIndex] = true;
            AutoRefreshWindow();
        }

        public CountedRef<ManagedTexture> GetImageTexture(int index)
        {
            return _imageTextures[index];
        }

        /// <summary>
        /// Any texture already in the slot is released first. A non-null value is stored as a Copy
        /// of the counted reference, so the caller still owns and must dispose its own reference.
        /// </summary>
        public void SetImageTexture(int index, CountedRef<ManagedTexture> value)
        {
            RemoveImageTextureIfAny(index);
            if (value != null)
            {
                _imageTextures[index] = value.Copy();
            }
            if (Active)
            {
                AutoRefreshWindow();
            }
        }

        /// <summary>
        /// The min/max start values are inverted, so if no slot has positions, minX stays above
        /// maxX. TopLeft and OverlaySize then fall back to empty.
        /// </summary>
        private void UpdateOverlayMetrics()
        {
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minY = float.MaxValue;
            var maxY = float.MinValue;
            foreach (var imageGrid in _imageDataArray)
            {
                if (imageGrid.Positions != null)
                {
                    foreach (var position in imageGrid.Positions)
                    {
                        minX = Math.Min(minX, position.X);
                        maxX = Math.Max(maxX, position.X);
                        minY = Math.Min(minY, position.Y);
                        maxY = Math.Max(maxY, position.Y);
                    }
                }
            }
            TopLeft = minX <= maxX ? new PointF(minX, minY) : PointF.Empty;
            OverlaySize = minX <= maxX ? new SizeF(maxX - minX, maxY - minY) : SizeF.Empty;
        }

        private void RemoveImageTextureIfAny(int index)
        {
            if (_imageTextures[index] != null)
            {
                _imageTextures[index].Dispose();
                _imageTextures[index] = null;
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// Stencil writing is on while the images draw, so pixels drawn more than once can be found
        /// later as overlap.
        /// </summary>
        protected override void RenderImage()
        {
            RenderService.EnableStencilWrite();
            
            // Slots are drawn from the last index to the first, so lower-indexed images end up on
            // top.
            for (int i = _imageTextures.Length - 1; i >= 0; --i)
            {
                var imageVbo = _imageGridVbos[i];
                var imageEbo = _imageGridEbos[i];

                if (_refreshBuffers[i])
                {
                    var imageData = _imageDataArray[i];
                    // The single buffer holds every position as x, y, z triples first, then every
                    // texture coordinate as u, v pairs. That is why the texture coordinates are
                    // loaded at offset Positions.Length * 3.
                    imageVbo.Reallocate(imageData.Positions.Length * 3 + imageData.TexCoords.Length * 2);
                    // Every vertex gets the same depth, RenderService.ZIndex, because the grid
                    // only supplies 2D positions.
                    imageVbo.LoadVertices(imageData.Positions.SelectMany(item => new[] { item.X, item.Y, RenderService.ZIndex }).ToArray(), 3, 0);
                    imageVbo.LoadTextureCoords(imageData.TexCoords.SelectMany(item => new[] { item.X, item.Y }).ToArray(), imageData.Positions.Length * 3);
                    imageEbo.LoadIndices(imageData.Indices);
                    _refreshBuffers[i] = false;
                }

                // Slots that were never filled or were cleared have empty buffers and are skipped.
                if (!imageVbo.Empty && !imageEbo.Empty)
                {
                    // The slot's texture is bound to sampler unit 0 as "image" for this slot's
                    // triangles only.
                    Shader.SetUniformSampler2D("image", _imageTextures[i].Value.Identifier, 0);
                    imageVbo.Activate();
                    imageEbo.Render(GLPrimitiveType.Triangles);
                    imageVbo.Deactivate();
                }
            }

            // The image shader is turned off before the overlap quad, which is drawn by
            // RenderService.
            Shader.DeactivateShader();

            // Only the pixels the stencil marks as overlap inside TopLeft and OverlaySize are
            // filled with OverlapColor.
            RenderService.RenderOrthoQuadOnStencilOverlap(TopLeft, OverlaySize, OverlapColor);
        }

        #endregion
    }
}
