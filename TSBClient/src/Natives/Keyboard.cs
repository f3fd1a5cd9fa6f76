/*
 * Reads the identifier of the keyboard layout that is active for the calling thread, using
 * user32's GetKeyboardLayoutName.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace TSBClient.Natives
{
    public static class Keyboard
    {
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardLayoutName([Out] StringBuilder pwszKLID);

        public static string GetLayoutName()
        {
            // Nine characters: the eight-digit layout identifier plus the terminating null.
            var name = new StringBuilder(9);
            GetKeyboardLayoutName(name);
            return name.ToString();
        }
    }
}
