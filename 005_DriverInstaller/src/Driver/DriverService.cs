/*
 * Runs driver installers and waits for each to finish. CMDInstallDriver runs the DPInst build that
 * matches the OS bitness through a hidden cmd.exe in the driver folder. Before that, it starts a
 * two-minute DispatcherTimer on the application's Dispatcher whose single tick asks MainViewManager to close the DPInst process by
 * name. InstallSamsungDriver runs a vendor setup executable directly from its own folder. The
 * static timer is the only state the methods share.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using ToolsHelper.SysLog;
using DriverInstaller.Utilities;

namespace DriverInstaller.Driver
{
    public class DriverService
    {
        /// <summary>
        /// Replaced on each CMDInstallDriver call and set to null once it has fired.
        /// </summary>
        private static DispatcherTimer _timer;
        [DllImport("kernel32.dll")]
        public static extern int WinExec(string exeName, int operType);


        static void OpenDispatcherTime()
        {
            _timer = new DispatcherTimer(DispatcherPriority.Normal, System.Windows.Application.Current.Dispatcher);
            _timer.Tick += OnTick;
            // Tick is raised on the application's Dispatcher, not on the thread calling
            // CMDInstallDriver, which blocks until the installer exits.
            _timer.Interval = TimeSpan.FromMinutes(2);
            _timer.Start();
            
        }

        static void OnTick(object sender, EventArgs e)
        {
            // The timer is stopped at once, so the close request happens at most once per install.
            _timer.Stop();

            _timer = null;
            //Close DPinst.exe || DPInst32.exe since the process has too long
            MainViewManager viewManager = MainViewManager.getInstance();
            // The process name is chosen the same way the executable is chosen in
            // CMDInstallDriver. Process names carry no ".exe" extension.
            if(Environment.Is64BitOperatingSystem)
            {
                viewManager.closeDriverInstallProcess("DPInst_x64");
            }
            else
            {
                viewManager.closeDriverInstallProcess("DPInst32");
            }
        }

        /// <summary>
        /// Install driver via program is successful, but the process is nerver exit
        /// </summary>
        /// <param name="workPath"></param>
        public static void  CMDInstallDriver(string workPath)
        {
            OpenDispatcherTime();
            string changeFolderCommand = "";
            string installCommand = "";
            if (Environment.Is64BitOperatingSystem)
            {
                // "cd /d" changes the drive as well as the folder. The quotes keep paths with
                // spaces intact.
                changeFolderCommand = "cd /d \"" + workPath + "\"";
                // /SW runs DPInst without showing its wizard.
                installCommand = "dpinst_x64.exe /SW";
            }
            else
            {
                changeFolderCommand = "cd /d \"" + workPath + "\"";
                installCommand = "DPInst32.exe /SW";
            }

            try
            {
                Process p=new Process();

                p.StartInfo.FileName = "cmd.exe";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // The commands go to cmd's standard input in order: change folder, run the
                // installer, then exit.
                p.StandardInput.WriteLine(changeFolderCommand);
                p.StandardInput.WriteLine(installCommand);
                // "exit" ends the shell once the installer returns, which lets ReadToEnd and
                // WaitForExit complete.
                p.StandardInput.WriteLine("exit");
                // Output is read to the end before WaitForExit, so a full redirected output buffer
                // cannot stall the child process.
                p.StandardOutput.ReadToEnd();
                
                p.WaitForExit();
                if (p != null)
                {
                    p.Close();
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("CMDInstallDriver Exception:" + ex.Message);
            }

        }


        /// <summary>
        /// Install Samsung Driver
        /// </summary>
        /// <param name="driverPath"></param>
        public static void InstallSamsungDriver(string driverPath)
        {

            
            // The setup runs with its own folder as working directory, so files it refers to by
            // relative path are found there.
            string directory = System.IO.Path.GetDirectoryName(driverPath);
            // When the file does not exist, the method returns without running or logging
            // anything.
            if(File .Exists(driverPath))
            {
                try
                {
                    ProcessStartInfo procInfo = new ProcessStartInfo();
                    procInfo.FileName = driverPath;
                    // With UseShellExecute off, FileName has to be an executable file, not a
                    // document that relies on a file association.
                    procInfo.UseShellExecute = false;
                    procInfo.WorkingDirectory = directory;
                    Process proc = Process.Start(procInfo);
                    // The call blocks until the vendor setup exits. No timeout applies here.
                    proc.WaitForExit();
                    if (proc != null)
                    {
                        proc.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Install Samsung Driver Exception:" + ex.Message);
                }
            }
        }
    }
}
