using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AdCommLibrary.Tools
{
    /// <summary>
    /// Lists the tool directories on the device over adb and treats the device as rooted when one
    /// of the names in ROOTNAME appears as a whole space-separated token in the listing.
    /// </summary>
    public class CheckRootStatus
    {
        /// <summary>
        /// Matched exactly and case-sensitively against each token, so "su" matches only a file
        /// named su, not one named sudo.
        /// </summary>
        readonly string[] ROOTNAME = new string[] { "su", "su8", "bdsu" };
        String _rootName = "";
        String _pathDir = "";
        System.Diagnostics.Process process;

        /// <summary>
        /// Rootname. Example:su
        /// </summary>
        public String RootName 
        {
            get { return this._rootName; }
            set { this._rootName = value; }
        }

        private bool _isRoot = false;
        /// <summary>
        /// Device is root. if true is root.
        /// </summary>
        public bool IsRoot 
        {
            get { return this._isRoot; }
            set { this._isRoot = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckRootStatus"/> class.
        /// </summary>
        /// <param name="pathDir">Path dir.Example:system/bin:sbin:/vendor/bin</param>
        public CheckRootStatus(String pathDir)
        {
            this._pathDir = pathDir;
        }

        /// <summary>
        /// Runs on the output-reading thread. After a match or the end marker it writes "exit" to
        /// the cmd.exe input so that WaitForExit in SyncCmdExcute can return.
        /// </summary>
        private void process_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            // Once a match is found, later lines are ignored, so RootName keeps the first matching
            // name.
            if (IsRoot)
                return;
            
            if (!string.IsNullOrEmpty(e.Data))
            {
                String data = e.Data;
                var param = data.Split(new char[]{' '});
                foreach (String paramStr in param)
                {
                    foreach (String root in ROOTNAME)
                    {
                        if (root.Equals(paramStr))
                        {
                            IsRoot = true;
                            RootName = paramStr;
                            if (process != null)
                            {
                                process.StandardInput.WriteLine("exit");
                            }
                            return;
                        }
                    }
                }

                // The marker also appears in the echoed command line, which contains "shell". Only
                // the line printed by the device's echo, without "shell", ends the session.
                if (data.Contains("ADB_TASK_FINISHED") && !data.Contains("shell"))
                {
                    if (process != null)
                    {
                         process.StandardInput.WriteLine("exit");
                    }
                }
            }
        }

        /// <summary>
        /// Allows only characters that cannot break out of the quoted adb command line. An empty or
        /// null value passes.
        /// </summary>
        private static bool IsSafeArgument(string value)
        {
            return string.IsNullOrEmpty(value) || Regex.IsMatch(value, @"^[A-Za-z0-9._:/\-]+$");
        }

        /// <summary>
        /// Checks the device root status.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        public void CheckDeviceRootStatus(String serialNumber)
        {
            // Returns without running adb when the serial has other characters, and IsRoot then
            // keeps its previous value.
            if (!IsSafeArgument(serialNumber))
            {
                return;
            }
            // A check on this instance starts afresh, else a found root from an earlier check
            // makes the output handler skip the end marker.
            IsRoot = false;
            RootName = "";
            string commands = "";    
            string[] pathdirs = null;
            try
            {
                pathdirs = _pathDir.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Check device root exception:" + ex.Message);
                pathdirs = null;
            }
            
            // Falls back to the fixed directory list when pathDir gives no entries, for example ""
            // or "::".
            if (pathdirs == null || pathdirs.Count() == 0)
            {
                commands = "ls /system/bin/ -l; ls /system/xbin/ -l; ls /system/sbin/ -l; ls /sbin/ -l; ls /vendor/bin/ -l;";
            }
            else
            {         
                StringBuilder strbld = new StringBuilder();
                foreach (String dir in pathdirs)
                {
                    // Unsafe entries are dropped silently. If all are dropped, only the end marker
                    // is echoed and IsRoot stays false.
                    if (!IsSafeArgument(dir))
                        continue;
                    strbld.Append(string.Format("ls {0} -l; ", dir));
                }
                commands = strbld.ToString();
            }
            string endmark = "echo \"ADB_TASK_FINISHED\"";

            // Example: serial ABC and pathDir "/sbin" give: adb -s ABC shell "ls /sbin -l; echo
            // "ADB_TASK_FINISHED"" || echo "ADB_TASK_FINISHED". The second echo runs on the
            // computer when adb fails, e.g. for an offline or unknown serial.
            string cmdRoot = string.Format("adb -s {0} shell \"{1}{2}\" || {2}", serialNumber, commands, endmark);
            SyncCmdExcute(cmdRoot);
        }

        /// <summary>
        /// Blocks until cmd.exe exits. This relies on the output handler writing "exit" on a match
        /// or on the end marker, which the device or, when adb fails, the computer echoes.
        /// </summary>
        private void SyncCmdExcute(string paramsStr)
        {
            process = new System.Diagnostics.Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(process_OutputDataReceived);
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            // The command is written before BeginOutputReadLine, so the output handler sees the
            // output from its start.
            process.StandardInput.WriteLine(paramsStr);
            process.BeginOutputReadLine();
            process.WaitForExit();
            process.Close();
        }
    }
}
