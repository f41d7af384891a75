/*
 * Finds the bounding box of one exact colour in a bitmap, for tests that locate drawn items by
 * colour.
 */
using System;
using System.Drawing;

namespace OpenGLCanvas2DProps.Tests
{
    internal static class Pixels
    {
        /// <summary>
        /// The smallest rectangle holding every pixel of exactly this colour; empty when none is.
        /// </summary>
        public static Rectangle BoundsOf(this Bitmap bitmap, Color color)
        {
            // These start values can never come from a pixel, so right staying -1 means no pixel
            // matched.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // ToArgb compares alpha as well, so a pixel with the same RGB but a different
                    // alpha does not count.
                    if (bitmap.GetPixel(x, y).ToArgb() != color.ToArgb()) continue;
                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
            }
            // FromLTRB treats right and bottom as exclusive, hence the +1. Traced: a single match
            // at (5, 7) gives a rectangle at (5, 7) of size 1 by 1.
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }
    }
}
