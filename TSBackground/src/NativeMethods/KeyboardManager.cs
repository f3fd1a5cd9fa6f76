using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using TSBackground.EventArguments;

namespace TSBackground.NativeMethods
{
    /// <summary>
    /// A low-level keyboard hook that swallows the keys that would leave the full-screen window.
    /// </summary>
    public static class KeyboardManager
    {
        private const int _whKeyboardLl = 13;
        private const int _wmKeyDown = 0x0100;
        private const int _wmSysKeyDown = 0x0104;
        private const int _llkhfAltDown = 0x20;
        private const int _vkTab = 0x09;
        private const int _vkEscape = 0x1B;
        private const int _vkControl = 0x11;
        private const int _vkLWin = 0x5B;
        private const int _vkRWin = 0x5C;
        private const int _vkF8 = 0x77;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct KbdLlHookStruct
        {
            public int VkCode;
            public int ScanCode;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// Kept in a field so the hook's delegate is not collected while the hook is installed.
        /// </summary>
        private static LowLevelKeyboardProc _hookProc;
        private static IntPtr _hookHandle = IntPtr.Zero;
        private static SynchronizationContext _context;

        public static event EventHandler<FKeyPressesArg> F8Pressed;

        /// <summary>
        /// Installs the hook once, on the calling (UI) thread; F8Pressed is raised on that thread.
        /// </summary>
        public static void DisableSystemKeys()
        {
            if (_hookHandle != IntPtr.Zero)
            {
                return;
            }

            _context = SynchronizationContext.Current;
            _hookProc = HookCallback;
            using (var module = Process.GetCurrentProcess().MainModule)
            {
                _hookHandle = SetWindowsHookEx(_whKeyboardLl, _hookProc, GetModuleHandle(module.ModuleName), 0);
            }
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var key = (KbdLlHookStruct)Marshal.PtrToStructure(lParam, typeof(KbdLlHookStruct));
                bool altDown = (key.Flags & _llkhfAltDown) != 0;
                bool ctrlDown = (GetAsyncKeyState(_vkControl) & 0x8000) != 0;

                if (key.VkCode == _vkLWin || key.VkCode == _vkRWin ||
                    (altDown && (key.VkCode == _vkTab || key.VkCode == _vkEscape)) ||
                    (ctrlDown && key.VkCode == _vkEscape))
                {
                    return new IntPtr(1);
                }

                if (key.VkCode == _vkF8 && (wParam.ToInt32() == _wmKeyDown || wParam.ToInt32() == _wmSysKeyDown))
                {
                    // Raised on the UI thread after the hook returns, so a dialog opened by a handler
                    // does not hold up the hook.
                    _context.Post(state => F8Pressed?.Invoke(null, new FKeyPressesArg()), null);
                }
            }

            return CallNextHookEx(_hookHandle, nCode, wParam, lParam);
        }
    }
}
