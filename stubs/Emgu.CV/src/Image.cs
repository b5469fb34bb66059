// Stand-in for Emgu.CV 2.x Image<TColor, TDepth>: the pixel operations the gesture parts call,
// done on a managed [row, column, channel] array; operations read the ROI when one is set.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public class Image<TColor, TDepth> where TColor : struct, IColor where TDepth : struct
    {
        private static readonly Func<TDepth, double> ToDouble = Depth<TDepth>.ToDouble;
        private static readonly Func<double, TDepth> FromDouble = Depth<TDepth>.FromDouble;
        private Rectangle? roi;

        public Image(int width, int height)
        {
            Data = new TDepth[height, width, new TColor().Dimension];
        }

        /// <summary>Loads an image file; colour images keep R, G, B in channels 0, 1, 2.</summary>
        public Image(string fileName)
        {
            using (Bitmap bmp = new Bitmap(fileName))
            {
                Data = new TDepth[bmp.Height, bmp.Width, new TColor().Dimension];
                byte[] bgr = Lock(bmp, ImageLockMode.ReadOnly, null);
                int stride = bgr.Length / bmp.Height;
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        for (int c = 0; c < NumberOfChannels; c++)
                            Data[y, x, c] = FromDouble(NumberOfChannels == 1
                                ? (bgr[y * stride + x * 3] + bgr[y * stride + x * 3 + 1] + bgr[y * stride + x * 3 + 2]) / 3.0
                                : bgr[y * stride + x * 3 + 2 - c]);
            }
        }

        /// <summary>Merges single-channel images into the channels of one image.</summary>
        public Image(Image<Gray, TDepth>[] channels) : this(channels[0].Width, channels[0].Height)
        {
            for (int c = 0; c < channels.Length; c++)
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        Data[y, x, c] = channels[c].Data[y, x, 0];
        }

        public TDepth[,,] Data { get; private set; }
        public int Width { get { return Data.GetLength(1); } }
        public int Height { get { return Data.GetLength(0); } }
        public int NumberOfChannels { get { return Data.GetLength(2); } }

        /// <summary>Like OpenCV, a region reaching past the image is cut to the image.</summary>
        public Rectangle ROI
        {
            get { return roi ?? new Rectangle(0, 0, Width, Height); }
            set { roi = Rectangle.Intersect(value, new Rectangle(0, 0, Width, Height)); }
        }

        private Image<TColor, TDepth> Region()
        {
            Rectangle r = ROI;
            if (r.X == 0 && r.Y == 0 && r.Width == Width && r.Height == Height) return this;
            Image<TColor, TDepth> img = new Image<TColor, TDepth>(r.Width, r.Height);
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                    for (int c = 0; c < NumberOfChannels; c++)
                        img.Data[y, x, c] = Data[y + r.Y, x + r.X, c];
            return img;
        }

        private Image<TColor2, TDepth2> Map<TColor2, TDepth2>(Func<int, int, int, TDepth2> f) where TColor2 : struct, IColor where TDepth2 : struct
        {
            Image<TColor2, TDepth2> img = new Image<TColor2, TDepth2>(Width, Height);
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    for (int c = 0; c < img.NumberOfChannels; c++)
                        img.Data[y, x, c] = f(y, x, c);
            return img;
        }

        /// <summary>Depth conversion with OpenCV's rounding and saturation; the colour must keep its channel count.</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>() where TOtherColor : struct, IColor where TOtherDepth : struct
        {
            if (new TOtherColor().Dimension != NumberOfChannels) throw new NotSupportedException("colour conversion");
            Image<TColor, TDepth> src = Region();
            return src.Map<TOtherColor, TOtherDepth>((y, x, c) => Depth<TOtherDepth>.FromDouble(ToDouble(src.Data[y, x, c])));
        }

        public Image<TColor, TOtherDepth> Convert<TOtherDepth>(Func<TDepth, TOtherDepth> converter) where TOtherDepth : struct
        {
            Image<TColor, TDepth> src = Region();
            return src.Map<TColor, TOtherDepth>((y, x, c) => converter(src.Data[y, x, c]));
        }

        public Image<TColor, TOtherDepth> Convert<TDepth2, TOtherDepth>(Image<TColor, TDepth2> img2, Func<TDepth, TDepth2, TOtherDepth> converter) where TDepth2 : struct where TOtherDepth : struct
        {
            Image<TColor, TDepth> src = Region();
            return src.Map<TColor, TOtherDepth>((y, x, c) => converter(src.Data[y, x, c], img2.Data[y, x, c]));
        }

        public Image<TColor, TDepth> Resize(int width, int height, INTER interpolationType)
        {
            Image<TColor, TDepth> src = Region();
            double sx = (double)src.Width / width, sy = (double)src.Height / height;
            Image<TColor, TDepth> img = new Image<TColor, TDepth>(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < NumberOfChannels; c++)
                    {
                        if (interpolationType == INTER.CV_INTER_NN)
                        {
                            img.Data[y, x, c] = src.Data[Math.Min((int)(y * sy), src.Height - 1), Math.Min((int)(x * sx), src.Width - 1), c];
                            continue;
                        }
                        double fy = Math.Max(0, (y + 0.5) * sy - 0.5), fx = Math.Max(0, (x + 0.5) * sx - 0.5);
                        int y0 = Math.Min((int)fy, src.Height - 1), x0 = Math.Min((int)fx, src.Width - 1);
                        int y1 = Math.Min(y0 + 1, src.Height - 1), x1 = Math.Min(x0 + 1, src.Width - 1);
                        double ay = fy - y0, ax = fx - x0;
                        double top = ToDouble(src.Data[y0, x0, c]) * (1 - ax) + ToDouble(src.Data[y0, x1, c]) * ax;
                        double bottom = ToDouble(src.Data[y1, x0, c]) * (1 - ax) + ToDouble(src.Data[y1, x1, c]) * ax;
                        img.Data[y, x, c] = FromDouble(top * (1 - ay) + bottom * ay);
                    }
            return img;
        }

        /// <summary>Gaussian blur with a square kernel; sigma follows from the size as in OpenCV, borders reflect.</summary>
        public Image<TColor, TDepth> SmoothGaussian(int kernelSize)
        {
            Image<TColor, TDepth> src = Region();
            double sigma = 0.3 * ((kernelSize - 1) * 0.5 - 1) + 0.8, sum = 0;
            double[] k = new double[kernelSize];
            for (int i = 0; i < kernelSize; i++) sum += k[i] = Math.Exp(-Math.Pow(i - kernelSize / 2, 2) / (2 * sigma * sigma));
            for (int i = 0; i < kernelSize; i++) k[i] /= sum;
            double[,,] rows = new double[src.Height, src.Width, NumberOfChannels];
            for (int y = 0; y < src.Height; y++)
                for (int x = 0; x < src.Width; x++)
                    for (int c = 0; c < NumberOfChannels; c++)
                        for (int i = 0; i < kernelSize; i++)
                            rows[y, x, c] += k[i] * ToDouble(src.Data[y, Reflect(x + i - kernelSize / 2, src.Width), c]);
            return src.Map<TColor, TDepth>((y, x, c) =>
            {
                double v = 0;
                for (int i = 0; i < kernelSize; i++) v += k[i] * rows[Reflect(y + i - kernelSize / 2, src.Height), x, c];
                return FromDouble(v);
            });
        }

        private static int Reflect(int i, int n)
        {
            if (n == 1) return 0;
            while (i < 0 || i >= n) i = i < 0 ? -i : 2 * n - 2 - i;
            return i;
        }

        public Image<TColor, TDepth> ThresholdBinary(TColor threshold, TColor maxValue)
        {
            Image<TColor, TDepth> src = Region();
            double[] t = threshold.Values, m = maxValue.Values;
            return src.Map<TColor, TDepth>((y, x, c) => FromDouble(ToDouble(src.Data[y, x, c]) > t[c] ? m[c] : 0));
        }

        /// <summary>Dilation with a 3x3 square (taken as a row pass and a column pass), repeated.</summary>
        public Image<TColor, TDepth> Dilate(int iterations)
        {
            Image<TColor, TDepth> src = Region();
            int h = src.Height, w = src.Width, n = NumberOfChannels;
            double[,,] v = new double[h, w, n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < n; c++) v[y, x, c] = ToDouble(src.Data[y, x, c]);
            for (int it = 0; it < iterations * 2; it++)
            {
                bool rows = it % 2 == 0;
                double[,,] next = new double[h, w, n];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        for (int c = 0; c < n; c++)
                            next[y, x, c] = rows
                                ? Math.Max(v[y, x, c], Math.Max(v[y, Math.Max(0, x - 1), c], v[y, Math.Min(w - 1, x + 1), c]))
                                : Math.Max(v[y, x, c], Math.Max(v[Math.Max(0, y - 1), x, c], v[Math.Min(h - 1, y + 1), x, c]));
                v = next;
            }
            return src.Map<TColor, TDepth>((y, x, c) => FromDouble(v[y, x, c]));
        }

        /// <summary>Fills a convex polygon, its edges included.</summary>
        public void FillConvexPoly(Point[] pts, TColor color)
        {
            double[] v = color.Values;
            int minY = int.MaxValue, maxY = int.MinValue;
            foreach (Point p in pts) { minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y); }
            for (int y = Math.Max(0, minY); y <= Math.Min(Height - 1, maxY); y++)
            {
                double left = double.MaxValue, right = double.MinValue;
                for (int i = 0; i < pts.Length; i++)
                {
                    Point a = pts[i], b = pts[(i + 1) % pts.Length];
                    if (y < Math.Min(a.Y, b.Y) || y > Math.Max(a.Y, b.Y)) continue;
                    double xa = a.Y == b.Y ? a.X : a.X + (double)(y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    double xb = a.Y == b.Y ? b.X : xa;
                    left = Math.Min(left, Math.Min(xa, xb));
                    right = Math.Max(right, Math.Max(xa, xb));
                }
                for (int x = Math.Max(0, (int)Math.Round(left)); x <= Math.Min(Width - 1, (int)Math.Round(right)); x++)
                    for (int c = 0; c < NumberOfChannels; c++)
                        Data[y, x, c] = FromDouble(v[c]);
            }
        }

        /// <summary>All borders of the non-zero regions, linked through HNext; null when there are none.</summary>
        public Contour<Point> FindContours(CHAIN_APPROX_METHOD method, RETR_TYPE type)
        {
            Image<TColor, TDepth> src = Region();
            bool[,] mask = new bool[src.Height, src.Width];
            for (int y = 0; y < src.Height; y++)
                for (int x = 0; x < src.Width; x++)
                    mask[y, x] = ToDouble(src.Data[y, x, 0]) != 0;
            Contour<Point> first = null, last = null;
            foreach (List<Point> border in ContourFinder.Find(mask, method == CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE))
            {
                Contour<Point> contour = new Contour<Point>(border);
                if (first == null) first = contour; else last.HNext = contour;
                last = contour;
            }
            return first;
        }

        public Bitmap ToBitmap()
        {
            Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            Lock(bmp, ImageLockMode.WriteOnly, (y, x, c) => (byte)Math.Min(255, Math.Max(0, ToDouble(Data[y, x, NumberOfChannels == 1 ? 0 : 2 - c]))));
            return bmp;
        }

        /// <summary>Reads a bitmap as 24-bit BGR rows, or writes them from the given pixel function.</summary>
        private static byte[] Lock(Bitmap bmp, ImageLockMode mode, Func<int, int, int, byte> pixel)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), mode, PixelFormat.Format24bppRgb);
            byte[] buf = new byte[bd.Stride * bmp.Height];
            try
            {
                if (pixel == null) Marshal.Copy(bd.Scan0, buf, 0, buf.Length);
                else
                {
                    for (int y = 0; y < bmp.Height; y++)
                        for (int x = 0; x < bmp.Width; x++)
                            for (int c = 0; c < 3; c++)
                                buf[y * bd.Stride + x * 3 + c] = pixel(y, x, c);
                    Marshal.Copy(buf, 0, bd.Scan0, buf.Length);
                }
            }
            finally { bmp.UnlockBits(bd); }
            return buf;
        }
    }

    /// <summary>Conversions between a pixel depth and double, rounding and saturating like OpenCV.</summary>
    internal static class Depth<T>
    {
        internal static readonly Func<T, double> ToDouble = (Func<T, double>)MakeTo();
        internal static readonly Func<double, T> FromDouble = (Func<double, T>)MakeFrom();

        private static object MakeTo()
        {
            if (typeof(T) == typeof(byte)) return (Func<byte, double>)(v => v);
            if (typeof(T) == typeof(ushort)) return (Func<ushort, double>)(v => v);
            if (typeof(T) == typeof(short)) return (Func<short, double>)(v => v);
            if (typeof(T) == typeof(float)) return (Func<float, double>)(v => v);
            return (Func<T, double>)(v => System.Convert.ToDouble(v));
        }

        private static object MakeFrom()
        {
            if (typeof(T) == typeof(byte)) return (Func<double, byte>)(d => (byte)Math.Min(255, Math.Max(0, Math.Round(d))));
            if (typeof(T) == typeof(ushort)) return (Func<double, ushort>)(d => (ushort)Math.Min(65535, Math.Max(0, Math.Round(d))));
            if (typeof(T) == typeof(short)) return (Func<double, short>)(d => (short)Math.Min(32767, Math.Max(-32768, Math.Round(d))));
            if (typeof(T) == typeof(float)) return (Func<double, float>)(d => (float)d);
            return (Func<double, T>)(d => (T)System.Convert.ChangeType(d, typeof(T)));
        }
    }
}
