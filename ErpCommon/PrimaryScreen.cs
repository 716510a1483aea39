/*
 * Reads the primary screen's full size and the DPI of the screen device context.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ErpCommon
{
    /// <summary>
    /// 主屏幕分辨率及Dpi
    /// </summary>
    public static class PrimaryScreen
    {
        public static Size DESKTOP
        {
            // The full bounds include the taskbar, unlike WorkingArea.
            get { return Screen.PrimaryScreen.Bounds.Size; }
        }

        public static float DpiX
        {
            // A new Graphics on the desktop handle is created and disposed on every read.
            get { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) return g.DpiX; }
        }

        public static float DpiY
        {
            get { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) return g.DpiY; }
        }
    }
}
