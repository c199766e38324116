// Stand-in for the vendor's CxLibrary.KeyToVirtualKey: the character a WPF key gives with the current keyboard layout and
// modifier state (Win32 ToUnicode), ' ' for a key that gives none.
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace CxLibrary
{
    public static class KeyToVirtualKey
    {
        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, StringBuilder pwszBuff, int cchBuff, uint wFlags);

        public static char GetCharFromKey(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            GetKeyboardState(keyboardState);
            uint scanCode = MapVirtualKey((uint)virtualKey, MAPVK_VK_TO_VSC);
            var buffer = new StringBuilder(2);
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, buffer, buffer.Capacity, 0);
            return result >= 1 ? buffer[0] : ' ';
        }
    }
}
