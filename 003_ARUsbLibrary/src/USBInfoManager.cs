/*
 * Parses USB device-instance strings into their VID&PID part or their serial part.
 */
using System;
using System.Linq;

namespace ARUsbLibrary
{
    public class USBInfoManager
    {
        public static string getUsbVPIdByUsbccgp(string dependent)
        {
            string usbvpid = "";
            if (dependent.Contains("USB\\\\"))
            {
                dependent = dependent.Replace("USB\\\\", "");
                // After the USB prefix and its doubled backslash are removed,
                // "VID_1234&PID_5678\ABC" yields "VID_1234&PID_5678". Without a later backslash,
                // Substring throws.
                usbvpid = dependent.Substring(0, dependent.IndexOf("\\"));
            }
            return usbvpid;
        }

        public static string getUsbDeviceSerNumber(string dependent)
        {
            string uinum = "";
            if (dependent.Contains("\\"))
            {
                dependent = dependent.Replace("\\", "*");
                string[] strnums = dependent.Split('*');
                // USB\VID_1234&PID_5678\ABC123 gives "ABC123"; other part counts, or a last part
                // containing '&', give "".
                if (strnums.Length == 3 && !strnums[2].Contains("&"))
                {
                    uinum = strnums[2];
                }
            }
            return uinum;
        }
    }
}
