using System;
using System.Runtime.InteropServices;

namespace TSBackground.NativeMethods
{
    public static class Win32
    {
        /// <summary>
        /// Shows a message box owned by hWnd and returns the button that closed it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);
    }
}
