/*
 * Static helpers for the installer. They find the startup folder and a per-program folder under
 * the user's roaming application data, and create named cache subfolders beneath it on demand.
 * Other helpers verify a file's Authenticode signature and check a substring of its signer, read a
 * file's product version, run an installer with /passive and wait for it, hash files with MD5,
 * extract embedded resources to disk, kill processes by name and open URLs through the shell. Every cache getter goes through
 * GetAPPDATAPath, so its fallback chain decides where all cache data lands. Many helpers swallow
 * exceptions and report failure through a return value or an empty string.
 */
using System;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Reflection;

namespace DriverInstaller.Utilities
{
    public static class CommonTools
    {

        /// <summary>
        /// 获取程序启动路径
        /// </summary>
        /// <returns></returns>
        public static string GetStartupPath()
        {
            // Starts empty, so if both lookups below fail the caller gets an empty string rather
            // than null.
            string appPath = "";
            try
            {
                //用程序进程的主模块的模块名得到程序运行的路径
                appPath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            // Falls back to the application domain's base directory. Unlike
            // Application.StartupPath, this value normally ends with a directory separator, so
            // callers should join paths with Path.Combine.
            if (string.IsNullOrEmpty(appPath))
            {
                //得到当前应用程序域的文件路径/文件URI
                try
                {
                    appPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return appPath;
        }


        /// <summary>
        /// 验证签名者
        /// </summary>
        /// <returns></returns>
        public static bool GetNameOfSigner(string filePath, string signerName)
        {
            bool matched = false;
            try
            {
                // The file's Authenticode signature and its chain to a trusted root are verified
                // first; a file that fails is not signed by anyone we trust.
                if (VerifyTrust(filePath) != 0)
                {
                    return false;
                }
                // Reads the Authenticode certificate embedded in the file. An unsigned or missing
                // file throws here, and the method then returns false.
                X509Certificate cert = X509Certificate.CreateFromSignedFile(filePath);

                string signName = cert.Subject;
                // This is a case-sensitive substring test on the subject: a subject "CN=Example
                // Corp, O=Example Corp" matches signerName "Example".
                if (signName.Contains(signerName))
                {
                    matched = true;
                }
                else
                {
                    matched = false;
                }

                return matched;
            }
            catch (Exception)
            {
            }
            return matched;
        }

        /// <summary>
        /// 获得文件版本信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Version GetFileVersion(string filePath)
        {
            try
            {
                FileVersionInfo systemFileVersion = FileVersionInfo.GetVersionInfo(filePath);
                Version newVersion = new Version(systemFileVersion.ProductVersion);
                return newVersion;
            }
            catch
            {
                return new Version(0, 0);
            }
        }

        /// <summary>
        /// Runs the file with the /passive switch and blocks until it exits. A true result only
        /// means the process started and finished without an exception; its exit code is never
        /// read.
        /// </summary>
        public static bool Install(string filePath)
        {
            try
            {
                System.Diagnostics.Process pro = new System.Diagnostics.Process();
                pro.StartInfo.FileName = filePath;
                pro.StartInfo.Arguments = "/passive";
                pro.Start();
                pro.WaitForExit();
                pro.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each cache getter below maps to its own subfolder of GetAPPDATAPath(); this one gives
        /// GetAPPDATAPath() + "\DownloadFiles".
        /// </summary>
        public static string GetDownloadFileCachePath()
        {
            return GetiMobieCachePath("DownloadFiles");
        }

        public static string GetAdPictrueCachePath()
        {
            return GetiMobieCachePath("ADPictrues");
        }

        public static string GetDecompressCachePath()
        {
            return GetiMobieCachePath("DecompressFiles");
        }

        public static string GetiMobieXMLCachePath()
        {
            return GetiMobieCachePath("DownloadXml");
        }

        public static string GetLibResourceCachePath()
        {
            return GetiMobieCachePath("LibResource");
        }

        /// <summary>
        /// Creates the subfolder on first use. When GetAPPDATAPath returns an empty string, that
        /// empty string is returned unchanged and nothing is created.
        /// </summary>
        private static string GetiMobieCachePath(string foldername)
        {
            string path = GetAPPDATAPath();

            if (!string.IsNullOrEmpty(path))
            {
                path = Path.Combine(path, foldername);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            return path;
        }

        /// <summary>
        /// With deletethis true, the folder itself is removed recursively. Otherwise only its files
        /// and subfolders are removed and the folder stays. Failures on single items are ignored,
        /// so some content may remain.
        /// </summary>
        public static void ClearDirectoryContent(string path, bool deletethis)
        {
            if (deletethis)
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch
                {

                }
            }
            else
            {
                // The listing calls are outside any try, so in this branch the path must exist or
                // Directory.GetFiles throws to the caller.
                string[] filelist = Directory.GetFiles(path);
                if (filelist != null && filelist.Count() > 0)
                {
                    foreach (string file in filelist)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                }

                // Subfolders are removed after the files, each one recursively and independently
                // of the others.
                string[] directorylist = Directory.GetDirectories(path);
                if (directorylist != null && directorylist.Count() > 0)
                {
                    foreach (string directory in directorylist)
                    {
                        try
                        {
                            Directory.Delete(directory, true);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex digits, or an empty string when the file does
        /// not exist.
        /// </summary>
        public static string GetMd5(string path)
        {
            if (File.Exists(path))
            {
                MD5CryptoServiceProvider md = new MD5CryptoServiceProvider();
                // Opened with FileShare.Read so that other readers can keep the file open while it
                // is hashed.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
                md.ComputeHash(fs);
                fs.Close();

                byte[] resultByte = md.Hash;

                StringBuilder hash = new StringBuilder();
                foreach (byte hashByte in resultByte)
                {
                    // X2 pads each byte to two uppercase digits: 0x0A becomes "0A" and 0xFF
                    // becomes "FF".
                    hash.Append(string.Format("{0:X2}", hashByte));
                }
                return hash.ToString();
            }
            return "";
        }

        /// <summary>
        /// Extracts an embedded resource to BaseFolderPath\DllName and always returns that path,
        /// even when extraction failed and no file exists there.
        /// </summary>
        public static string LoadResource(string BaseFolderPath, string ResourceName, string DllName)
        {
            string DestDllPath = Path.Combine(BaseFolderPath, DllName);

            try
            {
                if (File.Exists(DestDllPath))
                {
                    // Deleting first means GetResourceFile always sees a missing file and copies
                    // afresh, instead of keeping an old file of equal length. If the delete
                    // throws, the catch skips the copy.
                    File.Delete(DestDllPath);
                }

                GetResourceFile(ResourceName, DestDllPath);

            }
            catch (Exception)
            {
            }
            return DestDllPath;
        }

        /// <summary>
        /// Returns 1 when an existing file could not be deleted, and 0 when it was deleted or was
        /// not there.
        /// </summary>
        public static int DeleteResource(string SourcePath)
        {
            if (File.Exists(SourcePath))
            {
                try
                {
                    File.Delete(SourcePath);
                }
                catch (Exception)
                {

                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Looks the resource up by its full manifest name in the executing assembly.
        /// </summary>
        private static void GetResourceFile(string resouece, string destPath)
        {
            Stream resourceFileStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resouece);
            // A file that is already present with the same byte length is kept as it is. Only a
            // missing file or a length mismatch triggers a rewrite: FileMode.Create truncates,
            // then the resource is copied in 64 KB chunks.
            if (!File.Exists(destPath) || new FileInfo(destPath).Length != resourceFileStream.Length)
            {
                using (FileStream fileStream = new FileStream(destPath, FileMode.Create))
                {
                    byte[] bytes = new byte[65536];
                    int read;
                    while ((read = resourceFileStream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        fileStream.Write(bytes, 0, read);
                    }
                }
            }
            resourceFileStream.Close();
        }

        /// <summary>
        /// 杀掉相关进程
        /// </summary>
        /// <param name="processname"></param>
        public static void KillProc(string processname)
        {
            // Compares case-insensitively with Process.ProcessName, which has no .exe extension,
            // so pass "setup" rather than "setup.exe". Every matching process is killed.
            foreach (Process proc in Process.GetProcesses())
            {
                if (proc.ProcessName.ToString().ToLower() == processname.ToLower())
                {
                    proc.Kill();
                    continue;
                }
            }

        }

        /// <summary>
        /// 获取本地AppData文件夹下的程序目录"AppData\Roaming\calriVio\programname"
        /// </summary>
        /// <returns></returns>
        public static string GetAPPDATAPath()
        {

            // Resolves roaming AppData through three sources in turn: the special folder, the
            // Shell Folders registry value, then Documents\AppData. It then appends a fixed folder
            // and a program-name folder, creating them. The result is empty when all three sources
            // yield nothing.
            string appdatapath = "";
            try
            {
                appdatapath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception)
            {
                appdatapath = "";
            }
            if (string.IsNullOrEmpty(appdatapath))
            {
                try
                {
                    // Second source: the AppData value under the current user's Explorer Shell
                    // Folders key, read through Register when IsSubKeyExist returns true.
                    Register reg = new Register(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders\",  RegDomain.CurrentUser);
                    if (reg.IsSubKeyExist())
                    {

                        object appDataValue = reg.ReadRegeditKey("AppData");
                        appdatapath = appDataValue.ToString();
                    }
                }
                catch (Exception)
                {
                    appdatapath = "";
                }
            }

            if (string.IsNullOrEmpty(appdatapath))
            {
                // The last resort builds an AppData folder inside the Personal (Documents) folder
                // and creates it if needed. If the Personal folder does not exist, the path stays
                // empty.
                string homePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (Directory.Exists(homePath))
                {
                    homePath = Path.Combine(homePath, "AppData");

                    if (!Directory.Exists(homePath))
                    {
                        Directory.CreateDirectory(homePath);
                    }
                    appdatapath = homePath;
                }
            }

            if (!string.IsNullOrEmpty(appdatapath))
            {
                appdatapath = System.IO.Path.Combine(appdatapath, "calriVio");

                string programName = "";

                try
                {
                    // The program folder name is the friendly name up to its first dot, so
                    // "DriverInstaller.exe" gives "DriverInstaller".
                    if (AppDomain.CurrentDomain != null && !string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
                    {
                        string[] names = AppDomain.CurrentDomain.FriendlyName.Split('.');
                        if (names != null && names.Length > 0)
                        {
                            programName = names[0];
                        }
                        else
                        {
                            programName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

                            if (!string.IsNullOrEmpty(programName))
                            {
                                programName = programName.Replace(".", "").Replace("exe", "").Replace("EXE", "");
                            }
                        }
                    }
                    else
                    {
                        // Uses the manifest module name with dots and "exe" removed:
                        // "DriverInstaller.exe" becomes "DriverInstallerexe" and then
                        // "DriverInstaller".
                        programName = System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;

                        if (!string.IsNullOrEmpty(programName))
                        {
                            programName = programName.Replace(".", "").Replace("exe", "");
                        }
                    }
                }
                catch (Exception)
                {
                    // If the name lookup throws, a yyyyMMddHHmmss timestamp is used instead, so
                    // each such run gets a different folder.
                    programName = DateTime.Now.ToString("yyyyMMddHHmmss");
                }

                // Final shape is <AppData>\<fixed folder>\<programName>, created below if it is
                // missing.
                appdatapath = System.IO.Path.Combine(appdatapath, programName);

                if (!Directory.Exists(appdatapath))
                {
                    Directory.CreateDirectory(appdatapath);
                }

            }
            return appdatapath;
        }

        /// <summary>
        /// Returns the text after the last '/', so "files/driver.7z" gives "driver.7z". A string
        /// without '/' comes back whole, because LastIndexOf gives -1 and the start becomes 0. A
        /// trailing '/' gives an empty name, and null or empty input gives "DownLoadFile.7z".
        /// </summary>
        public static string GetNameByPath(string urlpath)
        {
            string filename = "";
            if (!string.IsNullOrEmpty(urlpath))
            {
                try
                {
                    filename = urlpath.Substring(urlpath.LastIndexOf("/") + 1);
                }
                catch
                {
                    filename = "DownLoadFile.7z";
                }
            }
            else
            {
                return "DownLoadFile.7z";
            }
            return filename;
        }

        /// <summary>
        /// Opens the URL with its registered handler without activating the new window. Null or
        /// empty input does nothing.
        /// </summary>
        public static void OpenURL(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    ShellExecute(IntPtr.Zero, "open", url, null, null, (int)ShowWindowCommands.SW_SHOWNOACTIVATE);
                }
                catch (Exception)
                {
                    // Only reached when the ShellExecute call throws. An error code returned by
                    // ShellExecute is not examined and does not lead here.
                    System.Diagnostics.Process.Start(url);
                }
            }
        }

        /// <summary>Specifies how a window is to be shown.</summary>
        private enum ShowWindowCommands : int
        {

            /// <summary>Hides the window and activates another window.</summary>
            SW_HIDE = 0,
            /// <summary>Activates and displays a window. If the window is minimized or maximized, the system restores it to its original size and position. An application should specify this flag when displaying the window for the first time.</summary>
            SW_SHOWNORMAL = 1,
            /// <summary>Activates and displays a window. If the window is minimized or maximized, the system restores it to its original size and position. An application should specify this flag when displaying the window for the first time.</summary>
            SW_NORMAL = 1,
            /// <summary>Activates the window and displays it as a minimized window.</summary>
            SW_SHOWMINIMIZED = 2,
            /// <summary>Activates the window and displays it as a maximized window.</summary>
            SW_SHOWMAXIMIZED = 3,
            /// <summary>Activates the window and displays it as a maximized window.</summary>
            SW_MAXIMIZE = 3,
            /// <summary>Displays a window in its most recent size and position. The active window remains active.</summary>
            SW_SHOWNOACTIVATE = 4,
            /// <summary>Activates the window and displays it in its current size and position.</summary>
            SW_SHOW = 5,
            /// <summary>Minimizes the specified window and activates the next top-level window in the Z order.</summary>
            SW_MINIMIZE = 6,
            /// <summary>Displays the window as a minimized window. The active window remains active.</summary>
            SW_SHOWMINNOACTIVE = 7,
            /// <summary>Displays the window in its current size and position. The active window remains active.</summary>
            SW_SHOWNA = 8,
            /// <summary>Activates and displays the window. If the window is minimized or maximized, the system restores it to its original size and position. An application should specify this flag when restoring a minimized window.</summary>
            SW_RESTORE = 9,
            /// <summary>Sets the show state based on the SW_* value specified in the STARTUPINFO structure passed to the CreateProcess function by the program that started the application.</summary>
            SW_SHOWDEFAULT = 10,
            /// <summary>Maximizes a window.</summary>
            SW_MAX = 10,
        }

        /// <summary>
        /// Win32 shell call that opens lpFile with the verb in lpOperation; OpenURL passes "open"
        /// and SW_SHOWNOACTIVATE.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>WINTRUST_ACTION_GENERIC_VERIFY_V2: Authenticode signature and certificate chain.</summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Returns 0 when the file's embedded signature is valid and chains to a trusted root,
        /// without any UI.
        /// </summary>
        private static int VerifyTrust(string filePath)
        {
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = filePath };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // WTD_UI_NONE, WTD_REVOKE_NONE, WTD_CHOICE_FILE
                WINTRUST_DATA data = new WINTRUST_DATA { cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = 2, fdwRevocationChecks = 0, dwUnionChoice = 1, pFile = pFile };
                return WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, ref data);
            }
            finally
            {
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }

    }
}
