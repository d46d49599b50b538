using System;

namespace ToolsHelper.Tool
{
    public class CommonTools
    {
        /// <summary>
        /// The folder of the running program: the application domain's base directory, as
        /// DriverInstaller's CommonTools falls back to; "" when it cannot be read.
        /// </summary>
        public static string GetStartupPath()
        {
            string appPath = "";
            try
            {
                appPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception)
            {
            }
            return appPath;
        }
    }
}
