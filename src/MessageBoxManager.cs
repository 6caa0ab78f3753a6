using System;
using System.Runtime.InteropServices;

namespace IntraoralCamera
{
    /// <summary>
    /// While registered, the OK button of the message boxes that this thread shows carries the
    /// text of OK, so message boxes speak the chosen language.
    /// </summary>
    public static class MessageBoxManager
    {
        public static string OK = "OK";

        private static IntPtr hook = IntPtr.Zero;
        /// <summary>
        /// Kept in a field, because the system holds only a pointer to it while the hook is set.
        /// </summary>
        private static readonly NativeMethods.HookProc hookProc = HookCallback;

        public static void Register()
        {
            if (hook == IntPtr.Zero)
            {
                hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_CALLWNDPROCRET, hookProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());
            }
        }

        public static void Unregister()
        {
            if (hook != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                NativeMethods.CWPRETSTRUCT msg = (NativeMethods.CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CWPRETSTRUCT));
                if (msg.message == NativeMethods.WM_INITDIALOG && NativeMethods.GetClassName(msg.hwnd) == "#32770")
                {
                    // A message box holds only static texts and its buttons; other dialogs, such
                    // as the file dialogs, hold other controls and keep their own captions.
                    IntPtr button = IntPtr.Zero;
                    int buttons = 0;
                    bool other = false;
                    NativeMethods.EnumChildWindows(msg.hwnd, (child, param) =>
                    {
                        string name = NativeMethods.GetClassName(child);
                        if (name == "Button")
                        {
                            button = child;
                            buttons++;
                        }
                        else if (name != "Static")
                        {
                            other = true;
                        }
                        return true;
                    }, IntPtr.Zero);
                    if (!other && buttons == 1)
                    {
                        NativeMethods.SetWindowText(button, OK);
                    }
                }
            }
            return NativeMethods.CallNextHookEx(hook, nCode, wParam, lParam);
        }
    }
}
