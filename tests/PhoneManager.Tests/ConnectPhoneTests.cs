using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using AdCommLibrary.Communicate.Permission;
using AdCommLibrary.Model;
using AdCommLibrary.MonitorDevice;
using AdCommLibrary.Tools;
using ARUsbLibrary;
using ARUsbLibrary.AdbTool;
using ARUsbLibrary.Model;
using ToolsHelper.Tool;
using Xunit;

namespace PhoneManager.Tests
{
    [Collection("phone")]
    public class ConnectPhoneTests
    {
        private readonly PhoneStub phones;

        public ConnectPhoneTests(PhoneStub phones)
        {
            this.phones = phones;
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>What the USB arrival of the phone raises, then the adb check of it; true when adb lists it.</summary>
        private static bool PlugIn(ARMonitorDevice monitor, string serial)
        {
            Call(monitor, "deviceMonitor_DeviceConnectingEvent", new UsbDeviceInfo { Vid = "VID_18D1", Pid = "PID_4EE7", Serialnumber = serial });
            return (bool)Call(typeof(ARMonitorDevice).GetField("_deviceMonitor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(monitor),
                "GetAdbDeviceStatus", serial, "VID_18D1&PID_4EE7");
        }

        [Fact]
        public void APluggedInPhoneGetsTheCompanionStartedAndIsReportedWithItsInfo()
        {
            string folder = phones.AddPhone("CONN1", "device");
            File.WriteAllText(Path.Combine(folder, "device.json"), "{\"model\":\"Pixel\"}");
            phones.AddRunningPhone("CONN2", ("storage.json", new object[] { new { name = "internal" } }));
            PhoneStub.WriteApk(AdbHelper.PackageName);
            ARMonitorDevice monitor = new ARMonitorDevice();
            List<DeviceInfo> connected = new List<DeviceInfo>();
            ManualResetEvent done = new ManualResetEvent(false);
            monitor.ARDeviceConnectingEvent += device => { };
            monitor.ARDeviceConnectedEvent += device => { lock (connected) connected.Add(device); done.Set(); };
            monitor.RegisterDevicesMonitor(); // WMI is Windows-only: the watcher is not set up here

            bool listed = PlugIn(monitor, "CONN1");
            DeviceInfo second = new DeviceInfo { SerialNumber = "CONN2" };

            Assert.True(listed);
            Assert.True(done.WaitOne(15000)); // the companion's logcat line, not the 20 s fallback
            DeviceInfo first = connected[0];
            Assert.Equal("CONN1", first.SerialNumber);
            Assert.Equal("VID_18D1&PID_4EE7", first.VPID);
            Assert.Equal("CONN1", first.DeviceBaseData.phoneNumber);
            Assert.Equal("0000", AdbHelper.checkWhetherInstallApp("CONN1"));
            Assert.True(AdbHelper.CheckAPKIsRunning("CONN1"));
            Assert.True(monitor.QueryDeviceDetailInfo(second));
            Assert.Single(second.DeviceStorage);
        }

        [Fact]
        public void AnInstalledCompanionWhoseUpdateFailsIsStillStartedAndConnected()
        {
            phones.AddPhone("UPD1", "device", AdbHelper.PackageName);
            File.WriteAllText(Path.Combine(CommonTools.GetStartupPath(), "FtpServiceAPK.apk"), "not a zip");
            ARMonitorDevice monitor = new ARMonitorDevice();
            int failed = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            monitor.ARInstallAPKFailedEvent += () => { failed++; return true; };
            monitor.ARDeviceConnectingEvent += device => { };
            monitor.ARDeviceConnectedEvent += device => done.Set();
            monitor.RegisterDevicesMonitor();

            Assert.True(PlugIn(monitor, "UPD1"));
            Assert.True(done.WaitOne(15000));
            Assert.Equal(1, failed);
        }

        [Fact]
        public void APhoneOfAnotherMakerIsRefusedWithItsReason()
        {
            DEVICEPVID.Instence().InitDeviceConfig();
            ARMonitorDevice monitor = new ARMonitorDevice(SupportDeviceEnum.SAMSUNG);
            List<string> errors = new List<string>();
            monitor.ARDeviceConnectErrorEvent += (message, code, level) => errors.Add(code);

            Call(monitor, "deviceMonitor_ConnectedEvent", "PIXEL1", "VID_18D1&PID_4EE7");
            Call(monitor, "deviceMonitor_ConnectedEvent", "MI1", "VID_2717&PID_FF48");
            Call(monitor, "deviceMonitor_ConnectedEvent", "GALAXY1", "VID_04E8&PID_6860");

            Assert.Equal(new[] { "MISMATCHED", "NOTSUPPORTDEVICE" }, errors);
        }

        [Fact]
        public void PermissionAnswersOfAGrantingAndARefusingPhone()
        {
            phones.AddRunningPhone("GRANT1", ("device.json", new { permissionsGranted = true, defaultSmsApp = true }));
            phones.AddRunningPhone("DENY1", ("device.json", new { permissionsGranted = false }));
            Dictionary<string, List<string>> answers = new Dictionary<string, List<string>>();

            foreach (string serial in new[] { "GRANT1", "DENY1" })
            {
                GrantedPermission permission = new GrantedPermission();
                answers[serial] = new List<string>();
                permission.PermissionResultEvent += answers[serial].Add;
                Assert.True(permission.GetSocket(serial));
                Assert.Equal(0, permission.CheckDevicePermisson());
                Assert.Equal(0, permission.CheckIsSetSMSImport());
                Assert.Equal(0, permission.CheckIsRoot());
            }

            Assert.Equal(new[] { "0000", "0000", "0001" }, answers["GRANT1"]);
            Assert.Equal(new[] { "0001", "0001", "0001" }, answers["DENY1"]);
            Assert.True(DeviceRunState.StartiMobieAPK("GRANT1"));
        }

        [Fact]
        public void RootIsFoundOnlyWhereSuLiesAndUnsafeSerialsRunNothing()
        {
            string rooted = phones.AddPhone("ROOT1", "device");
            Directory.CreateDirectory(Path.Combine(rooted, "fs", "system", "xbin"));
            File.WriteAllText(Path.Combine(rooted, "fs", "system", "xbin", "su"), "");
            string plain = phones.AddPhone("PLAIN1", "device");
            Directory.CreateDirectory(Path.Combine(plain, "fs", "system", "bin"));
            File.WriteAllText(Path.Combine(plain, "fs", "system", "bin", "sudo"), "");
            Environment.SetEnvironmentVariable("PATH", CommonTools.GetStartupPath() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            CheckRootStatus rootedCheck = new CheckRootStatus("");
            CheckRootStatus plainCheck = new CheckRootStatus("/system/bin:/sbin");
            CheckRootStatus unsafeCheck = new CheckRootStatus("");

            rootedCheck.CheckDeviceRootStatus("ROOT1");
            plainCheck.CheckDeviceRootStatus("PLAIN1");
            unsafeCheck.CheckDeviceRootStatus("ROOT1\" & echo su & \"");

            Assert.True(rootedCheck.IsRoot);
            Assert.Equal("su", rootedCheck.RootName);
            Assert.False(plainCheck.IsRoot);
            Assert.False(unsafeCheck.IsRoot);

            // a second check on the same instance, and a serial adb doesn't know, both return
            phones.AddPhone("GONE1", "offline");
            Assert.True(System.Threading.Tasks.Task.Run(() => rootedCheck.CheckDeviceRootStatus("ROOT1")).Wait(20000));
            Assert.True(rootedCheck.IsRoot);
            Assert.True(System.Threading.Tasks.Task.Run(() => plainCheck.CheckDeviceRootStatus("GONE1")).Wait(20000));
            Assert.False(plainCheck.IsRoot);
        }
    }
}
