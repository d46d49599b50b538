using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ARUsbLibrary.ApkTool;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ARUsbLibrary.AdbTool
{
    /// <summary>
    /// Runs adb.exe from the program folder and reads its output: the device list, and the
    /// install, start and stop of the companion app on the phone.
    /// </summary>
    public class AdbHelper
    {
        /// <summary>
        /// Package name of the companion app, the one that logs under calriVioAndroidTAG.
        /// </summary>
        public const string PackageName = "com.calrivio.android";

        /// <summary>
        /// How long, in milliseconds, a wait for the device or an install may take.
        /// </summary>
        public static int WaitDeviceTime = 120000;

        private const int CommandTimeout = 60000;

        /// <summary>
        /// Runs adb.exe with the arguments and returns what it wrote to standard output and standard
        /// error; "" when it cannot start. A run that outlasts the timeout is killed.
        /// </summary>
        private static string RunAdb(string arguments, int timeout = CommandTimeout)
        {
            StringBuilder output = new StringBuilder();
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = Path.Combine(CommonTools.GetStartupPath(), "adb.exe");
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    if (!process.WaitForExit(timeout))
                    {
                        process.Kill();
                        LogMessager.WriteInfo("adb " + arguments + " timed out.");
                    }
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Run adb " + arguments + " exception:" + ex.Message);
            }
            lock (output)
            {
                return output.ToString();
            }
        }

        public static void KillAdbProcess()
        {
            KillTaskProcess("adb.exe");
        }

        public static void KillTaskProcess(string processName)
        {
            new KillPort().KillProcess(Path.GetFileNameWithoutExtension(processName));
        }

        public static void KillAdbServer(string serialNumber)
        {
            RunAdb("kill-server");
        }

        public static void StartAdbServer(string serialNumber)
        {
            RunAdb("start-server");
        }

        /// <summary>
        /// Devices that `adb devices` lists, only the one with serialNumber when it is given. When
        /// adb prints no device list, errorCode gets its message and null is returned.
        /// </summary>
        public static List<AdbConnectDeviceModel> getConnectDevices(string vpid, string serialNumber, ref string errorCode)
        {
            string output = RunAdb("devices");
            int listStart = output.IndexOf("List of devices attached");
            if (listStart < 0)
            {
                errorCode = string.IsNullOrWhiteSpace(output) ? "adb not started" : output.Trim();
                LogMessager.WriteInfo("adb devices failed, vpid:" + vpid + ", " + errorCode);
                return null;
            }

            List<AdbConnectDeviceModel> devices = new List<AdbConnectDeviceModel>();
            foreach (string line in output.Substring(listStart).Split('\n'))
            {
                Match m = Regex.Match(line.Trim(), @"^(\S+)\s+(\S+)$");
                if (!m.Success || m.Groups[1].Value == "List")
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(serialNumber) && !string.Equals(serialNumber, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                AdbConnectDeviceModel model = new AdbConnectDeviceModel();
                model.SerialNumber = m.Groups[1].Value;
                switch (m.Groups[2].Value)
                {
                    case "device": model.Status = DeviceStatus.Online; break;
                    case "offline": model.Status = DeviceStatus.Offline; break;
                    case "unauthorized": model.Status = DeviceStatus.Unauthorized; break;
                    default: model.Status = DeviceStatus.Unknow; break;
                }
                devices.Add(model);
            }
            return devices;
        }

        /// <summary>
        /// Waits up to WaitDeviceTime for the device and returns its package list as
        /// `pm list packages` prints it.
        /// </summary>
        public static string WaitCheckAndroidAPKs(string serialNumber)
        {
            return RunAdb(string.Format("-s {0} wait-for-device shell pm list packages", serialNumber), WaitDeviceTime);
        }

        /// <summary>
        /// "0000" when the companion app is installed, "0001" when it is not, "0002" when adb could
        /// not ask the device.
        /// </summary>
        public static string checkWhetherInstallApp(string serialNumber)
        {
            string output = RunAdb(string.Format("-s {0} shell pm list packages {1}", serialNumber, PackageName));
            if (Regex.IsMatch(output, "^package:" + Regex.Escape(PackageName) + "\\s*$", RegexOptions.Multiline))
            {
                return "0000";
            }
            if (output.Contains("error") || output.Contains("Error"))
            {
                LogMessager.WriteInfo("Check install app failed:" + output);
                return "0002";
            }
            return "0001";
        }

        /// <summary>
        /// Installs or updates the companion app: "0000" on success, the INSTALL_... failure code
        /// that the package manager gives, or "DEFAULT" for any other failure.
        /// </summary>
        public static string InstallApp(string serialNumber)
        {
            string apkPath = ApkHelper.GetApkPath(ApkEnum.FtpServiceAPK);
            if (!File.Exists(apkPath))
            {
                LogMessager.WriteInfo("Apk not found:" + apkPath);
                return "DEFAULT";
            }
            string output = RunAdb(string.Format("-s {0} install -r \"{1}\"", serialNumber, apkPath), WaitDeviceTime);
            LogMessager.WriteInfo("Install app result:" + output);
            if (Regex.IsMatch(output, "^Success", RegexOptions.Multiline))
            {
                return "0000";
            }
            Match m = Regex.Match(output, "INSTALL_[A-Z_]+");
            return m.Success ? m.Value : "DEFAULT";
        }

        public static bool unInstallApp(string serialNumber)
        {
            return Regex.IsMatch(RunAdb(string.Format("-s {0} uninstall {1}", serialNumber, PackageName)), "^Success", RegexOptions.Multiline);
        }

        /// <summary>
        /// Launches the companion app's launcher activity.
        /// </summary>
        public static bool startApp(string serialNumber)
        {
            string output = RunAdb(string.Format("-s {0} shell monkey -p {1} -c android.intent.category.LAUNCHER 1", serialNumber, PackageName));
            return output.Contains("Events injected: 1");
        }

        public static void stopApp(string serialNumber)
        {
            RunAdb(string.Format("-s {0} shell am force-stop {1}", serialNumber, PackageName));
        }

        public static bool CheckAPKIsRunning(string serialNumber)
        {
            return Regex.IsMatch(RunAdb(string.Format("-s {0} shell pidof {1}", serialNumber, PackageName)).Trim(), @"^\d+");
        }

        public static void Wakeupscreen(string serialNumber)
        {
            RunAdb(string.Format("-s {0} shell input keyevent KEYCODE_WAKEUP", serialNumber));
        }
    }
}
