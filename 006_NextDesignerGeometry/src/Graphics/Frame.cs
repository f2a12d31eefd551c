using System;
using System.Collections.Generic;
using System.Drawing;

namespace NextDesignerGeometry.Graphics
{
    /// <summary>
    /// Pixel matrix that represents Hit Surface over camra Screen.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Int matrix that represents camera screen rays hit ids of Mesh triangles in scene.
        /// </summary>
        public int[,] Pixels { get; }

        /// <summary>
        /// Width resolution
        /// </summary>
        public int WidthResolution { get; }

        /// <summary>
        /// Height resolution
        /// </summary>
        public int HeightResolution { get; }

        /// <summary>
        /// Constructor for Frame - needs to have Height and Width resolution
        /// </summary>
        /// <param name="pixels"></param>
        public Frame(int[,] pixels)
        {
            Pixels = pixels;
            // Dimension 1 is width and dimension 0 is height, matching [y, x] indexing.
            WidthResolution = Pixels.GetLength(1);
            HeightResolution = Pixels.GetLength(0);
        }

        public override string ToString()
        {
            return string.Format("Frame with resolution: {0}x{1}", WidthResolution, HeightResolution);
        }

        /// <summary>
        /// Returns number of pixels
        /// </summary>
        /// <returns></returns>
        public long GetNumberOfPixels()
        {
            // The product is computed in int and then widened, so very large frames overflow
            // before the conversion to long.
            return WidthResolution * HeightResolution;
        }

        /// <summary>
        /// Writes Bitmap of mesh family - with various colors that can be determiend - in optimal form per pixel -> pixel represents index of color which determines color of pixel.
        /// </summary>
        public Bitmap ToBitmap(List<Color> meshColors, Color backgroundColor)
        {
            var bitmap = new Bitmap(WidthResolution, HeightResolution);
            try
            {
                for (int y = 0; y < HeightResolution; y++)
                {
                    for (int x = 0; x < WidthResolution; x++)
                    {
                        int pixelValue = Pixels[y, x];
                        // SetPixel takes (x, y) while Pixels is indexed [y, x]; -1 means
                        // background, and any other id must be a valid index into meshColors.
                        bitmap.SetPixel(x, y, pixelValue == -1 ? backgroundColor : meshColors[pixelValue]);
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ArgumentException("Check out if Colors list matches the Frame pixels ids.");
            }
            return bitmap;
        }

        /// <summary>
        /// Returns dictionary - stats of hit elements - MeshIds and number of pixels that they take in image.
        /// </summary>
        /// <returns></returns>
        public SortedDictionary<int, int> GetStatistics()
        {
            var stats = new SortedDictionary<int, int>();
            for (int y = 0; y < HeightResolution; y++)
            {
                for (int x = 0; x < WidthResolution; x++)
                {
                    var pixelValue = Pixels[y, x];
                    // Background pixels (-1) are counted too and, in the sorted dictionary, come
                    // before every mesh id.
                    if (stats.ContainsKey(pixelValue))
                    {
                        stats[pixelValue] += 1;
                    }
                    else
                    {
                        stats.Add(pixelValue, 1);
                    }
                }
            }
            return stats;
        }
    }
}
