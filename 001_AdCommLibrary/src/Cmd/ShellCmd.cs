using System;
using System.Diagnostics;
using System.IO;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AdCommLibrary.Cmd
{
    /// <summary>
    /// 命令行执行类，执行cmd命令行命令
    /// </summary>
    public sealed class ShellCmd
    {
        /// <summary>
        /// cmd命令执行结果返回委托
        /// </summary>
        /// <param name="cmdResult"></param>
        public delegate void CmdResultEventHandler(string cmdResult);
        /// <summary>
        /// cmd命令执行结果返回事件
        /// </summary>
        public event CmdResultEventHandler cmdResultEvent;
        /// <summary>
        /// 提供数据的接收（由输出重定向的进程编写的）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (this.cmdResultEvent != null)
                {
                    this.cmdResultEvent(e.Data);
                }
            }
        }
        /// <summary>
        /// 提供数据的接收（由错误输出重定向的进程编写的）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                string errValue = e.Data;
            }
        }
        /// <summary>
        /// 异步执行cmd命令行
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <param name="paramsStr">命令参数</param>
        public void AsyncCmdExcute(string filename, string paramsStr)
        {
            // Not disposed here: disposing stops the asynchronous read, and no output would arrive.
            Process process = new Process();
            process.StartInfo.FileName = filename;
            process.StartInfo.Arguments = paramsStr;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            process.EnableRaisingEvents = true;
            process.Exited += (sender, e) => process.Dispose();
            process.Start();
            process.BeginOutputReadLine();
        }


        /// <summary>
        /// 同步执行adb命令行
        /// </summary>
        /// <param name="paramsStr">命令参数</param>
        public string SyncCmdExcute(string paramsStr)
        {
            string adbPath = Path.Combine(CommonTools.GetStartupPath(), "adb.exe");
            string outputValue = "";

            try
            {
                Process process = new Process()
                {
                    StartInfo =
                    {
                        FileName = adbPath,
                        Arguments = paramsStr,
                        UseShellExecute = false,
                        RedirectStandardInput = true,//重定向输入流
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,//重定向输出流
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };

                process.Start();
               outputValue = process.StandardOutput.ReadToEnd();
               process.StandardError.ReadToEnd();
               process.WaitForExit();
               process.Close();
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("Start adb Exception:" + e.Message);
            }

            return outputValue;
        }

    }
}
