using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace IntraoralCamera
{
    /// <summary>
    /// A borderless WPF window that is maximised is sized by the system as if it had a frame; this
    /// makes it fill exactly the screen it is on.
    /// </summary>
    public static class FullScreenManager
    {
        public static void RepairWpfWindowFullScreenBehavior(Window window)
        {
            window.SourceInitialized += (sender, e) =>
            {
                HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WndProc);
            };
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_GETMINMAXINFO)
            {
                NativeMethods.MONITORINFO info = new NativeMethods.MONITORINFO();
                info.cbSize = Marshal.SizeOf(typeof(NativeMethods.MONITORINFO));
                IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
                if (monitor != IntPtr.Zero && NativeMethods.GetMonitorInfo(monitor, ref info))
                {
                    NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));
                    // The maximised position is relative to the work area of that screen.
                    mmi.ptMaxPosition.x = info.rcMonitor.left - info.rcWork.left;
                    mmi.ptMaxPosition.y = info.rcMonitor.top - info.rcWork.top;
                    mmi.ptMaxSize.x = info.rcMonitor.right - info.rcMonitor.left;
                    mmi.ptMaxSize.y = info.rcMonitor.bottom - info.rcMonitor.top;
                    mmi.ptMaxTrackSize = mmi.ptMaxSize;
                    Marshal.StructureToPtr(mmi, lParam, true);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }
    }
}
