// Stand-in for Emgu.CV 2.x contours: border following (Suzuki-Abe), polygon measures,
// Douglas-Peucker simplification and convexity defects, on managed point lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    /// <summary>OpenCV's memory storage; managed lists need none, so it only marks the scope.</summary>
    public class MemStorage : IDisposable
    {
        public void Dispose() { }
    }

    public class Seq<T> : IEnumerable<T>
    {
        protected readonly List<T> items;
        public Seq(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Total { get { return items.Count; } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>A closed contour; T is System.Drawing.Point.</summary>
    public class Contour<T> : Seq<T>
    {
        public Contour(IEnumerable<T> points) : base(points) { }

        public Contour<T> HNext { get; internal set; }

        private Point[] Points { get { return items.Cast<object>().Cast<Point>().ToArray(); } }

        public double Area
        {
            get
            {
                Point[] p = Points;
                double a = 0;
                for (int i = 0; i < p.Length; i++)
                    a += (double)p[i].X * p[(i + 1) % p.Length].Y - (double)p[(i + 1) % p.Length].X * p[i].Y;
                return Math.Abs(a) / 2;
            }
        }

        public double Perimeter
        {
            get
            {
                Point[] p = Points;
                double l = 0;
                for (int i = 0; i < p.Length && p.Length > 1; i++) l += Distance(p[i], p[(i + 1) % p.Length]);
                return l;
            }
        }

        /// <summary>Douglas-Peucker on the closed contour, split at the point farthest from the first.</summary>
        public Contour<T> ApproxPoly(double accuracy, MemStorage storage)
        {
            Point[] p = Points;
            if (p.Length < 3) return new Contour<T>(items);
            int far = 0;
            for (int i = 1; i < p.Length; i++) if (Distance(p[0], p[i]) > Distance(p[0], p[far])) far = i;
            List<Point> result = new List<Point>();
            Simplify(p, 0, far, accuracy, result);
            Simplify(p, far, p.Length, accuracy, result);
            return new Contour<T>(result.Cast<object>().Cast<T>());
        }

        private static void Simplify(Point[] p, int from, int to, double accuracy, List<Point> result)
        {
            Point a = p[from], b = p[to % p.Length];
            int best = -1;
            double bestDist = accuracy;
            for (int i = from + 1; i < to; i++)
            {
                double d = LineDistance(p[i], a, b);
                if (d > bestDist) { bestDist = d; best = i; }
            }
            if (best < 0) { result.Add(a); return; }
            Simplify(p, from, best, accuracy, result);
            Simplify(p, best, to, accuracy, result);
        }

        /// <summary>For each hull edge, the contour point between its ends that lies farthest from it.</summary>
        public Seq<MCvConvexityDefect> GetConvexityDefacts(MemStorage storage, ORIENTATION orientation)
        {
            Point[] p = Points;
            List<int> hull = Hull(p);
            List<MCvConvexityDefect> defects = new List<MCvConvexityDefect>();
            for (int h = 0; h < hull.Count && hull.Count > 2; h++)
            {
                int s = hull[h], e = hull[(h + 1) % hull.Count];
                MCvConvexityDefect d = new MCvConvexityDefect { StartPoint = p[s], EndPoint = p[e], Depth = -1 };
                for (int i = (s + 1) % p.Length; i != e; i = (i + 1) % p.Length)
                {
                    double dist = LineDistance(p[i], p[s], p[e]);
                    if (dist > d.Depth) { d.Depth = (float)dist; d.DepthPoint = p[i]; }
                }
                if (d.Depth >= 0) defects.Add(d);
            }
            return new Seq<MCvConvexityDefect>(defects);
        }

        /// <summary>Indices of the convex hull vertices (monotone chain), in contour order.</summary>
        private static List<int> Hull(Point[] p)
        {
            int[] order = Enumerable.Range(0, p.Length).OrderBy(i => p[i].X).ThenBy(i => p[i].Y).ToArray();
            List<int> hull = new List<int>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (int i in pass == 0 ? order : order.Reverse())
                {
                    while (hull.Count >= start + 2 && Cross(p[hull[hull.Count - 2]], p[hull[hull.Count - 1]], p[i]) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(i);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull.Distinct().OrderBy(i => i).ToList();
        }

        private static long Cross(Point o, Point a, Point b)
        {
            return (long)(a.X - o.X) * (b.Y - o.Y) - (long)(a.Y - o.Y) * (b.X - o.X);
        }

        private static double Distance(Point a, Point b)
        {
            return Math.Sqrt((double)(a.X - b.X) * (a.X - b.X) + (double)(a.Y - b.Y) * (a.Y - b.Y));
        }

        private static double LineDistance(Point q, Point a, Point b)
        {
            double len = Distance(a, b);
            return len == 0 ? Distance(q, a) : Math.Abs(Cross(a, b, q)) / len;
        }
    }

    /// <summary>Suzuki-Abe border following over a binary mask (outer and hole borders alike).</summary>
    internal static class ContourFinder
    {
        // Clockwise neighbours starting east, in (row, column) steps; y grows downward.
        private static readonly int[] DY = { 0, 1, 1, 1, 0, -1, -1, -1 };
        private static readonly int[] DX = { 1, 1, 0, -1, -1, -1, 0, 1 };

        internal static IEnumerable<List<Point>> Find(bool[,] mask, bool simple)
        {
            int h = mask.GetLength(0) + 2, w = mask.GetLength(1) + 2;
            int[,] f = new int[h, w];
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                    f[y, x] = mask[y - 1, x - 1] ? 1 : 0;
            int nbd = 1;
            for (int i = 1; i < h - 1; i++)
                for (int j = 1; j < w - 1; j++)
                {
                    int fromY, fromX;
                    if (f[i, j] == 1 && f[i, j - 1] == 0) { fromY = i; fromX = j - 1; }
                    else if (f[i, j] >= 1 && f[i, j + 1] == 0) { fromY = i; fromX = j + 1; }
                    else continue;
                    nbd++;
                    List<Point> border = Follow(f, i, j, fromY, fromX, nbd);
                    yield return simple ? Compress(border) : border;
                }
        }

        private static int Dir(int y0, int x0, int y1, int x1)
        {
            for (int d = 0; d < 8; d++) if (DY[d] == y1 - y0 && DX[d] == x1 - x0) return d;
            return -1;
        }

        private static List<Point> Follow(int[,] f, int i, int j, int fromY, int fromX, int nbd)
        {
            List<Point> border = new List<Point>();
            int start = Dir(i, j, fromY, fromX), d1 = -1;
            for (int k = 0; k < 8 && d1 < 0; k++)
            {
                int d = (start + k) % 8; // clockwise search for the first non-zero neighbour
                if (f[i + DY[d], j + DX[d]] != 0) d1 = d;
            }
            if (d1 < 0)
            {
                f[i, j] = -nbd;
                border.Add(new Point(j - 1, i - 1));
                return border;
            }
            int i1 = i + DY[d1], j1 = j + DX[d1], i2 = i1, j2 = j1, i3 = i, j3 = j;
            while (true)
            {
                border.Add(new Point(j3 - 1, i3 - 1));
                int back = Dir(i3, j3, i2, j2), d4 = -1;
                bool eastZero = false;
                for (int k = 1; k <= 8 && d4 < 0; k++)
                {
                    int d = (back - k + 8) % 8; // counter-clockwise search after (i2, j2)
                    if (f[i3 + DY[d], j3 + DX[d]] != 0) d4 = d;
                    else if (d == 0) eastZero = true;
                }
                if (eastZero) f[i3, j3] = -nbd;
                else if (f[i3, j3] == 1) f[i3, j3] = nbd;
                int i4 = i3 + DY[d4], j4 = j3 + DX[d4];
                if (i4 == i && j4 == j && i3 == i1 && j3 == j1) return border;
                i2 = i3; j2 = j3; i3 = i4; j3 = j4;
            }
        }

        /// <summary>Keeps only the points where the direction of the border changes.</summary>
        private static List<Point> Compress(List<Point> border)
        {
            if (border.Count < 3) return border;
            List<Point> result = new List<Point>();
            for (int k = 0; k < border.Count; k++)
            {
                Point prev = border[(k - 1 + border.Count) % border.Count], cur = border[k], next = border[(k + 1) % border.Count];
                if (cur.X - prev.X != next.X - cur.X || cur.Y - prev.Y != next.Y - cur.Y) result.Add(cur);
            }
            return result;
        }
    }
}
