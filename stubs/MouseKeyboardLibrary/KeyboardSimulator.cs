// Stand-in for the outside keyboard-simulation library the editor calls in ActivateWindow: only the members
// called, written from that caller. It sends the key through user32's keybd_event, which throws
// DllNotFoundException where there is no user32 (the caller catches it).
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MouseKeyboardLibrary
{
    public static class KeyboardSimulator
    {
        private const int KeyUpFlag = 0x2;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte key, byte scan, int flags, int extraInfo);

        public static void KeyDown(Keys key)
        {
            keybd_event((byte)key, 0, 0, 0);
        }

        public static void KeyUp(Keys key)
        {
            keybd_event((byte)key, 0, KeyUpFlag, 0);
        }
    }
}
