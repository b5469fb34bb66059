// Stand-in for Emgu.CV 2.x DenseHistogram: a one-dimensional histogram over the first channel.
using System;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public class MatND<TDepth> where TDepth : struct
    {
        internal MatND(int size) { ManagedArray = new TDepth[size]; }
        public Array ManagedArray { get; private set; }
    }

    public class DenseHistogram
    {
        private readonly RangeF range;

        public DenseHistogram(int binSize, RangeF range)
        {
            this.range = range;
            MatND = new MatND<float>(binSize);
        }

        public MatND<float> MatND { get; private set; }

        /// <summary>Counts the pixels of the images (where the mask, if any, is non-zero) into the bins.</summary>
        public void Calculate<TDepth>(Image<Gray, TDepth>[] imgs, bool accumulate, Image<Gray, byte> mask) where TDepth : struct
        {
            float[] bins = (float[])MatND.ManagedArray;
            if (!accumulate) Array.Clear(bins, 0, bins.Length);
            foreach (Image<Gray, TDepth> img in imgs)
                for (int y = 0; y < img.Height; y++)
                    for (int x = 0; x < img.Width; x++)
                    {
                        if (mask != null && mask.Data[y, x, 0] == 0) continue;
                        int bin = (int)Math.Floor((Depth<TDepth>.ToDouble(img.Data[y, x, 0]) - range.Min) * bins.Length / (range.Max - range.Min));
                        if (bin >= 0 && bin < bins.Length) bins[bin]++;
                    }
        }
    }
}
