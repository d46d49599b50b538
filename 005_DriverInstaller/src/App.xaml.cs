/*
 * Starts the installer when launched with one argument of the form "VPID;DriverName;WindowHandle",
 * and shuts down when that argument is missing or empty. The three parts go into an InstallModel.
 * That model builds the MainWindow and MainWindowViewModel, and the view model is registered with
 * the MainViewManager singleton so other code can reach it. The caller's window handle is kept so
 * that messages can be sent back to it.
 */
using DriverInstaller.Model;
using ToolsHelper.SysLog;
using DriverInstaller.Utilities;
using DriverInstaller.ViewModel;
using System;
using System.Windows;
using System.Linq;
namespace DriverInstaller
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Caller's window handle, copied from the parsed arguments at startup and used as the
        /// target for SendMessageToWindow.
        /// </summary>
        private Int64 SenderWindowIntper = 0;

        protected override void OnStartup(StartupEventArgs e)
        {
            LogMessager.Init();
            InstallModel model = null;
            if (e.Args != null && e.Args.Count() > 0)
            {
                string argument = e.Args[0];
                if (!string.IsNullOrEmpty(argument))
                {
                    model = new InstallModel();
                    // Empty pieces are dropped, so "abc;;drv;1234" still yields three parts:
                    // "abc", "drv" and "1234".
                    string[] argumentParts = argument.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    if (argumentParts != null && argumentParts.Count() == 3)
                    {
                        model.VPID = argumentParts[0];
                        model.DriverName = argumentParts[1];
                        // The third part is the caller's window handle as a decimal number, which
                        // becomes the reply target.
                        model.WindowIntper = Int64.Parse(argumentParts[2]);
                        LogMessager.WriteInfo("VPID" + model.VPID + "     DriverName:" + model.DriverName + "       WindowIntper:" + model.WindowIntper);
                    }
                    else
                    {
                        LogMessager.WriteInfo("Args count:" + argumentParts.Count());
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Args [0] is null, Shutdown project.");
                }
            }
            else
            {
                LogMessager.WriteInfo("Args is null, Shutdown project.");
            }
            if (model == null)
            {
                Current.Shutdown();
                return;
            }
            // The window is only built and shown when the instance check returns false.
            if (ProcessHasBeenlaunched()==false)
            {
                SenderWindowIntper = model.WindowIntper;
                base.OnStartup(e);
                MainWindow window = new MainWindow(model.WindowIntper);
                MainWindowViewModel windowViewModel = new MainWindowViewModel(window, model);
                window.DataContext = windowViewModel;
                MainViewManager viewManager = MainViewManager.getInstance();
                viewManager.MainWindowVM = windowViewModel;

                window.Show();
            }
            else
            {
                Current.Shutdown();
            }
        }

        private void SendMessageToWindow(string message)
        {
            try
            {
                ContactWithSender.SendMessage("", SenderWindowIntper, message);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns true when another running process shares this process's name (the current
        /// process is counted among them). It also returns true when enumerating the
        /// processes throws.
        /// </summary>
        private bool ProcessHasBeenlaunched()
        {
            try
            {
                System.Diagnostics.Process[] pro = System.Diagnostics.Process.GetProcesses();
                string AppProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                var procs = pro.Where(p => p.ProcessName == AppProcessName);

                if (procs != null && procs.Count() > 1)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return true;
            }

        }


    }
}
