/*
 * Checks over ADB that the device's companion app is installed and running, installing it when
 * needed, and can start the app and confirm it answers a handshake. The instance check runs the
 * install step first. That step may ask the monitor device for approval through
 * OnInstallAPKDeniedEvent and then try again. Only after that does it ask ADB whether the app is
 * running. The static starter launches the app and then shakes hands with it through ADDevice,
 * making up to four attempts for each stage.
 */
using ToolsHelper.SysLog;
using System;
using ARUsbLibrary.AdbTool;
using AdCommLibrary.Communicate.Devices;/*
 * 当前类主要用于验证设备运行状态
**/

using AdCommLibrary.MonitorDevice;

namespace AdCommLibrary.Communicate.Permission
{
    /// <summary>
    /// 用于检查设备的运行状态
    /// </summary>
    public class DeviceRunState
    {
        /// <summary>
        /// Optional; when null, an install refused with INSTALL_FAILED_USER_RESTRICTED is reported
        /// as failure without asking anyone.
        /// </summary>
        ARMonitorDevice _arMonitorDevice = null;

        /// <summary>
        /// 用于检查设备的运行状态
        /// </summary>
        /// <param name="arMonitorDevice">ar monitor device.</param>
        public DeviceRunState(ARMonitorDevice arMonitorDevice) {
            _arMonitorDevice = arMonitorDevice;
        }

        /// <summary>
        /// Checks the state of the device.
        /// </summary>
        /// <returns><c>true</c>, if device state was checked, <c>false</c> otherwise.</returns>
        /// <param name="serialNumber">Serial number.</param>
        public bool CheckDeviceStateAndRunAPK(String serialNumber)
        {
            // The install check comes first; when it fails, ADB is never asked about the running
            // state and the result is false.
            bool IsRunning = CheckAPKAndInstall(serialNumber);

            if (IsRunning)
            {
                LogMessager.WriteInfo("Check device run state.");
                // An empty serial still returns false here, after the install check has already
                // used it.
                if (String.IsNullOrEmpty(serialNumber))
                {
                    LogMessager.WriteInfo("Device serialNumber is null.");
                    return false;
                }

                // A false first answer gets exactly one more ADB check, so at most two
                // running-state queries are made.
                IsRunning = AdbHelper.CheckAPKIsRunning(serialNumber);
                if (!IsRunning)
                {
                    IsRunning = AdbHelper.CheckAPKIsRunning(serialNumber);
                }

                return IsRunning;
            }

            return false;
        }
        /// <summary>
        /// 检查iMobie对应的APK是否被安装，如果没有安装，会自动安装
        /// </summary>
        /// <returns><c>true</c>, if insta APK was checked, <c>false</c> otherwise.</returns>
        bool CheckAPKAndInstall(String serialNumber)
        {
            bool IsRunning = false;

            // 1、首先验证是否安装了x_iMobie应用
            String apkInstallState = AdbHelper.checkWhetherInstallApp(serialNumber);
            // Only these two status codes lead to an install attempt; any other answer is
            // rewritten to "0000", so the method returns true without installing.
            if (apkInstallState == "0000" || apkInstallState == "0001")
            {//已经安装可以运行  或者没有安装
                apkInstallState = AdbHelper.InstallApp(serialNumber);
            }
            else
            {
                apkInstallState = "0000";
            }

            // For the two codes above, the status now comes from InstallApp, and only "0000"
            // counts as success.
            if (apkInstallState == "0000")
            {
                IsRunning = true;
            }
            else if (apkInstallState != "0000" && apkInstallState == "INSTALL_FAILED_USER_RESTRICTED")
            {
                if (_arMonitorDevice != null)
                {
                    // The monitor's handler decides whether to retry; on true the method calls
                    // itself, so the install repeats while it stays restricted and the handler
                    // keeps returning true.
                    IsRunning = _arMonitorDevice.OnInstallAPKDeniedEvent(serialNumber);
                    if (IsRunning)
                    {
                        IsRunning = CheckAPKAndInstall(serialNumber);
                    }
                }
            }
            else
            {

                IsRunning = false;
            }

            return IsRunning;
        }

        /// <summary>
        /// Starts the X_calriVio.
        /// </summary>
        /// <returns><c>true</c>, if X_ calriVio was started, <c>false</c> otherwise.</returns>
        /// <param name="serialNumber">Serial number.</param>
        public static bool StartiMobieAPK(String serialNumber)
        {
            LogMessager.WriteInfo("Check device run state.");
            if (String.IsNullOrEmpty(serialNumber))
            {
                LogMessager.WriteInfo("Device serialNumber is null.");
                return false;
            }


            bool IsRunning = false;
            LogMessager.WriteInfo("Device calrivio service not running.");
            // i runs from 0 to 3, so there are up to four launch attempts, 200 ms apart, and the
            // loop stops at the first success.
            for (int i = 0; i <= 3; i++)
            {
                if (AdbHelper.startApp(serialNumber))
                {
                    IsRunning = true;
                    break;
                }
                else {
                    System.Threading.Thread.Sleep(200);
                }
            }
            LogMessager.WriteInfo("Start calrivio service result:" + IsRunning);

            if (IsRunning)
            {
                //开启服务之后，设备端服务需要一定的时间，所以开启之后，发送一次握手协议，
                //后边的程序就可以使用了。返回数据就是没启动设备端服务，或者出现通讯失败。
                ADDevice _adDevice = new ADDevice(serialNumber);
                // Reset so the final result reflects only the handshake; an app that launched but
                // never answers gives false.
                IsRunning = false;
                // Same pattern as the launch loop: up to four handshakes, 200 ms apart.
                for (int i = 0; i <= 3; i++)
                {
                    if (_adDevice.ShakeHandDevice())
                    {
                        IsRunning = true;
                        break;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
                LogMessager.WriteInfo("Shake hand calrivio service result:" + IsRunning);
            }
            LogMessager.WriteInfo("Device run state:" + IsRunning);
            return IsRunning;
        }
    }
}
