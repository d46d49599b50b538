using System;
using System.Linq;
using System.Management;
using ToolsHelper.SysLog;

namespace DriverInstaller.USB
{
    /// <summary>
    /// WMI lookups of a phone's USB interfaces (Windows only).
    /// </summary>
    public class USBCore
    {
        /// <summary>
        /// Services that Android phones' USB interfaces run under.
        /// </summary>
        public static readonly string[] UsbAndroidService = new string[] { "WinUSB", "usbccgp", "WUDFRd", "USBSTOR", "usbaapl", "ssudmdm", "ssadadb", "ADB" };

        /// <summary>
        /// The PnP entities whose device id holds the VID&amp;PID; null when WMI fails.
        /// </summary>
        public static ManagementObjectCollection searchPnPCollectionByVpid(string vpid)
        {
            try
            {
                string query = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%" + (vpid ?? "").Replace("'", "") + "%'";
                return new ManagementObjectSearcher(query).Get();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Search pnp entities exception:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the value's text contains one of the keywords, ignoring case.
        /// </summary>
        public static bool containMatchArray(object value, string[] keywords)
        {
            string text = value == null ? "" : value.ToString();
            return keywords.Any(k => text.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Debugging is open when the interface under an Android service is an ADB interface.
        /// </summary>
        public static USBConnectInfo getDeviceUsbInfo(string vpid, string caption, string service)
        {
            USBConnectInfo info = new USBConnectInfo();
            info.VPID = vpid;
            info.DebugOpenState = containMatchArray(caption, new string[] { "ADB" });
            return info;
        }
    }

    /// <summary>
    /// A phone's USB connection: serial number, VID&amp;PID and whether USB debugging is open.
    /// </summary>
    public class USBConnectInfo
    {
        public string SerialNumber { get; set; }
        public string VPID { get; set; }
        public bool DebugOpenState { get; set; }
    }
}
