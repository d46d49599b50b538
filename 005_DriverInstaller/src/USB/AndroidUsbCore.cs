/*
 * Queries WMI's Win32_PnPEntity for every device whose PNPDeviceID contains a VID_xxxx&PID_xxxx
 * pair. It keeps the entries that DeviceVIDIniManager.ReadIniValue accepts and turns each into a
 * UsbPnPEntityInfo with service, caption, VID&PID and serial. The public methods take that list
 * and either narrow it to one phone by serial number, or judge from captions, services and MI_
 * interface numbers whether USB debugging is on and whether a WinUSB-bound interface is present.
 * Each call runs a fresh WMI query, and nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using DriverInstaller.Utilities;
using ARUsbLibrary;
using ARUsbLibrary.Model;

namespace DriverInstaller.USB
{
    /// <summary>
    /// 安卓设备操作逻辑
    /// 功能：获取PC硬件信息，安卓开启USB调试服务状态，安卓是否安装WinUSB服务
    /// </summary> 
    public class AndroidUsbCore
    {
        /// <summary>
        /// Service name that a WinUSB-bound interface reports; compared case-insensitively in
        /// GetUsbDriverInstallStatusByPnpList.
        /// </summary>
        private const string usbServiceWinUsbIdentify = "winusb";
        /// <summary>
        /// Caption substrings that mark generic composite or mobile USB parent entries.
        /// containMatchArray tests them case-insensitively, and matching entries are passed over
        /// when a device's own caption is looked for.
        /// </summary>
        private static string[] captionUsbFiltArray = new string[] { "USB Composite", "Mobile USB" };
        /// <summary>
        /// 获取PC硬件 所有设备
        /// </summary>
        /// <returns></returns>
        public static List<UsbPnPEntityInfo> GetAllAndroidPnPEntitiesList()
        {
            // Returns a fresh list from getPcAllPnpEntities, which is empty rather than null when
            // the WMI query fails.
            List<UsbPnPEntityInfo> deviceList = getPcAllPnpEntities();
            return deviceList;
        }

        /// <summary>
        /// 根据设备序列号，筛选出设备相关硬字列表
        /// </summary>
        /// <returns></returns>
        public static List<UsbPnPEntityInfo> GetPnPEntityListBySerialNumber(string serialNumber)
        {
            // A null or empty serial returns null, while every other path returns a list.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }
            List<UsbPnPEntityInfo> deviceList = getPcAllPnpEntities();
            if (deviceList != null && deviceList.Count > 0)
            {
                // Takes the first entry whose serial matches case-insensitively. If none matches,
                // the full unfiltered list is returned.
                UsbPnPEntityInfo info = deviceList.Where(u => u.SerialNumber.ToLower() == serialNumber.ToLower()).FirstOrDefault();
                if (info != null)
                {
                    string usbVpid = info.VPid;
                    // Keeps only entries whose device id contains the matched entry's VID&PID, so
                    // all interfaces of that phone remain. An empty VPid matches every id and
                    // keeps the whole list.
                    deviceList.RemoveAll(p => (!p.PNPDeviceID.ToLower().Contains(usbVpid.ToLower().Trim())));
                }
            }
            return deviceList;
        }


        /// <summary>
        /// 根据设备硬件USB设备列表状态，判断usb debugging是否已经成功开启
        /// </summary>
        /// <param name="usbPnpEntityList">USB设备硬件信息列表</param>
        /// <returns></returns>
        public static bool GetUsbDebuggingOpenStatusByPnpList(List<UsbPnPEntityInfo> usbPnpEntityList)
        {
            bool result = false;
            string caption = "";
            string service = "";

            // The list must not be null. The first entry whose caption is not a generic composite
            // or mobile one becomes the reference. An entry with an empty caption also qualifies,
            // and then the result is false.
            foreach (UsbPnPEntityInfo entity in usbPnpEntityList)
            {
                bool isUsbMatch = containMatchArray(entity.Caption);
                if (!isUsbMatch)
                {
                    caption = entity.Caption;
                    service = entity.Service;
                    break;
                }
            }

            if (string.IsNullOrEmpty(caption))
            {
                return result;
            }

            // Debugging status is judged against that reference caption and its service.
            result = getUsbDebuggingOpenStatusBySinglePnp(usbPnpEntityList, caption, service);
            return result;
        }

        /// <summary>
        /// 根据设备硬件USB设备列表状态，判断WinUSB服务是否已经成功安装
        /// </summary>
        /// <param name="usbPnpEntityList">USB设备硬件信息列表</param>
        /// <returns></returns>
        public static bool GetUsbDriverInstallStatusByPnpList(List<UsbPnPEntityInfo> usbPnpEntityList)
        {
            bool result = false;
            // True when any entry has service winusb and a non-empty caption. The loop checks the
            // whole list and never resets the flag.
            foreach (UsbPnPEntityInfo entity in usbPnpEntityList)
            {
                if (!string.IsNullOrEmpty(entity.Service) && entity.Service.ToLower() == usbServiceWinUsbIdentify.ToLower() && !string.IsNullOrEmpty(entity.Caption))
                {
                    result = true;
                }
            }
            return result;
        }


        private static List<UsbPnPEntityInfo> getPcAllPnpEntities()
        {
            List<UsbPnPEntityInfo> list = new List<UsbPnPEntityInfo>();
            // Zero ids and an empty class GUID give the widest pattern, which matches any device
            // id with a VID_ and a PID_ pair.
            string query = createQueryPnpString(0, 0, Guid.Empty);

            ManagementObjectCollection objects = getManagementObjectCollection(query); ;
            // A failed query yields null, and the method then returns an empty list.
            if (objects != null)
            {
                foreach (ManagementObject obj in objects)
                {
                    string pnpDeviceID = obj["PNPDeviceID"] as string;

                    UsbPnPEntityInfo info = new UsbPnPEntityInfo();
                    info.PNPDeviceID = pnpDeviceID;
                    // An entry is kept only when DeviceVIDIniManager.ReadIniValue returns true for
                    // its device id; rejected entries are not added.
                    if (DeviceVIDIniManager.ReadIniValue(info.PNPDeviceID))
                    {
                        var service = obj["Service"];
                        string strService = "";
                        if (service != null)
                        {
                            strService = service as string;
                        }
                        info.Service = strService;
                        info.Name = obj["Name"] as string;
                        info.Description = obj["Description"] as string;
                        info.Status = obj["Status"] as string;

                        string vpid = "";
                        // "USB\VID_1234&PID_5678&MI_01\6&ABC&0&0001" matches "VID_1234&PID_5678",
                        // which is exactly 17 characters (4 + 4 hex + 5 + 4 hex), so the substring
                        // is the whole match. Ids without the pattern get an empty VPid.
                        Match match = Regex.Match(pnpDeviceID, @"VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
                        if (match.Success)
                        {
                            vpid = match.Value.Substring(0, 17);
                        }
                        info.VPid = vpid;

                        info.Caption = "";
                        var caption = obj["Caption"];
                        if (caption != null)
                        {
                            info.Caption = caption as string;
                        }

                        // The serial is set only for three-part ids whose last part has no '&';
                        // otherwise it is an empty string, never null.
                        info.SerialNumber = USBInfoManager.getUsbDeviceSerNumber(info.PNPDeviceID);

                        list.Add(info);
                    }
                }
                // Disposed once every entry has been copied into the list.
                objects.Dispose();
            }
            return list;
        }

        /// <summary>
        /// WQL数据库查询语句生成
        /// </summary>
        /// <param name="VendorID"></param>
        /// <param name="ProductID"></param>
        /// <param name="ClassGuid"></param>
        /// <returns></returns>
        private static string createQueryPnpString(UInt16 VendorID, UInt16 ProductID, Guid ClassGuid)
        {
            //VID_11B7&PID_D006
            string idPattern;
            // In WQL LIKE, [_] matches a literal underscore, _ any single character and % any run,
            // so ____ stands for any four characters. A non-zero id is written as four uppercase
            // hex digits, so 0x1234 gives "1234".
            if (VendorID == 0)
            {
                if (ProductID == 0)
                {
                    idPattern = @"'%VID[_]____&PID[_]____%'";
                }
                else
                {
                    idPattern = @"'%VID[_]____&PID[_]" + ProductID.ToString("X4") + "%'";
                }
            }
            else if (ProductID == 0)
            {
                idPattern = @"'%VID[_]" + VendorID.ToString("X4") + "&PID[_]____%'";
            }
            else
            {
                idPattern = @"'%VID[_]" + VendorID.ToString("X4") + "&PID[_]" + ProductID.ToString("X4") + "%'";
            }

            string query;
            if (ClassGuid == Guid.Empty)
            {
                query = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE" + idPattern;
            }
            else
            {
                // A non-empty class GUID is appended in braced "B" format as an extra filter.
                query = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE" + idPattern + " AND ClassGuid='" + ClassGuid.ToString("B") + "'";
            }
            return query;
        }

        /// <summary>
        /// 执行查询语句从wmi中获取设备硬件信息
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        private static ManagementObjectCollection getManagementObjectCollection(string queryString)
        {
            // Returns null, after logging, when building or running the query throws.
            ManagementObjectCollection collection = null;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString);
                collection = searcher.Get();
            }
            catch
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("ManagementObjectSearcher get ManagementObjectCollection error!");
            }
            return collection;
        }

        /// <summary>
        /// True if any entry with a non-generic caption differs from the reference caption, so the
        /// phone exposes another named interface. Also true if an entry whose service differs from
        /// the reference service has an MI_ interface number above 1.
        /// </summary>
        private static bool getUsbDebuggingOpenStatusBySinglePnp(List<UsbPnPEntityInfo> usbPnpEntityList, string caption, string usbService)
        {
            bool result = false;
            foreach (UsbPnPEntityInfo entity in usbPnpEntityList)
            {
                bool isUsbMatch = containMatchArray(entity.Caption);
                if (!isUsbMatch && (entity.Caption != caption))
                {
                    result = true;
                    break;
                }
                else
                {

                    if (entity.Service != usbService && !string.IsNullOrEmpty(entity.PNPDeviceID))
                    {
                        string MI = "";
                        int interfaceNumber = 0;
                        if (entity.PNPDeviceID.Contains("MI_"))
                        {
                            string[] segments = entity.PNPDeviceID.Split('\\');
                            foreach (string segment in segments)
                            {
                                if (segment.Contains("MI_"))
                                {
                                    // Takes the text after the last MI_ in the segment, so
                                    // "VID_1234&PID_5678&MI_02" gives "02", which parses to 2 > 1
                                    // and makes the result true. A non-numeric tail parses to 0.
                                    MI = segment.Substring(segment.LastIndexOf("MI_") + 3, segment.Length - segment.LastIndexOf("MI_") - 3);
                                    int.TryParse(MI, out interfaceNumber);
                                    if (interfaceNumber > 1)
                                    {
                                        result = true;
                                        // This break only leaves the segment loop. The outer loop
                                        // goes on, but result is never set back to false.
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return result;
        }

        #region 私有辅助函数
        /// <summary>
        /// 判断是否匹配数组中的内容
        /// </summary>
        /// <param name="propertyValue">需要查找的目标关键字</param>
        /// <returns></returns>
        private static bool containMatchArray(string propertyValue)
        {
            // Null or empty captions never match. Any other caption is true if it contains either
            // filter string, ignoring case, as "USB Composite Device" does.
            if (!string.IsNullOrEmpty(propertyValue))
            {
                if (captionUsbFiltArray.Count(captin => propertyValue.ToLower().Contains(captin.ToLower())) > 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
