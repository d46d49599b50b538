/*
 * Connects Android devices found by ARDeviceMonitor and re-raises its callbacks as this class's
 * events, resolving device names from the VID/PID and mapping ErrorEnum values to string codes.
 * RegisterDevicesMonitor must run first, since every handler uses _deviceMonitor. The connecting
 * callback records a device in _connectedDevices. The later connected callback matches that entry,
 * installs or updates the APK through AdbHelper, starts the app with retries and hands off to
 * ServiceManager. When ServiceManager reports the app's socket, a handshake and info query run and
 * ARDeviceConnectedEvent is raised. The shared isConnected flag, cleared by the disconnect
 * handler, stops each stage early.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Threading;
using AdCommLibrary.Communicate.Devices;
using AdCommLibrary.Model;
using ARUsbLibrary;
using AdCommLibrary.Cmd;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ARUsbLibrary.AdbTool;
using AdCommLibrary.Tools;
using System.Linq;

namespace AdCommLibrary.MonitorDevice
{
    public class ARMonitorDevice
    {
        public delegate void ARConnectMessageHandler(string resourceName);
        public delegate void ARDeviceConnectErrorHandler(string errorMsg, string errorCode,int level = 0);
        public delegate void ARDeviceConnectedHandler(DeviceInfo deviceInfo);
        public delegate void ARDeviceConnectingHandler(DeviceInfo deviceInfo);
        public delegate void ARDeviceDisconnectHandler(DeviceInfo deviceInfo);
        public delegate void ARDeviceOffLineHandler(string deviceName, string vpid);
        public delegate void ARInstallADBDriveHandler(string deviceName, string vpid);
        /// <summary>
        /// Return true to have InstallOrUpdateApk try the install again after a restricted-user
        /// failure; false, or no subscriber, leaves isCommunicate false so the app is not started.
        /// </summary>
        public delegate bool ARInstallAPKDeniedHandler(string deviceName);
        public delegate bool ARInstallAPKFailedHandler();
        public delegate void AROpenDebugCompleteHandler();
        /// <summary>
        /// The subscriber's result becomes the value deviceMonitor_OpenDebugModelEvent returns to
        /// ARDeviceMonitor; with no subscriber that value is false.
        /// </summary>
        public delegate bool AROpenDebugModelHandler(string deviceName, string vpid, bool isUnauthorized, bool isCheckDrive);
        public delegate void AROpenUsbMTPModelHandler(string deviceName);

        public event ARDeviceConnectingHandler ARDeviceConnectingEvent;
        public event ARDeviceConnectedHandler ARDeviceConnectedEvent;
        public event ARDeviceDisconnectHandler ARDeviceDisconnectEvent;
        public event ARInstallADBDriveHandler ARInstallADBDriveEvent;
        public event AROpenDebugModelHandler AROpenDebugModelEvent;
        public event ARDeviceOffLineHandler ARDeviceOffLineEvent;
        public event ARDeviceConnectErrorHandler ARDeviceConnectErrorEvent;
        public event ARInstallAPKDeniedHandler ARInstallAPKDeniedEvent;
        public event ARInstallAPKFailedHandler ARInstallAPKFailedEvent;
        public event AROpenUsbMTPModelHandler AROpenUsbMTPModelEvent;
        public event AROpenDebugCompleteHandler AROpenDebugCompleteEvent;
        public event ARConnectMessageHandler ARConnectMessageEvent;

        /// <summary>
        /// Devices recorded by the connecting callback and removed by the disconnect callback, each
        /// with VPID stored as "vid&amp;pid". The list instance is also the lock both handlers
        /// take, so it must not be replaced.
        /// </summary>
        List<DeviceInfo> _connectedDevices = new List<DeviceInfo>();
        private ARDeviceMonitor _deviceMonitor;

        /// <summary>
        /// One flag for the whole instance, not per device: set when a connected callback proceeds
        /// and cleared when any tracked device disconnects. Install, the start-app retries, the
        /// handshake loop and the query all check it and stop once it is false.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// Gate for deviceMonitor_ConnectedEvent: the first caller sees 0 and proceeds, and later
        /// callers sleep until it is reset to 0 at the end of that handler.
        /// </summary>
        private int connectedCount = 0;
        /// <summary>
        /// Counts successful app starts; reset to 0 before each connect's install step and passed
        /// by ref to StartAndroidApk.
        /// </summary>
        int startApkNum = 0;
        private object lockdevice = new object();
        private object lockConnecting = new object();
        private object lockDisConnect = new object();
        /// <summary>
        /// ALL accepts every device; any other value must equal, by enum name, the type name
        /// DEVICEPVID reports for the device's vpid.
        /// </summary>
        private SupportDeviceEnum _supportEnum;

        public ARMonitorDevice()
        {
            _supportEnum = SupportDeviceEnum.ALL;
        }

        public ARMonitorDevice(SupportDeviceEnum supportDeviceEnum)
        {
            _supportEnum = supportDeviceEnum;
        }

        /// <summary>
        /// Builds a new ARDeviceMonitor filtered by the support enum's name and returns
        /// RegisterUsbMonitor's result unchanged. The handlers are attached before
        /// RegisterUsbMonitor runs, so callbacks raised during registration already reach this
        /// class.
        /// </summary>
        public int RegisterDevicesMonitor()
        {
            _deviceMonitor = new ARDeviceMonitor(_supportEnum.ToString());
            _deviceMonitor.DeviceConnectingEvent += new ARDeviceMonitor.DeviceConnectingHandler(deviceMonitor_DeviceConnectingEvent);
            _deviceMonitor.DeviceConnectEvent += new ARDeviceMonitor.DeviceConnectHandler(deviceMonitor_ConnectedEvent);
            _deviceMonitor.DeviceDisconnectEvent += new ARDeviceMonitor.DeviceDisconnectHandler(deviceMonitor_DisconnectedEvent);
            _deviceMonitor.InstallADBDriveEvent += new ARDeviceMonitor.InstallADBDriveHandler(deviceMonitor_InstallAdbDriveEvent);
            _deviceMonitor.OpenDebugModelEvent += new ARDeviceMonitor.OpenDebugModelHandler(deviceMonitor_OpenDebugModelEvent);
            _deviceMonitor.DeviceOffLineEvent += new ARDeviceMonitor.DeviceOffLineHandler(deviceMonitor_DeviceOffLineEvent);
            _deviceMonitor.OpenUsbMTPModelEvent += new ARDeviceMonitor.OpenUsbMTPModelHandler(deviceMonitor_OpenUsbMTPModelEvent);
            _deviceMonitor.DeviceConnectErrorEvent += new ARDeviceMonitor.DeviceConnectErrorHandler(deviceMonitor_DeviceConnectErrorEvent);
            return _deviceMonitor.RegisterUsbMonitor();
        }

        /// <summary>
        /// Only detaches the handlers. _deviceMonitor stays assigned, so SetWaitSerialNumber and
        /// CleanRootDevice still act on it. Does nothing if RegisterDevicesMonitor never ran.
        /// </summary>
        public void UnRegisterDevicesMonitor()
        {
            if (_deviceMonitor != null)
            {
                _deviceMonitor.DeviceConnectEvent -= new ARDeviceMonitor.DeviceConnectHandler(deviceMonitor_ConnectedEvent);
                _deviceMonitor.DeviceDisconnectEvent -= new ARDeviceMonitor.DeviceDisconnectHandler(deviceMonitor_DisconnectedEvent);
                _deviceMonitor.InstallADBDriveEvent -= new ARDeviceMonitor.InstallADBDriveHandler(deviceMonitor_InstallAdbDriveEvent);
                _deviceMonitor.OpenDebugModelEvent -= new ARDeviceMonitor.OpenDebugModelHandler(deviceMonitor_OpenDebugModelEvent);
                _deviceMonitor.DeviceOffLineEvent -= new ARDeviceMonitor.DeviceOffLineHandler(deviceMonitor_DeviceOffLineEvent);
                _deviceMonitor.DeviceConnectingEvent -= new ARDeviceMonitor.DeviceConnectingHandler(deviceMonitor_DeviceConnectingEvent);
                _deviceMonitor.OpenUsbMTPModelEvent -= new ARDeviceMonitor.OpenUsbMTPModelHandler(deviceMonitor_OpenUsbMTPModelEvent);
                _deviceMonitor.DeviceConnectErrorEvent -= new ARDeviceMonitor.DeviceConnectErrorHandler(deviceMonitor_DeviceConnectErrorEvent);
            }
        }

        /// <summary>
        /// Passes a resource key such as "Connecting_Install_Apk" or "Connecting_Start_Apk" to
        /// subscribers.
        /// </summary>
        private void OnConnectMessageEvent(string resourceName)
        {
            if (ARConnectMessageEvent != null)
            {
                ARConnectMessageEvent(resourceName);
            }
        }

        /// <summary>
        /// Maps four ErrorEnum values to string codes and passes the message and level through
        /// unchanged; for example, portadb_occupied becomes "ADBPORT_OCCUPY". Any other ErrorEnum
        /// value raises nothing.
        /// </summary>
        private void deviceMonitor_DeviceConnectErrorEvent(ErrorEnum errorEnum, string errorMsg, int level)
        {
            if (ARDeviceConnectErrorEvent != null)
            {
                if (errorEnum == ErrorEnum.read_device_failed)
                {
                    ARDeviceConnectErrorEvent(errorMsg, "UNABLE_READ_DEVICE", level);
                }
                else if (errorEnum == ErrorEnum.portadb_occupied)
                {
                    ARDeviceConnectErrorEvent(errorMsg, "ADBPORT_OCCUPY", level);
                }
                else if (errorEnum == ErrorEnum.not_support_device)
                {
                    ARDeviceConnectErrorEvent(errorMsg, "NOTSUPPORTDEVICE", level);
                }
                else if (errorEnum == ErrorEnum.device_mismatched)
                {
                    ARDeviceConnectErrorEvent(errorMsg, "MISMATCHED", level);
                }
            }            
        }

        private void RestartAdbServer()
        {
            Thread restartAdbThread = new Thread(() =>
            {
                AdbHelper.KillTaskProcess("adb.exe");
                AdbHelper.StartAdbServer(null);
            });
            restartAdbThread.Name = "RestartAdbServerThread";
            restartAdbThread.Start();
        }

        private void deviceMonitor_OpenUsbMTPModelEvent(string vpid)
        {
            if (AROpenUsbMTPModelEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                AROpenUsbMTPModelEvent(deviceName);
            }
        }

        /// <summary>
        /// The serial number from the monitor is not forwarded; subscribers get the resolved name
        /// and the raw vpid.
        /// </summary>
        private void deviceMonitor_DeviceOffLineEvent(string serialNumber, string vpid)
        {
            if (ARDeviceOffLineEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                ARDeviceOffLineEvent(deviceName, vpid);
            }
        }

        /// <summary>
        /// Returns whether the monitor should continue with this USB device. It continues only when
        /// a connecting subscriber exists and either nothing is tracked or this serial is already
        /// tracked. Example: A is tracked and B plugs in, so B gets false and is not added. If A is
        /// plugged in again, the old A entry is removed through the disconnect handler and a fresh
        /// entry is added.
        /// </summary>
        private bool deviceMonitor_DeviceConnectingEvent(ARUsbLibrary.Model.UsbDeviceInfo usbDeviceInfo)
        {
            bool isContinue = false;
            // The list's lock, which the disconnect handler also takes, keeps the check and the add
            // to _connectedDevices atomic when callbacks arrive at the same time.
            lock (_connectedDevices)
            {
                //这里需要判断是否允许下个回调（有些设备我们是不支持连接的）
                if (ARDeviceConnectingEvent != null)
                {
                    if (_connectedDevices == null || _connectedDevices.Count == 0)
                    {
                        isContinue = true;
                    }
                    else
                    {
                        for (int i = 0; i < _connectedDevices.Count; i++)
                        {
                            if (_connectedDevices[i].SerialNumber == usbDeviceInfo.Serialnumber)
                            {
                                //发送disconnected 回调
                                isContinue = true;
                                // The disconnect handler's nested lock on the same list does not
                                // block, because Monitor locks are re-entrant for the owning
                                // thread. That handler returns true whenever the list was
                                // non-empty, so the loop stops right after the removal instead of
                                // stepping past a shifted index.
                                bool retResult = deviceMonitor_DisconnectedEvent(usbDeviceInfo);
                                if (retResult) break;
                            }
                        }
                    }

                    if (isContinue)
                    {
                        DeviceInfo deviceInfo = new DeviceInfo();
                        deviceInfo.SerialNumber = usbDeviceInfo.Serialnumber;
                        // The connected handler requires its vpid to be a substring of this value,
                        // ignoring case, while the disconnect handler looks for Vid and Pid
                        // separately.
                        deviceInfo.VPID = usbDeviceInfo.Vid + "&" + usbDeviceInfo.Pid;
                        // The name lookup here uses the VID alone, while the other handlers pass
                        // the full vpid.
                        deviceInfo.DeviceName = _deviceMonitor.GetConnectDeviceName(usbDeviceInfo.Vid);
                        _connectedDevices.Add(deviceInfo);
                        ARDeviceConnectingEvent(deviceInfo);
                    }
                }
            }

            return isContinue;
        }

        /// <summary>
        /// Runs the full connect for a device the connecting handler recorded. A null or empty
        /// serial or vpid ends the handler before the gate. connectStatus is 0 for a supported
        /// device, -1 when the type matches no SupportDeviceEnum member (reported as
        /// not_support_device), and -2 when it matches a supported member other than the configured
        /// one (device_mismatched).
        /// </summary>
        private void deviceMonitor_ConnectedEvent(string serialNumber, string vpid)
        {
            LogMessager.WriteInfo("Android device connected, SerialNumber:" + serialNumber);
            if (string.IsNullOrEmpty(serialNumber))
            {
                LogMessager.WriteInfo("Device serialNumber is null, disconnect.");
                return;
            }
            if (string.IsNullOrEmpty(vpid))
            {
                LogMessager.WriteInfo("Device vpid is null, disconnect.");
                return;
            }
            int connectStatus = -1;
            if (_supportEnum != SupportDeviceEnum.ALL)
            {
                string deviceType = ARUsbLibrary.DEVICEPVID.Instence().GetDeviceTypeName(vpid);
                if (_supportEnum.ToString() == deviceType)
                {
                    connectStatus = 0;
                }
                else
                {
                    // Example: when configured for one member, a device whose type name equals
                    // that member gets 0, a device whose type name equals another non-ALL member
                    // gets -2, and a type name matching no member stays -1.
                    foreach (SupportDeviceEnum teDevice in System.Enum.GetValues(typeof(SupportDeviceEnum)))
                    {
                        if (teDevice != SupportDeviceEnum.ALL && teDevice.ToString() == deviceType)
                        {
                            connectStatus = -2;
                            break;
                        }
                    }
                }
            }
            else
            {
                connectStatus = 0;
            }

            if (connectStatus == 0)
            {
                #region 连接设备
                // Post-increment gate. A caller that reads 0 moves the count to 1 and goes on. A
                // caller that reads non-zero keeps incrementing and sleeping 500 ms until the
                // running handler resets the count to 0.
                while (connectedCount++ != 0)
                {
                    Thread.Sleep(500);
                }

                //连接中 
                lock (lockdevice)
                {
                    // Set before the install so the isConnected checks in the steps below pass; a
                    // disconnect during those steps clears it and they stop.
                    isConnected = true;
                    //如果设备联通就马上下一个回调
                    if (AROpenDebugCompleteEvent != null && isConnected)
                    {
                        AROpenDebugCompleteEvent();
                    }
                    DeviceInfo deviceInfo;
                    // Finds the entry the connecting handler added: the serial is compared
                    // ignoring case, and vpid must be contained in the stored "vid&pid". No entry
                    // means the device was not accepted there, for example a second device, so
                    // nothing is installed.
                    lock (_connectedDevices) deviceInfo = this._connectedDevices.Find(c =>  c.SerialNumber.ToLower() == serialNumber.ToLower() && c.VPID.ToLower().Contains(vpid.ToLower()));
                    if (deviceInfo != null)
                    {
                        // Keeps the connected callback's spelling of the serial, which the adb
                        // calls below use.
                        deviceInfo.SerialNumber = serialNumber;
                        startApkNum = 0;
                        bool isCommunicate = false;
                        bool doInstallApk = false;
                        InstallOrUpdateApk(deviceInfo, ref isCommunicate,ref doInstallApk);
                        // StartAndroidApk runs only when the install step reports that
                        // communication can go on; doInstallApk tells it whether the running app
                        // must be stopped first.
                        if (isCommunicate)
                        {
                            StartAndroidApk(deviceInfo, doInstallApk, ref startApkNum);
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Only connection one device, return connnect device.");
                    }
                }
                #endregion
            }
            else if (connectStatus == -1)
            {
                deviceMonitor_DeviceConnectErrorEvent(ErrorEnum.not_support_device, "Not support android device.", 0);
            }
            else if (connectStatus == -2)
            {
                deviceMonitor_DeviceConnectErrorEvent(ErrorEnum.device_mismatched, "Not support android device.", 0);
            }
            // Reset on every path past the early validation returns, including the unsupported
            // ones, which releases any waiting callers.
            connectedCount = 0;
        }

        /// <summary>
        /// Returns false only when nothing is tracked; otherwise it returns true, whether or not a
        /// match was found. A match needs the VPID to contain both Vid and Pid and the serial to be
        /// equal ignoring case. Clearing isConnected also stops whatever device is mid-connect,
        /// since the flag is shared.
        /// </summary>
        private bool deviceMonitor_DisconnectedEvent(ARUsbLibrary.Model.UsbDeviceInfo usbDeviceInfo)
        {
            if (_connectedDevices == null || _connectedDevices.Count == 0)
            {
                return false;
            }
            lock (_connectedDevices)
            {
                try
                {
                    //找到断开的那个
                    DeviceInfo tDeviceInfo = this._connectedDevices.Find(c => c.VPID.Contains(usbDeviceInfo.Vid) && c.VPID.Contains(usbDeviceInfo.Pid) && c.SerialNumber.ToLower() == usbDeviceInfo.Serialnumber.ToLower());
                    if (tDeviceInfo != null)
                    {
                        isConnected = false;
                        int existIndex = _connectedDevices.IndexOf(tDeviceInfo);
                        if (existIndex >= 0)
                        {
                            _connectedDevices.RemoveAt(existIndex);
                        }
                        if (ARDeviceDisconnectEvent != null)
                        {
                            ARDeviceDisconnectEvent(tDeviceInfo);
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Not exist device connected. connected Count:" + _connectedDevices.Count
                            + "; Disconnect usb vpid:" + usbDeviceInfo.Vid);
                    }
                }
                catch(Exception)
                {
                    
                }
            }
            return true;
        }

        private void deviceMonitor_InstallAdbDriveEvent(string serialNumber, string vpid)
        {
            if (ARInstallADBDriveEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                ARInstallADBDriveEvent(deviceName, vpid);
            }
        }

        /// <summary>
        /// When the device is unauthorized, the debug-complete event fires first; then the
        /// debug-model subscriber decides the value returned to the monitor.
        /// </summary>
        private bool deviceMonitor_OpenDebugModelEvent(string serialNumber, string vpid, bool isUnauthorized,bool isCheckDrive)
        {
            if (isUnauthorized)
            {
                if (AROpenDebugCompleteEvent != null)
                {
                    AROpenDebugCompleteEvent();
                }
            }

            if (AROpenDebugModelEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                return AROpenDebugModelEvent(deviceName, vpid, isUnauthorized,isCheckDrive);
            }
            return false;
        }

        private void OnConnectErrorEvent(string message, string errorCode)
        {
            if (ARDeviceConnectErrorEvent != null)
            {
                ARDeviceConnectErrorEvent(message, errorCode);
            }
        }

        private string GetVPIDValue(string USBVPID)
        {
            if (string.IsNullOrEmpty(USBVPID))
            {
                return null;
            }
            string retResult = "";
            Match match = Regex.Match(USBVPID, @"VID_[0-9|A-F]{4}");
            if (match.Success)
            {
                retResult = match.Value;
            }
            else
            {
                retResult = USBVPID;
            }
            return retResult;
        }

        /// <summary>
        /// Installs or updates the APK and reports through the ref flags: isCommunicate says
        /// whether the app should be started, and isInstallApk says whether an install ran.
        /// checkWhetherInstallApp results "0000" and "0001" install directly, and "0003" uninstalls
        /// and then installs. Any other result skips installing and counts as success.
        /// </summary>
        private void InstallOrUpdateApk(DeviceInfo deviceInfo,ref bool isCommunicate,ref bool isInstallApk)
        {
            LogMessager.WriteInfo("Install update android apk to device, SerialNumber:" + deviceInfo.SerialNumber);
            // Starts at the success value, and only an install call changes it. Every result other
            // than "0000" goes through the failure handling below.
            string isInstallResult = "0000";//成功；
            isInstallApk = false;
            isCommunicate = false;
            string serialNumber = deviceInfo.SerialNumber;
            if (!isConnected)
            {
                isCommunicate = false;
                return;
            }
            String isInstallApp = AdbHelper.checkWhetherInstallApp(serialNumber);
            if (isInstallApp == "0000" || isInstallApp == "0001")//已安装 || 需要卸载
            {
                if (isConnected)
                {
                    //开始安装程序
                    OnConnectMessageEvent("Connecting_Install_Apk");
                    isInstallResult = AdbHelper.InstallApp(serialNumber);
                    isInstallApk = true;
                }
            }
            else if (isInstallApp == "0003")
            {
                if (isConnected)
                {
                    if (AdbHelper.unInstallApp(serialNumber))
                    {
                        //开始安装程序
                        OnConnectMessageEvent("Connecting_Install_Apk");
                        isInstallResult = AdbHelper.InstallApp(serialNumber);
                        isInstallApk = true;
                    }
                    else
                    {
                        // A failed uninstall is treated as success, so the app is still started,
                        // with isInstallApk false so that StartAndroidApk stops the old app first.
                        isInstallResult = "0000";//失败;//不提示
                        LogMessager.WriteInfo("UnInstall phonerescue apk failed.");
                    }
                }
            }
            else
            {
                isInstallResult = "0000";
            }

            // Example: "INSTALL_FAILED_USER_RESTRICTED" asks the subscriber. "DEFAULT", or any
            // other text containing "INSTALL_", raises the failure event but still communicates.
            // Anything else raises an error with that text as the code and leaves isCommunicate
            // false.
            if (isInstallResult != "0000")
            {
                if (isInstallResult == "INSTALL_FAILED_USER_RESTRICTED")
                {
                    if (ARInstallAPKDeniedEvent != null)
                    {
                        bool retResult = ARInstallAPKDeniedEvent(deviceInfo.DeviceName);
                        if (retResult)//点允许的话需要重新安装apk
                        {
                            // The recursive call resets both ref flags and repeats the whole
                            // check; it recurses again each time the subscriber answers true and
                            // the same failure returns.
                            InstallOrUpdateApk(deviceInfo, ref isCommunicate, ref isInstallApk);
                        }
                    }
                }
                //安装错误 android 5.0之后安装的时候系统也弹提示 所以让并继续发送版本信息等请求 这样能确定是否调试已经开启 当然会填写日志
                else if (isInstallResult == "DEFAULT" || isInstallResult.Contains("INSTALL_"))
                {
                    if (ARInstallAPKFailedEvent != null)
                    {
                        ARInstallAPKFailedEvent();//Call APP提示弹窗界面
                    }
                    isCommunicate = isConnected;
                }
                else
                {
                    if (isConnected)
                    {
                        OnConnectErrorEvent("Install phoneresuce.apk failed", isInstallResult);
                    }
                    else
                    {
                        isCommunicate = false;
                    }
                }
            }
            else
            {
                isCommunicate = isConnected;
            }

            LogMessager.WriteInfo("Install update apk to device, result:" + isInstallResult);
        }

        /// <summary>
        /// Finds the device by exact, case-sensitive serial and returns the subscriber's answer; an
        /// empty serial, no subscriber or no match each give false.
        /// </summary>
        public bool OnInstallAPKDeniedEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            if (ARInstallAPKDeniedEvent != null)
            {
                DeviceInfo foundDeviceInfo = this._connectedDevices.Find(c => c.SerialNumber == serialNumber);
                if (foundDeviceInfo != null)
                {
                    return ARInstallAPKDeniedEvent(foundDeviceInfo.DeviceName);
                }
            }
            return false;
        }

        /// <summary>
        /// When no install ran, an app already on the device is stopped first, so the start below
        /// relaunches it. On success the connect continues asynchronously: ServiceManager raises
        /// SocketPrepareCompleteEvent when the app's socket is ready or its timer expires.
        /// </summary>
        private void StartAndroidApk(DeviceInfo deviceInfo,bool isInstallApk,ref int startNum)
        {
            if (!isInstallApk)
            {
                if (isConnected)
                {
                    AdbHelper.stopApp(deviceInfo.SerialNumber);
                }
            }
            LogMessager.WriteInfo("Start android apk service.");
            OnConnectMessageEvent("Connecting_Start_Apk");
            bool isStartApk = false;
            int retryCount = 0;
            // retryCount runs 0, 1, 2, 3, so startApp gets at most four back-to-back attempts, and
            // only while isConnected holds.
            while (isConnected && retryCount <= 3)
            {
                if (AdbHelper.startApp(deviceInfo.SerialNumber))
                {
                    isStartApk = true;
                    break;
                }
                retryCount++;
            }

            if (isStartApk && isConnected)
            {
                startNum++;
                ServiceManager serviceManager = new ServiceManager(deviceInfo);
                // Subscribed before WaitServiceSocket, so the completion, which ServiceManager
                // raises at most once, reaches serviceManager_SocketPrepareCompleteEvent.
                serviceManager.SocketPrepareCompleteEvent += serviceManager_SocketPrepareCompleteEvent;
                serviceManager.WaitServiceSocket();
            }
            else
            {
                // A failure after a disconnect stays silent; only a still-connected device gets
                // START_APP_FAILED.
                if (isConnected)
                {
                    OnConnectErrorEvent("Start PhoneRescue Application failed!", "START_APP_FAILED");
                }
            }
        }

        /// <summary>
        /// Runs when ServiceManager finishes, which may be on its timer's thread-pool thread. It
        /// unsubscribes from that instance, then raises ARDeviceConnectedEvent only if the detail
        /// query succeeds and the device is still connected.
        /// </summary>
        private void serviceManager_SocketPrepareCompleteEvent(ServiceManager serviceManager)
        {
            if (serviceManager != null)
            {
                serviceManager.SocketPrepareCompleteEvent -= serviceManager_SocketPrepareCompleteEvent;
            }

            LogMessager.WriteInfo("Start query android device info.");
            //设备建立连接后 查询android设备详细信息 主要检查是否ROOT
            if (QueryDeviceDetailInfo(serviceManager.deviceObject))
            {
                if (ARDeviceConnectedEvent != null && isConnected)
                {
                    ARDeviceConnectedEvent(serviceManager.deviceObject);
                }
            }
        }

        public bool QueryDeviceDetailInfo(DeviceInfo deviceInfo)
        {
            bool isSuccess = true;
            ADDevice adDevice = new ADDevice(deviceInfo.SerialNumber, deviceInfo);
            int index = 0;
            // Up to seven handshakes (index 0 to 6), each preceded by a 1.5 s sleep, so about 10.5
            // s at most. index ends at 0 after a success and at 7 after seven failures.
            while (isConnected && index <= 6)
            {
                Thread.Sleep(1500);
                if (adDevice.ShakeHandDevice())
                {
                    index = 0;
                    break;
                }
                else
                {
                    index++;
                }
            }
            // If the loop never ran because the device disconnected, index is still 0: no query
            // runs then, and the result is a failure.
            if (index == 0 && isConnected)
            {
                // Query<int> must return 0; it gets one try plus up to three retries 400 ms apart
                // before UNABLE_READ_DEVICEINFO is raised.
                int queryResult = adDevice.Query<int>();
                if (queryResult != 0)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Thread.Sleep(400);
                        queryResult = adDevice.Query<int>();
                        if (queryResult == 0)
                        {
                            break;
                        }
                    }
                    if (queryResult != 0)
                    {
                        isSuccess = false;
                        OnConnectErrorEvent("PhoneRescue cannot read Android device info!", "UNABLE_READ_DEVICEINFO");
                    }
                }
            }
            else
            {
                isSuccess = false;
                if (isConnected)
                {
                    OnConnectErrorEvent("PhoneRescue cannot communicate with the Android device!", "SHAKEHAND_FAILED");
                }
            }

            return isSuccess;
        }

        public void WakeupDeviceScreen(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            AdbHelper.Wakeupscreen(serialNumber);
        }

        /// <summary>
        /// Has an effect only after RegisterDevicesMonitor. Sets AdbHelper.WaitDeviceTime to 30000
        /// for a root wait or 120000 otherwise, and records the serial as the monitor's
        /// RootSerialNumber, which CleanRootDevice clears.
        /// </summary>
        public void SetWaitSerialNumber(string serialNumber,bool isRoot)
        {
            if (_deviceMonitor != null)
            {
                AdbHelper.WaitDeviceTime = isRoot ? 30000 : 120000;
                _deviceMonitor.RootSerialNumber = serialNumber;
            }
        }

        //加了自己链接无法取得root权限设备清空rootserialnumber 以防后续无法正常取得ROOT权限
        public void CleanRootDevice()
        {
            if (_deviceMonitor != null)
            {
                _deviceMonitor.RootSerialNumber = null;               
            }
        }
    }
}
