/*
 * Wraps the kernel32 private-profile functions to write one ini value, read one value and list the
 * keys of a section, creating the ini file before writes. It also extracts an embedded resource
 * from the executing assembly to disk, as CommonTools.LoadResource does. The difference is that a
 * resource name resolving to no stream is skipped and no file is written.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DriverInstaller.Utilities
{
    /// <summary>
    /// 主要处理iniFile
    /// </summary>
    public class InitializationFileHelper
    {

        [DllImport("kernel32")]
        public static extern int WritePrivateProfileString(string section,
                                                            string key,
                                                            string val,
                                                            string filePath);

        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(
                    string section,
                    string key,
                    string def,
                    StringBuilder retval,
                    int size,
                    string filePath
                    );

        /// <summary>
        /// char[] overload used by iniGetAllKeys. With a null key, the call writes all key names
        /// separated by '\0', which a StringBuilder would cut off at the first null.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(
                    string section,
                    string key,
                    string def,
                    [In, Out] char[] lpReturnedString,
                    int size,
                    string filePath);

        /// <summary>
        /// Deletes any existing file at the target, then extracts. Errors are swallowed and the
        /// path is returned even when no file was written.
        /// </summary>
        public static string LoadResource(string BaseFolderPath, string ResourceName, string DllName)
        {
            string DestDllPath = Path.Combine(BaseFolderPath, DllName);

            try
            {
                if (File.Exists(DestDllPath))
                {
                    File.Delete(DestDllPath);
                }

                GetResourceFile(ResourceName, DestDllPath);

            }
            catch (System.Exception)
            {
            }
            return DestDllPath;
        }


        /// <summary>
        /// 写入INI Value
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="iniPath"></param>
        /// <returns></returns>
        public static long writeValue(string section,
                                      string key,
                                      string value,
                                      string iniPath)
        {
            // Creates an empty file first when none exists at iniPath.
            fileDetect(iniPath);

            return WritePrivateProfileString(section, key, value, iniPath);
        }

        /// <summary>
        /// 获取INI Value
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="iniPath"></param>
        /// <returns></returns>
        public static string getValue(string section,
                                      string key,
                                      string iniPath)
        {
            // The buffer holds 500 characters including the terminator, so values longer than 499
            // characters are truncated. A missing key, section or file yields an empty string
            // through the "" default.
            StringBuilder strTmp = new StringBuilder(500);
            GetPrivateProfileString(section, key, "", strTmp, 500, iniPath);
            return strTmp.ToString();
        }

        private static void fileDetect(string path)
        {
            if (!File.Exists(path))
            {
                FileStream fs = File.Create(path);
                fs.Close();
            }
        }

        /// <summary>
        /// 读取键
        /// </summary>
        /// <returns></returns>
        public static string[] iniGetAllKeys(string section, string iniPath)
        {
            string[] key = new string[0];
            if (string.IsNullOrEmpty(section))
            {
                // A null or empty section throws ArgumentException instead of returning the empty
                // array.
                throw new System.ArgumentException("No Section", "section");
            }
            char[] chars = new char[10240];
            // The return value is the count of characters copied. Zero means the section is
            // missing or has no keys, and the empty array is returned.
            int bytesReturned = GetPrivateProfileString(section,
                                                    null,
                                                    null,
                                                    chars,
                                                    10240,
                                                    iniPath
                                                    );
            if (bytesReturned != 0)
            {
                // The buffer string keeps its trailing zeros; splitting on '\0' with
                // RemoveEmptyEntries drops them, so "a\0b\0\0..." gives ["a", "b"].
                var value = new string(chars);
                key = value.Split(new char[] { '\0' }, System.StringSplitOptions.RemoveEmptyEntries);
            }
            return key;
        }

        /// <summary>
        ///  获取资源方法
        /// </summary>
        /// <param name="resouece"></param>
        /// <param name="destPath"></param>
        private static void GetResourceFile(string resouece, string destPath)
        {
            Stream resourceFileStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resouece);
            // An unknown resource name gives a null stream, so nothing is written.
            if (resourceFileStream == null)
                return;
            // An existing file of the same length is kept. Otherwise FileMode.Create truncates it
            // and the resource is copied in 64 KB chunks.
            if (!File.Exists(destPath) || new FileInfo(destPath).Length != resourceFileStream.Length)
            {
                using (FileStream fileStream = new FileStream(destPath, System.IO.FileMode.Create))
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
    }
}
