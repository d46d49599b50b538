using System.Collections.Generic;
using System.Linq;
using ARUsbLibrary.AdbTool;
using Xunit;

namespace PhoneManager.Tests
{
    [Collection("phone")]
    public class AdbHelperTests
    {
        private readonly PhoneStub phones;

        public AdbHelperTests(PhoneStub phones)
        {
            this.phones = phones;
        }

        [Fact]
        public void ListsDevicesAndInstallsTheCompanionApp()
        {
            phones.AddPhone("ADB1", "device", "com.android.chrome");
            phones.AddPhone("ADB2", "device");
            PhoneStub.WriteApk(AdbHelper.PackageName);
            string error = null;

            List<AdbConnectDeviceModel> all = AdbHelper.getConnectDevices("VID_18D1&PID_4EE7", null, ref error);
            List<AdbConnectDeviceModel> one = AdbHelper.getConnectDevices("VID_18D1&PID_4EE7", "ADB2", ref error);

            Assert.Contains(all, d => d.SerialNumber == "ADB1" && d.Status == DeviceStatus.Online);
            Assert.Contains(all, d => d.SerialNumber == "ADB2" && d.Status == DeviceStatus.Online);
            Assert.Equal("ADB2", one.Single().SerialNumber);
            Assert.Equal("0001", AdbHelper.checkWhetherInstallApp("ADB1"));
            Assert.Equal("0000", AdbHelper.InstallApp("ADB1"));
            Assert.Equal("0000", AdbHelper.checkWhetherInstallApp("ADB1"));
            Assert.Equal("0001", AdbHelper.checkWhetherInstallApp("ADB2"));
            Assert.True(AdbHelper.startApp("ADB1"));
            Assert.True(AdbHelper.CheckAPKIsRunning("ADB1"));
            AdbHelper.stopApp("ADB1");
            Assert.False(AdbHelper.CheckAPKIsRunning("ADB1"));
            Assert.True(AdbHelper.unInstallApp("ADB1"));
            Assert.Equal("0001", AdbHelper.checkWhetherInstallApp("ADB1"));
        }

        [Fact]
        public void UnauthorizedAndOfflineDevicesAreReportedAndRefused()
        {
            phones.AddPhone("LOCKED1", "unauthorized");
            phones.AddPhone("OFF1", "offline");
            PhoneStub.WriteApk(AdbHelper.PackageName);
            string error = null;

            List<AdbConnectDeviceModel> devices = AdbHelper.getConnectDevices("", null, ref error);

            Assert.Equal(DeviceStatus.Unauthorized, devices.Single(d => d.SerialNumber == "LOCKED1").Status);
            Assert.Equal(DeviceStatus.Offline, devices.Single(d => d.SerialNumber == "OFF1").Status);
            Assert.Equal("0002", AdbHelper.checkWhetherInstallApp("LOCKED1"));
            Assert.Equal("DEFAULT", AdbHelper.InstallApp("OFF1"));
            Assert.False(AdbHelper.startApp("LOCKED1"));
        }

        [Fact]
        public void AnApkThatIsNotAnApkGivesThePackageManagersCode()
        {
            phones.AddPhone("ADB3", "device");
            System.IO.File.WriteAllText(ARUsbLibrary.ApkTool.ApkHelper.GetApkPath(ARUsbLibrary.ApkTool.ApkEnum.FtpServiceAPK), "not a zip");

            Assert.Equal("INSTALL_PARSE_FAILED_NOT_APK", AdbHelper.InstallApp("ADB3"));
        }
    }
}
