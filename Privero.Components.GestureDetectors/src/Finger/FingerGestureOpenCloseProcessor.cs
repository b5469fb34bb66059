/*
 * Scores how open a hand is from a 16-bit depth image around a tracked position, using a single
 * pipeline duplicated in both evaluators. Each rejects positions with Z below 150 and keeps only a
 * depth band around the hand. It crops a square whose side shrinks as Z grows, resizes it to
 * 120x120, then blurs, binarizes and walks every contour. Evaluate returns squared contour point
 * count over total area, Evaluate2 the deepest qualifying convexity defect.
 */
using System.Drawing;
using System.Linq;
using System;
using System.Text;
using Emgu.CV;
using Emgu.CV.Structure;
using Privero.Components.Common;

namespace Privero.Components.GestureDetectors.Finger
{
    public enum FingerGestureAlgoEnum
    {
        DefectFinding,
        ContourAreaRatio
    }

    internal class FingerGestureOpenCloseProcessor
    {
        /// <summary>
        /// Gaussian kernel size used before binarizing, which merges depth noise into solid blobs.
        /// </summary>
        private readonly static int SMOOTH = 9;
        /// <summary>
        /// Cutoff on the mapped value Z+127-u, so after blurring only pixels nearer than about Z+37
        /// survive.
        /// </summary>
        private readonly static double THRES = 90;

        internal static double Evaluate(Vector3 position, Image<Gray, UInt16> depth)
        {
            // NaN tells the caller there is no usable reading.
            if (position.Z < 150)
                return Double.NaN;

            int thresLower = (int)position.Z + 127;
            int thresLowerN = (int)position.Z + 77;
            // Band runs from Z-128 to Z+77; for Z=800, pixels between 672 and 877 are kept.
            int thresUpper = thresLower - 255;

            int cropSizeInM = (int)(200 / position.Z * .584 * 1000);

            int x = (int)position.X - cropSizeInM / 2;
            int y = (int)position.Y - cropSizeInM / 2;

            // Only the crop's top-left corner is clamped into the image.
            x = Math.Max(0, Math.Min(x, depth.Width - 1));
            y = Math.Max(0, Math.Min(y, depth.Height - 1));

            // Zero depth means no reading and is dropped; kept pixels map to 50..255, with nearer
            // pixels brighter.
            var depthNear = depth.Convert<byte>(u => u == 0 || u < thresUpper || u > thresLowerN ? (byte)0 : (byte)(thresLower - u));

            depthNear.ROI = new Rectangle((int)x, (int)y, cropSizeInM, cropSizeInM);
            var img = depthNear.Resize(120, 120, Emgu.CV.CvEnum.INTER.CV_INTER_LINEAR);

            Image<Gray, Byte> hand = img.SmoothGaussian(SMOOTH).ThresholdBinary(new Gray(THRES), new Gray(255));

            double ctr = 0;
            double areas = 0;

            using (MemStorage storage = new MemStorage())
                for (Contour<Point> contours = hand.FindContours(
                    Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE,
                    Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_LIST); contours != null; contours = contours.HNext)
                {
                    // Areas of 40 or less are treated as noise and skipped.
                    if (contours.Area > 40)
                    {
                        ctr += contours.Total;
                        areas += contours.Area;
                    }
                }

            // No contour passed the area filter, and returning NaN avoids dividing by zero.
            if (areas == 0)
                return Double.NaN;

            // Simple-chain contours keep only corner points, so jagged outlines such as spread
            // fingers give more points per area and a larger score.
            return ctr * ctr / areas;
        }

        public static double Evaluate2(Vector3 position, Image<Gray, UInt16> depth)
        {
            if (position.Z < 150)
                return Double.NaN;

            int thresLower = (int)position.Z + 127;     
            int thresLowerN = (int)position.Z + 77;
            int thresUpper = thresLower - 255;

            int cropSizeInM = (int)(200 / position.Z * .584 * 1000); 
            int x = (int)position.X - cropSizeInM / 2; 
            int y = (int)position.Y - cropSizeInM / 2;

            x = Math.Max(0, Math.Min(x, depth.Width - 1));
            y = Math.Max(0, Math.Min(y, depth.Height - 1));

            var depthNear = depth.Convert<byte>(u => u == 0 || u < thresUpper || u > thresLowerN ? (byte)0 : (byte)(thresLower - u)); 
            depthNear.ROI = new Rectangle((int)x, (int)y, cropSizeInM, cropSizeInM); 
            var img = depthNear.Resize(120, 120, Emgu.CV.CvEnum.INTER.CV_INTER_LINEAR); 
            Image<Gray, Byte> hand = img.SmoothGaussian(SMOOTH).ThresholdBinary(new Gray(THRES), new Gray(255)); 

            double maxDepth = 0;
            using (MemStorage storage = new MemStorage())
                for (Contour<Point> contours = hand.FindContours(
                    Emgu.CV.CvEnum.CHAIN_APPROX_METHOD.CV_CHAIN_APPROX_SIMPLE,
                    Emgu.CV.CvEnum.RETR_TYPE.CV_RETR_LIST); contours != null; contours = contours.HNext)
                {
                    // A larger area floor than Evaluate's, so only a hand-sized blob yields
                    // defects.
                    if (contours.Area > 300)
                    {
                        // Simplifying with a tolerance of 3% of the perimeter removes small
                        // wiggles, so remaining defects reflect gaps between fingers.
                        Contour<Point> currentContour = contours.ApproxPoly(contours.Perimeter * 0.03, storage);
                        using (MemStorage storage1 = new MemStorage())
                        {
                            var def = currentContour.GetConvexityDefacts(storage1, Emgu.CV.CvEnum.ORIENTATION.CV_CLOCKWISE);

                            var count = def.Total;
                         
                            foreach (var defect in def)
                            {
                                if (defect.Depth > maxDepth)
                                {
                                    // Image Y grows downward, so a defect whose deepest point sits
                                    // at or above both ends is ignored.
                                    if (defect.DepthPoint.Y <= defect.StartPoint.Y && defect.DepthPoint.Y <= defect.EndPoint.Y)
                                        continue;
                                    maxDepth = defect.Depth;
                                }
                            }
                        }
                    }
                }
            // Returns 0 rather than NaN when no defect qualifies.
            return maxDepth;
        }
    }
}
