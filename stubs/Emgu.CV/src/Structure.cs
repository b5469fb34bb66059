// Stand-in for Emgu.CV 2.x: the colour, range and defect structures the gesture parts use.
using System.Drawing;

namespace Emgu.CV
{
    /// <summary>A colour type; its channel values are one pixel of an image.</summary>
    public interface IColor
    {
        int Dimension { get; }
        double[] Values { get; }
    }
}

namespace Emgu.CV.Structure
{
    public struct Gray : IColor
    {
        public Gray(double intensity) { Intensity = intensity; }
        public double Intensity { get; set; }
        public int Dimension { get { return 1; } }
        public double[] Values { get { return new[] { Intensity }; } }
    }

    public struct Rgb : IColor
    {
        public Rgb(double red, double green, double blue) { Red = red; Green = green; Blue = blue; }
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
        public int Dimension { get { return 3; } }
        public double[] Values { get { return new[] { Red, Green, Blue }; } }
    }

    public struct RangeF
    {
        public RangeF(float min, float max) { Min = min; Max = max; }
        public float Min { get; set; }
        public float Max { get; set; }
    }

    public struct MCvConvexityDefect
    {
        public Point StartPoint;
        public Point EndPoint;
        public Point DepthPoint;
        public float Depth;
    }
}

namespace Emgu.CV.CvEnum
{
    public enum INTER { CV_INTER_NN = 0, CV_INTER_LINEAR = 1 }
    public enum CHAIN_APPROX_METHOD { CV_CHAIN_CODE = 0, CV_CHAIN_APPROX_NONE = 1, CV_CHAIN_APPROX_SIMPLE = 2 }
    public enum RETR_TYPE { CV_RETR_EXTERNAL = 0, CV_RETR_LIST = 1 }
    public enum ORIENTATION { CV_CLOCKWISE = 1, CV_COUNTER_CLOCKWISE = 2 }
}
