/*
 * Looks up the Plug and Play entries for a vendor/product id through WMI and reports two flags:
 * whether USB debugging is on and whether a driver is installed. An entry with a WinUSB service
 * and a caption sets both flags and ends the scan. Otherwise, an entry whose service appears in
 * USBCore's Android service list lets USBCore decide the debug state.
 */
using System;
using System.Linq;
using System.Management;

namespace DriverInstaller.USB
{
    /// <summary>
    /// 实现Android除了打印机以外的设备判断状态
    /// 对于adb配对来说，只需要安装提供Winusb的服务就可以
    /// </summary>
    public class USBService
    {
        /// <summary>
        /// 默认winusb通讯名称
        /// </summary>
        private const string usbServiceWinUsbIdentify = "winusb";

        public static void GetUsbDebugAndDriver(string vpid, out bool isDebug, out bool isInstallDriver)
        {
            isDebug = false;
            isInstallDriver = false;
            // A null result from the search leaves both flags false.
            ManagementObjectCollection moc = USBCore.searchPnPCollectionByVpid(vpid);
            if (moc == null)
            {
                return;
            }
            string[] compatibleKeyword = new string[] { "ADB", "Android Phone", "Android" };
            foreach (ManagementObject mo in moc)
            {
                // Entries without a service name have no driver bound and are skipped.
                object objService = mo["Service"];
                if (objService == null)
                {
                    continue;
                }
                string service = objService.ToString();
                if (string.IsNullOrEmpty(service))
                {
                    continue;
                }
                object objCaption = mo["Caption"];
                /************************************************* 
                 * adb配对只需要安装驱动就可以 所以判断到WinUsb服务就完成了
                 * *************************************************/
                //has driver
                if (service.ToLower() == usbServiceWinUsbIdentify
                    && objCaption != null)
                {
                    bool isLegal = USBCore.containMatchArray(objCaption, compatibleKeyword);
                    // The service comparison is case-insensitive, so both WinUSB and winusb match;
                    // the caption only has to exist.
                    isDebug = true;
                    isInstallDriver = true;
                    break;
                }
                //judge is android service
                if (USBCore.UsbAndroidService.Count(s => s.ToLower().Contains(objService.ToString().ToLower())) > 0
                    && objCaption != null)
                {
                    // This match is case-insensitive and tests whether a list entry contains the
                    // service name; a later matching entry can overwrite the isDebug set by an
                    // earlier one.
                    var tmpDebugInfo = USBCore.getDeviceUsbInfo(vpid, objCaption.ToString(), service);
                    isDebug = tmpDebugInfo.DebugOpenState;
                }
            }
            moc.Dispose();
            
           
        }

        /// <summary>
        /// Copies only the serial number and VPid into a new USBConnectInfo.
        /// </summary>
        private static USBConnectInfo createUsbConnectInfo(ARUsbLibrary.Model.UsbPnPEntityInfo item)
        {
            USBConnectInfo usbInfo = new USBConnectInfo()
            {
                SerialNumber = item.SerialNumber,
                VPID = item.VPid,
            };
            return usbInfo;
        }

    }
}
