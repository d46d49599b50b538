using System.Diagnostics;
using DriverInstaller.ViewModel;
using ToolsHelper.SysLog;

namespace DriverInstaller
{
    /// <summary>
    /// Holds the main window's view model so that other view models can reach it.
    /// </summary>
    public class MainViewManager
    {
        private static readonly MainViewManager instance = new MainViewManager();

        public static MainViewManager getInstance()
        {
            return instance;
        }

        public MainWindowViewModel MainWindowVM { get; set; }

        /// <summary>
        /// Ends the driver installer processes of that name (without ".exe").
        /// </summary>
        public void closeDriverInstallProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                }
                catch (System.Exception ex)
                {
                    LogMessager.WriteInfo("Close " + processName + " failed:" + ex.Message);
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
