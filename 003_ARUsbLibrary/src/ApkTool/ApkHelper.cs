using System.IO;
using ToolsHelper.Tool;

namespace ARUsbLibrary.ApkTool
{
    public enum ApkEnum
    {
        /// <summary>
        /// The companion app that runs the socket service on the phone.
        /// </summary>
        FtpServiceAPK
    }

    /// <summary>
    /// The companion APKs ship beside the program as &lt;ApkEnum name&gt;.apk.
    /// </summary>
    public class ApkHelper
    {
        public static string GetApkPath(ApkEnum apk)
        {
            return Path.Combine(CommonTools.GetStartupPath(), apk.ToString() + ".apk");
        }

        /// <summary>
        /// 0 when the APK is there, -2 when it is missing.
        /// </summary>
        public static int CheckApkAvailable(ApkEnum apk)
        {
            return File.Exists(GetApkPath(apk)) ? 0 : -2;
        }
    }
}
