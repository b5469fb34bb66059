// Stand-in for WPF's System.Windows.Media.Color on net10.0, where there is no WPF (the web HMI):
// a colour as its alpha, red, green and blue bytes. net48 uses PresentationCore's.
#if NET
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }
}
#endif
