using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TSBackground.NativeMethods
{
    public static class Utils
    {
        private const int _swHide = 0;
        private const uint _swpNoSize = 0x0001;
        private const uint _swpNoMove = 0x0002;
        private const uint _swpNoActivate = 0x0010;
        private static readonly IntPtr _hwndBottom = new IntPtr(1);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Hides the first-logon UX window, which would otherwise cover the background.
        /// </summary>
        public static void HideFirstUXWnd()
        {
            IntPtr handle = FindWindow("FirstUXWndClass", null);
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, _swHide);
            }
        }

        /// <summary>
        /// Puts the window at the bottom of the Z order without moving, sizing or activating it.
        /// </summary>
        public static void MoveWndToZ(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            SetWindowPos(handle, _hwndBottom, 0, 0, 0, 0, _swpNoSize | _swpNoMove | _swpNoActivate);
        }
    }
}
