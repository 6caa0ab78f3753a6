using System;
using System.Drawing;

namespace IntraoralCamera
{
    /// <summary>
    /// 主屏幕
    /// </summary>
    public static class PrimaryScreen
    {
        /// <summary>
        /// The primary screen's size in physical pixels, whatever the display scaling.
        /// </summary>
        public static Size DESKTOP
        {
            get
            {
                IntPtr hdc = NativeMethods.GetDC(IntPtr.Zero);
                Size size = new Size(NativeMethods.GetDeviceCaps(hdc, NativeMethods.DESKTOPHORZRES),
                    NativeMethods.GetDeviceCaps(hdc, NativeMethods.DESKTOPVERTRES));
                NativeMethods.ReleaseDC(IntPtr.Zero, hdc);
                return size;
            }
        }
    }
}
