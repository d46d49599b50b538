using System.IO;
using ARUsbLibrary;

namespace DriverInstaller.Utilities
{
    /// <summary>
    /// Which USB vendors are Android phone makers, and where downloads are kept.
    /// </summary>
    public class DeviceVIDIniManager
    {
        static DeviceVIDIniManager()
        {
            DEVICEPVID.Instence().InitDeviceConfig();
        }

        /// <summary>
        /// True when the device id's VID belongs to a known Android phone maker.
        /// </summary>
        public static bool ReadIniValue(string pnpDeviceID)
        {
            return DEVICEPVID.Instence().CheckIsAndroidDevice(pnpDeviceID);
        }

        /// <summary>
        /// The folder, created when missing, where the config plist and the driver archive are downloaded.
        /// </summary>
        public static string GetTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "DriverInstaller");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
