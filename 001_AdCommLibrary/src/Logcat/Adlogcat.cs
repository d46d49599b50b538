using System.IO;
using AdCommLibrary.Cmd;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AdCommLibrary.Logcat
{
    /// <summary>
    /// Copies the companion app's logcat lines of the attached device into the program's log.
    /// </summary>
    public class Adlogcat
    {
        private ShellCmd shellCmd;

        public void InitLogcat()
        {
            shellCmd = new ShellCmd();
            shellCmd.cmdResultEvent += line => LogMessager.WriteInfo("logcat:" + line);
            shellCmd.AsyncCmdExcute(Path.Combine(CommonTools.GetStartupPath(), "adb.exe"), "logcat -s calriVioAndroidTAG");
        }
    }
}
