using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using ToolsHelper.Tool;
using Xunit;

namespace PhoneManager.Tests
{
    /// <summary>
    /// Points the adb.exe stand-in (stubs/phone, copied beside the tests) at a fresh data folder and
    /// its own server port, and lays out phones in it. Tests that use it run one at a time.
    /// </summary>
    public class PhoneStub : IDisposable
    {
        public readonly string DataRoot = Path.Combine(Path.GetTempPath(), "phone-stub-" + Guid.NewGuid().ToString("N"));

        public PhoneStub()
        {
            Directory.CreateDirectory(DataRoot);
            Environment.SetEnvironmentVariable("PHONE_STUB_DATA", DataRoot);
            Environment.SetEnvironmentVariable("ANDROID_ADB_SERVER_PORT", Network.FreePort().ToString());
        }

        /// <summary>Adds a phone in the given adb state with the given packages; returns its folder.</summary>
        public string AddPhone(string serial, string state = "device", params string[] packages)
        {
            string folder = Path.Combine(DataRoot, serial);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "adb.json"), JsonConvert.SerializeObject(new { state = state, packages = packages }));
            return folder;
        }

        /// <summary>Adds a phone whose companion app is installed and started, holding the given JSON files.</summary>
        public string AddRunningPhone(string serial, params (string file, object content)[] files)
        {
            string folder = AddPhone(serial, "device", ARUsbLibrary.AdbTool.AdbHelper.PackageName);
            foreach (var (file, content) in files)
            {
                File.WriteAllText(Path.Combine(folder, file), JsonConvert.SerializeObject(content));
            }
            Assert.True(ARUsbLibrary.AdbTool.AdbHelper.startApp(serial));
            return folder;
        }

        /// <summary>Writes a companion APK beside the program, declaring the given package.</summary>
        public static void WriteApk(string package)
        {
            string path = Path.Combine(CommonTools.GetStartupPath(), "FtpServiceAPK.apk");
            File.Delete(path);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("AndroidManifest.xml").Open()))
            {
                writer.Write("<manifest package=\"" + package + "\"/>");
            }
        }

        public void Dispose()
        {
            using (Process adb = Process.Start(Path.Combine(CommonTools.GetStartupPath(), "adb.exe"), "kill-server"))
            {
                adb.WaitForExit();
            }
            Directory.Delete(DataRoot, true);
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneStub>
    {
    }
}
