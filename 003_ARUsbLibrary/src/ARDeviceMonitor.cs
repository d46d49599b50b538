/*
 * Watches USB arrival and removal through a BaseMonitor and keeps only devices that DEVICEPVID
 * accepts as Android. Each connected device goes through a detection sequence that ends in one of
 * the public events. Arrivals, plus one initial scan at registration, go to a new thread running
 * OnUsbConnected, which resolves vid, pid and serial and asks DeviceConnectingEvent whether to
 * continue. checkDeviceUsbModel then queries adb through GetAdbDeviceStatus and, when the device
 * is not listed, uses WinUSBRegistry to choose between the debug-mode, driver-install and error
 * events. Removals are raised as DeviceDisconnectEvent on the watcher callback itself, and
 * RegisterUsbMonitor must run first because the handlers rely on baseMonitor.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;
using ARUsbLibrary.Model;
using ARUsbLibrary.AdbTool;
using System.Linq;
using ToolsHelper.SysLog;
using ToolsHelper.GoogleTracing;

namespace ARUsbLibrary
{
    /// <summary>
    /// Raises its events from watcher callbacks and from background threads it starts, so
    /// subscribers may be called on several threads at once.
    /// </summary>
    public class ARDeviceMonitor
    {
        /// <summary>
        /// Created by RegisterUsbMonitor and reset to null when the watcher cannot be added; the
        /// disconnect handler ignores events while it is null.
        /// </summary>
        private BaseMonitor baseMonitor;
        /// <summary>
        /// Backing field for RootSerialNumber; set to an empty string at registration and to null
        /// by GetAdbDeviceStatus once a targeted query has used it.
        /// </summary>
        private string _rootSerialNumber;

        public delegate void OpenUsbMTPModelHandler(string vpid);

        /// <summary>
        /// The bool result gates the adb and registry checks: OnUsbConnected calls
        /// checkDeviceUsbModel only when a subscriber returns true, and skips them when there is no
        /// subscriber.
        /// </summary>
        public delegate  bool DeviceConnectingHandler(UsbDeviceInfo userDeviceInfo);
        public  event OpenUsbMTPModelHandler OpenUsbMTPModelEvent;
        public  event DeviceConnectingHandler DeviceConnectingEvent;

        public delegate void DeviceConnectHandler(string serialNumber,string vpid);
        public  event DeviceConnectHandler DeviceConnectEvent;

        /// <summary>
        /// The returned bool is discarded by usbDisconnectEventHandler.
        /// </summary>
        public delegate bool DeviceDisconnectHandler(UsbDeviceInfo userDeviceInfo);
        public event DeviceDisconnectHandler DeviceDisconnectEvent;

        /// <summary>
        /// A true result from the subscriber makes OpenDeviceDebugModel start a fresh scan of
        /// attached Android devices.
        /// </summary>
        public delegate bool OpenDebugModelHandler(string serialNumber, string vpid, bool isUnauthorized,bool isCheckDrive);
        public event OpenDebugModelHandler OpenDebugModelEvent;

        public delegate void InstallADBDriveHandler(string serialNumber, string vpid);
        public event InstallADBDriveHandler InstallADBDriveEvent;

        public delegate void DeviceOffLineHandler(string serialNumber, string vpid);
        public event DeviceOffLineHandler DeviceOffLineEvent;

        /// <summary>
        /// Every call in this class passes two arguments, so level arrives as 0.
        /// </summary>
        public delegate void DeviceConnectErrorHandler(ErrorEnum errorEnum, string errorMsg, int level = 0);
        public event DeviceConnectErrorHandler DeviceConnectErrorEvent;

        /// <summary>
        /// OnUsbConnected counts entries that contain the entity's lowercased service name, not the
        /// other way round, so a service of "usbccgp" matches and so would any substring of an
        /// entry, such as "ssud".
        /// </summary>
        string[] Usbccgp =new string[] { "usbccgp", "dg_ssudbus" };
        /// <summary>
        /// Checked the same way as Usbccgp; a hit in either list, or an adb or android name or
        /// description, makes a PnP entity the source of vid, pid and serial during a scan.
        /// </summary>
        string[] UsbAndroidService = new string[] { "wudfwpdmtp", "wudfrd", "usbstor" };


        System.Collections.Generic.Dictionary<string, int> connectedDevices = new Dictionary<string, int>();
        System.Collections.Generic.Dictionary<string, int> disconnectDevices = new Dictionary<string, int>();
        /// <summary>
        /// Used only to prefix the analytics message sent when no serial number can be found.
        /// </summary>
        private string ProductName = "";

        /// <summary>
        /// 手机系统状态监控
        /// </summary>
        /// <param name="productName"></param>
        public ARDeviceMonitor(string productName)
        {            
            ProductName = productName;
        }

        /// <summary>
        /// Read on the adb threads by GetAdbDeviceStatus; a non-empty value redirects the next adb
        /// query to that serial number.
        /// </summary>
        public string RootSerialNumber
        {
            get
            {
                return _rootSerialNumber;
            }
            set
            {
                _rootSerialNumber = value;
            }

        }


        #region 注册USB设备插拔监听器
        /// <summary>
        /// 注册USB设备插拔监听器
        /// </summary>
        /// <returns></returns>
        public int RegisterUsbMonitor()
        {
            // The FTP service APK check runs before any state changes; a nonzero result is
            // returned to the caller unchanged and no watcher is added.
            int checkApkResult = ApkTool.ApkHelper.CheckApkAvailable( ApkTool.ApkEnum.FtpServiceAPK);
            if (checkApkResult != 0)
            {
                return checkApkResult;
            }

            // Clears a serial left from an earlier session so the first adb query is untargeted.
            RootSerialNumber = "";
            // Runs before the watcher is added, so handlers that consult DEVICEPVID find it
            // initialised.
            DEVICEPVID.Instence().InitDeviceConfig();
            this.baseMonitor = new BaseMonitor();
            // On failure the monitor is dropped and -3 returned; the second handler covers
            // removals and the last argument is a one-second TimeSpan passed through to
            // BaseMonitor.
            if (!this.baseMonitor.AddUSBEventWatcher(new EventArrivedEventHandler(usbConnectEventHandler), new EventArrivedEventHandler(usbDisconnectEventHandler), new TimeSpan(0, 0, 1)))
            {
                this.baseMonitor = null;
                return -3;
            }

            // Null arguments start a scan that picks up devices already attached before
            // registration; it runs on its own thread, so 0 is returned without waiting.
            WaitDeviceConnected(null, null, null);

            return 0;
        }
        #endregion

        #region USB Device 名称
        /// <summary>
        /// 获取设备名称
        /// </summary>
        /// <param name="VPID"></param>
        /// <returns></returns>
        public  string GetConnectDeviceName(string VPID)
        {
            // Empty input and an unknown vendor both yield "unknown device".
            if (string.IsNullOrEmpty(VPID))
            {
                return "unknown device";
            }

            string vidValue = "";
            // Takes the first "VID_" plus four characters, e.g. "USB\VID_1234&PID_5678" gives
            // "VID_1234"; matching is case-sensitive, so a lowercase "vid_" finds nothing and an
            // empty string is looked up.
            Match m = Regex.Match(VPID, "VID_[0-9|A-F]{4}");
            if (m.Success)
            {
                vidValue = m.Value;
            }
            string deviceName = DEVICEPVID.Instence().GetDeviceTypeName(vidValue);

            if (string.IsNullOrEmpty(deviceName))
            {
                return "unknown device";
            }

            return deviceName;
        }
        #endregion

        #region USB连接监听事件
        /// <summary>
        /// USB连接监听事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usbConnectEventHandler(object sender, EventArrivedEventArgs e)
        {
            string vpid = "";
            string pid = "";
            // getUsbVPid fills vpid and pid through ref; vpid is what the Android filter and later
            // steps use.
            baseMonitor.getUsbVPid(e, ref vpid, ref pid);

            if (string.IsNullOrEmpty(vpid))
            {
                LogMessager.WriteInfo("Get vid is null.");
                return;
            }

            if (!DEVICEPVID.Instence().CheckIsAndroidDevice(vpid)) {
                // Each character's hash code is logged on its own line before the whole value.
                foreach (char s in vpid.ToCharArray()) {
                    LogMessager.WriteInfo("Vid is not match, vid hash code: " + s.GetHashCode().ToString());
                }
                LogMessager.WriteInfo("Vid is not match, vid:" + vpid); 
                return;
            }

            // Events whose device id yields no serial number are dropped after logging.
            string serialNumber = USBInfoManager.getUsbDeviceSerNumber(baseMonitor.getUsbDeviceID(e));
            if (string.IsNullOrEmpty(serialNumber))
            {
                LogMessager.WriteInfo("Usb serialnumber is null. usbConnectEventHandler return.");
                return;
            }

            // Processing continues on a new thread, so this callback returns without waiting for
            // adb or registry work.
            WaitDeviceConnected(vpid, pid, serialNumber);
        }
        #endregion

        #region usb断开连接监听事件
        /// <summary>
        /// usb断开连接监听事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void usbDisconnectEventHandler(object sender, EventArrivedEventArgs e)
        {
          
                // Events arriving after a failed registration are ignored here.
                if (this.baseMonitor == null) return;

                string vpid = "";
                string pid = "";
                baseMonitor.getUsbVPid(e, ref vpid, ref pid);

            if (string.IsNullOrEmpty(vpid))
            {
                return;
            }

            // Uses the same Android filter as the arrival handler, so only devices that could have
            // been reported as connected produce a disconnect event.
            if (!DEVICEPVID.Instence().CheckIsAndroidDevice(vpid))
            {
                return;
            }

            string serialNumber = USBInfoManager.getUsbDeviceSerNumber(baseMonitor.getUsbDeviceID(e));
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }


            // Vid receives whatever getUsbVPid wrote to vpid.
            UsbDeviceInfo deviceInfo = new UsbDeviceInfo();
            deviceInfo.Pid = pid;
            deviceInfo.Vid = vpid;
            deviceInfo.Serialnumber = serialNumber;
            if (DeviceDisconnectEvent != null)
            {
                DeviceDisconnectEvent(deviceInfo);
            }
        }
        #endregion

        #region 等待USB连接
        /// <summary>
        /// Each call starts its own thread named ADConnectionThread; nothing here serialises them,
        /// so overlapping arrivals run OnUsbConnected concurrently.
        /// </summary>
        private void WaitDeviceConnected(string vid, string pid, string serialNumber)
        {
            new Thread(() =>
            {

                // An empty vid discards pid and serial too: for example ("", "PID_5678", "ABC")
                // runs OnUsbConnected(null, null, null), a full scan.
                if (string.IsNullOrEmpty(vid))
                {
                        OnUsbConnected(null, null, null);                   
                }
                else {
                   OnUsbConnected(vid, pid, serialNumber);
                }
            })
            { Name = "ADConnectionThread" }.Start();
        }
        #endregion

        #region USB 连接操作
        /// <summary>
        /// USB 连接操作
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="serialNumber"></param>
        private void OnUsbConnected(string vid, string pid, string serialNumber)
        {
            // The list is fetched with whatever vid is known, null during a scan, and is reused by
            // the later checks.
            List<UsbPnPEntityInfo> androidDriveList = UsbCore.GetAllAndroidPnPEntitiesList(vid);
            // Without a serial, the entities are searched for the first one that has a service, a
            // readable serial and an adb, MTP or composite Android look.
            if (string.IsNullOrEmpty(serialNumber))
            {
                if (androidDriveList != null && androidDriveList.Count > 0)
                {
                    foreach (UsbPnPEntityInfo mo in androidDriveList)
                    {

                        if (!string.IsNullOrEmpty(mo.Service))
                        {
                            // serialNumber is assigned before the qualification test, so if the
                            // loop ends without a break the last non-empty serial read stays set.
                            serialNumber = USBInfoManager.getUsbDeviceSerNumber(mo.PNPDeviceID);
                            if (string.IsNullOrEmpty(serialNumber))
                            {
                                continue;
                            }

                            // An entity qualifies when its service is a substring of an entry in
                            // either service list, or its name or description mentions adb or
                            // android.
                            int adbCount = UsbAndroidService.Count(u => u.Contains(mo.Service.ToLower()));
                            int mtpCount = Usbccgp.Count(u => u.Contains(mo.Service.ToLower()));
                            bool adbFlag = false;
                            // The "unkown" placeholder keeps the Contains calls off null values.
                            string nameValue = !string.IsNullOrEmpty(mo.Name) ? mo.Name.ToLower() : "unkown";
                            string desValue = !string.IsNullOrEmpty(mo.Description) ? mo.Description.ToLower() : "unkown";
                            if (nameValue.Contains("adb") || nameValue.Contains("android") || desValue.Contains("adb") || desValue.Contains("android"))
                            {
                                adbFlag = true;
                            }
                            if (adbFlag || mtpCount > 0 || adbCount > 0)
                            {
                                LogMessager.WriteInfo("Condition is true");
                                // vid and pid come from the qualifying entity's PNPDeviceID only
                                // when not already supplied, e.g. "USB\VID_1234&PID_5678\ABC"
                                // gives "VID_1234" and "PID_5678".
                                if (string.IsNullOrEmpty(vid))
                                {
                                    Match m = Regex.Match(mo.PNPDeviceID, "VID_[0-9|A-F]{4}");
                                    if (m.Success)
                                    {
                                        vid = m.Value;
                                    }
                                }

                                if (string.IsNullOrEmpty(pid))
                                {
                                    Match m = Regex.Match(mo.PNPDeviceID, "PID_[0-9|A-F]{4}");
                                    if (m.Success)
                                    {
                                        pid = m.Value;
                                    }
                                }

                                // The first qualifying entity ends the search.
                                break;
                            }
                        }
                    }
                }
            }

            // No serial ends processing; an analytics error is sent only when a vid is known.
            if (string.IsNullOrEmpty(serialNumber))
            {
                if (!string.IsNullOrEmpty(vid))
                {
                    TracingUserAction.getInstence().SendMsToGoogleAnalysis(CategoryEnum.Error, "Other Error", string.Format("{0}:{1}", ProductName, "OnUsbConnected: serialnumber is null."), false);
                }
                LogMessager.WriteInfo("Not found usb serialnumber, deviceVpid:" + vid);
                return;
            }
           
            // flagBasic stays false without a subscriber, so checkDeviceUsbModel then never runs.
            bool flagBasic = false;
            if (DeviceConnectingEvent != null)
            {
                UsbDeviceInfo userDeviceInfo = new UsbDeviceInfo();
               userDeviceInfo.Vid = vid;
                userDeviceInfo.Pid = pid;
                userDeviceInfo.Serialnumber = serialNumber;
                flagBasic = DeviceConnectingEvent(userDeviceInfo);
            }

            // DeviceConnectingEvent has already fired even when vid is still empty; in that case
            // the entity fields are logged and the adb checks are skipped.
            if (string.IsNullOrEmpty(vid))
            {
                if (androidDriveList != null)
                {
                    foreach (UsbPnPEntityInfo pnp in androidDriveList)
                    {
                        LogMessager.WriteInfo("---------start pnp-------");
                        LogMessager.WriteInfo(pnp.Caption);
                        LogMessager.WriteInfo(pnp.Description);
                        LogMessager.WriteInfo(pnp.Name);
                        LogMessager.WriteInfo(pnp.Service);
                        LogMessager.WriteInfo(pnp.PNPDeviceID);
                        LogMessager.WriteInfo("---------end pnp----------");
                    }
                }

                return;
            }

            if (flagBasic)
            {
                checkDeviceUsbModel(androidDriveList, serialNumber, vid);
            }
        }
        #endregion

        #region 检查设备是否为USB 调试模式       
        /// <summary>
        /// 检查设备是否为USB 调试模式
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="VPID"></param>
        private void checkDeviceUsbModel(List<UsbPnPEntityInfo> usbPnpEntityList, string serialNumber, string VPID)
        {
            // A true result means adb listed the device under some status and GetAdbDeviceStatus
            // has already raised the matching event, so the registry checks run only when it was
            // not listed.
            bool statusResult = GetAdbDeviceStatus(serialNumber, VPID);
            if (!statusResult)
            {
                //未找到adb进程
                string vidValue = "";
                // vidValue is the VID token, or the whole VPID when none is found, and is used
                // only for InstallADBDriveEvent.
                Match m = Regex.Match(VPID, "VID_[0-9|A-F]{4}");
                if (m.Success)
                {
                    vidValue = m.Value;
                }
                else
                {
                    vidValue = VPID;
                }

                // Codes from the WinUSB check: 1 calls OpenDeviceDebugModel with isCheckDrive
                // false, 2 with it true, -1 reports an error, and 0 or any other value falls
                // through to the driver lookup.
                int debugModelStatus = WinUSBRegistry.CheckWinUSBDebugModelStatus(VPID, usbPnpEntityList);
                if (debugModelStatus == 1)
                {
                    OpenDeviceDebugModel(serialNumber, VPID, false, false);
                    return;
                }
                else if (debugModelStatus == -1)
                {
                    if (DeviceConnectErrorEvent != null)
                    {
                        DeviceConnectErrorEvent(ErrorEnum.NotFoundDevice, "Check device usb debug model failed.");
                    }
                    return;
                }
                else if (debugModelStatus == 2)
                {
                    OpenDeviceDebugModel(serialNumber, VPID, false, true);
                    return;
                }
                else
                {
                    LogMessager.WriteInfo("Check Device Usb debug model result:" + debugModelStatus.ToString());
                }

                // If GetWinUSBRegistryData throws, debugModelStatus keeps its previous value,
                // which leads into the retry branch below.
                try
                {
                    debugModelStatus = WinUSBRegistry.GetWinUSBRegistryData(VPID, usbPnpEntityList);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Get win usb adb interface registry info exception:" + ex.Message);
                }

                LogMessager.WriteInfo("Check Device adb drive result:" + debugModelStatus.ToString());

                //未找到安装ADB驱动
                if (debugModelStatus == 1)
                {

                    // 1 means VID subkeys were found in the registry but none has an adb-like
                    // description, so the driver install is requested at once.
                    if (InstallADBDriveEvent != null)
                    {
                        InstallADBDriveEvent(serialNumber, vidValue);
                    }
                    return;
                }
                else if (debugModelStatus == -1)
                {
                    //错误
                    if (DeviceConnectErrorEvent != null)
                    {
                        DeviceConnectErrorEvent(ErrorEnum.NotFoundDevice, "Check ADB Drive Error");
                    }
                    return;
                }
                else
                {
                    //判断三次是否查到，如果一次都没有查到就安装驱动
                    for (int i = 0; i < 3; i++)
                    {
                        // Otherwise three more adb queries are tried, each killing adb again and
                        // possibly raising events itself; the install is requested only when all
                        // three miss.
                        statusResult = GetAdbDeviceStatus(serialNumber, VPID);
                        if (statusResult) { break; }
                    }
                    if (!statusResult&&InstallADBDriveEvent != null)
                    {
                        InstallADBDriveEvent(serialNumber, vidValue);
                    }
                }
            }
        }
        #endregion       

        #region 获取adb状态
        /// <summary>
        /// 获取adb状态
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="VPID"></param>
        private bool GetAdbDeviceStatus(string serialNumber, string VPID)
        {
            // Returns true only when adb lists this serial number, compared case-insensitively,
            // whatever its status; the status chooses which event is raised before returning.
            bool isListed = false;
            List<AdbConnectDeviceModel> result = null;
            string errorCode = "";

            KillPort killp = new KillPort();
            // Every query starts by killing any running adb process.
            killp.KillProcess("adb");
            
            // A RootSerialNumber targets that device instead and, if it is listed, polls its
            // package list up to 10 times, sleeping 10 s after each unusable answer, so up to
            // about 100 s; the value is cleared afterwards so later queries are untargeted.
            if (!string.IsNullOrEmpty(RootSerialNumber))
            {
                result = ARUsbLibrary.AdbTool.AdbHelper.getConnectDevices(VPID, RootSerialNumber,ref errorCode);
                if (result != null && result.Count > 0)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        string packages = ARUsbLibrary.AdbTool.AdbHelper.WaitCheckAndroidAPKs(RootSerialNumber);
                        if (!string.IsNullOrEmpty(packages) && ! packages.Contains("Error: Could not access the Package Manager")) {
                            LogMessager.WriteInfo("Check device packages result:" + packages);
                            break;
                        }
                        System.Threading.Thread.Sleep(1000*10);
                    }
                }

                RootSerialNumber = null;
            }
            else
            {
                // The untargeted query passes VPID with a null serial.
                result = ARUsbLibrary.AdbTool.AdbHelper.getConnectDevices(VPID, null, ref errorCode);
            }

            if (result != null && result.Count > 0)
            {
                AdbConnectDeviceModel adbModel = result.Find(c => c.SerialNumber.ToLower() == serialNumber.ToLower());

                if (adbModel != null)
                {
                    isListed = true;
                    // Online raises DeviceConnectEvent, Unauthorized or Unknow goes to
                    // OpenDeviceDebugModel with isUnauthorized set, and any other status raises
                    // DeviceOffLineEvent.
                    if (adbModel.Status == DeviceStatus.Online)
                    {
                        //设备连接成功
                        if (DeviceConnectEvent != null)
                        {
                            DeviceConnectEvent(adbModel.SerialNumber, VPID);
                        }
                    }
                    else if (adbModel.Status == DeviceStatus.Unauthorized || adbModel.Status == DeviceStatus.Unknow)
                    {
                        //未授权
                        OpenDeviceDebugModel(adbModel.SerialNumber, VPID, true, false);
                    }
                    else
                    {
                        if (DeviceOffLineEvent!=null)
                        {
                            DeviceOffLineEvent(adbModel.SerialNumber,VPID);
                        }
                        LogMessager.WriteInfo(serialNumber + " device offline!");
                    }
                }
            }
            else
            {
                // An empty or null result raises an ADBPort error only when adb reported an error
                // code; otherwise it just returns false.
                LogMessager.WriteInfo("Get Device Error Code:" + errorCode);
                if (!string.IsNullOrEmpty(errorCode))
                {
                    if (DeviceConnectErrorEvent != null)
                    {
                        DeviceConnectErrorEvent(ErrorEnum.ADBPort, errorCode);
                    }
                }
            }

            return isListed;
        }
        #endregion
            

        #region 开启usb调试模式
        /// <summary>
        /// 开启usb调试模式
        /// </summary>
        /// <param name="serialNumber"></param>
        private void OpenDeviceDebugModel(string serialNumber, string VPID,bool isUnauthorized,bool isCheckDrive)
        {
          
                // Without a subscriber nothing happens, not even the adb restart.
                if (OpenDebugModelEvent != null)
                {

                if(isUnauthorized)
                {
                    // For an unauthorized device the adb server is restarted on a separate thread,
                    // which runs alongside the subscriber call below.
                    new Thread(() =>
                    {

                        AdbHelper.KillAdbServer(serialNumber);
                        AdbHelper.StartAdbServer(serialNumber);
                    })
                    { Name = "StartAdbServer" }.Start();
                }
                
                // A true answer starts a fresh full scan with null arguments.
                if (OpenDebugModelEvent(serialNumber, VPID, isUnauthorized,isCheckDrive))
                    {
                        WaitDeviceConnected(null, null, null);
                    }
                }
        }
        #endregion
        
    }
}
