using System;
using System.Diagnostics;
using ToolsHelper.SysLog;

namespace ARUsbLibrary.AdbTool
{
    /// <summary>
    /// Ends processes by name, as adb's own server process, so that the port it holds is free.
    /// </summary>
    public class KillPort
    {
        /// <summary>
        /// Kills every process called processName (without ".exe").
        /// </summary>
        public void KillProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Kill process " + processName + " failed:" + ex.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
