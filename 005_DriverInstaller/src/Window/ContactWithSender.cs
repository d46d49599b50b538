using System;
using System.Runtime.InteropServices;

namespace DriverInstaller
{
    /// <summary>
    /// Sends a text message to the window of the program that started the installer, as a
    /// WM_COPYDATA message.
    /// </summary>
    public static class ContactWithSender
    {
        private const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// Sends message to the window windowHandle; sender is not used by the receiver.
        /// </summary>
        public static void SendMessage(string sender, long windowHandle, string message)
        {
            COPYDATASTRUCT data = new COPYDATASTRUCT();
            data.dwData = IntPtr.Zero;
            data.lpData = message;
            data.cbData = (message.Length + 1) * 2;
            SendMessage(new IntPtr(windowHandle), WM_COPYDATA, IntPtr.Zero, ref data);
        }
    }
}
