using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using ARUsbLibrary.Model;
using ToolsHelper.SysLog;

namespace ARUsbLibrary
{
    /// <summary>
    /// Reads the Win32_PnPEntity rows of plugged Android devices through WMI. Windows only.
    /// </summary>
    public class UsbCore
    {
        /// <summary>
        /// Rows of the vendor "VID_xxxx", or of every known Android vendor when vid is empty.
        /// </summary>
        public static List<UsbPnPEntityInfo> GetAllAndroidPnPEntitiesList(string vid)
        {
            List<UsbPnPEntityInfo> list = new List<UsbPnPEntityInfo>();
            string like = string.IsNullOrEmpty(vid) ? "%VID[_]____&PID[_]____%" : "%" + vid.Replace("_", "[_]") + "&PID[_]____%";
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '" + like + "'"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        UsbPnPEntityInfo info = new UsbPnPEntityInfo();
                        info.PNPDeviceID = obj["PNPDeviceID"] as string ?? "";
                        if (!DEVICEPVID.Instence().CheckIsAndroidDevice(info.PNPDeviceID))
                        {
                            continue;
                        }
                        info.Service = obj["Service"] as string ?? "";
                        info.Name = obj["Name"] as string ?? "";
                        info.Description = obj["Description"] as string ?? "";
                        info.Caption = obj["Caption"] as string ?? "";
                        info.Status = obj["Status"] as string ?? "";
                        Match m = Regex.Match(info.PNPDeviceID, "VID_[0-9A-F]{4}&PID_[0-9A-F]{4}", RegexOptions.IgnoreCase);
                        info.VPid = m.Success ? m.Value : "";
                        info.SerialNumber = USBInfoManager.getUsbDeviceSerNumber(info.PNPDeviceID);
                        list.Add(info);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo("Query android pnp entities failed:" + ex.Message);
            }
            return list;
        }
    }
}
