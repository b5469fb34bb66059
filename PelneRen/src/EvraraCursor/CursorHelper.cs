using System.Runtime.InteropServices;
using System.Windows.Media;

namespace EvraraCursor
{
    /// <summary>
    /// The pointer image the Evrara buttons draw in place of the system cursor, and the Win32
    /// calls that read and move the system cursor.
    /// </summary>
    public static class CursorHelper
    {
        /// <summary>
        /// Set by the host application before the buttons are shown.
        /// </summary>
        public static ImageSource ActiveCursorImage { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        public struct PONITAPI
        {
            public int x;
            public int y;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref PONITAPI point);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);
    }
}
