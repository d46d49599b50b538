/*
 * Waits for the app started on an Android device to report that its socket is listening, then
 * notifies the caller once. WaitServiceSocket runs adb logcat filtered to one tag and starts a 20
 * s timer. Whichever comes first, the listening marker in that output or the timer tick, calls
 * SocketPrepared. SocketPrepared kills adb, stops the timer, detaches the output handler and
 * raises SocketPrepareCompleteEvent with this instance. Callers must subscribe before calling
 * WaitServiceSocket.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using AdCommLibrary.Cmd;
using AdCommLibrary.Model;
using ARUsbLibrary.AdbTool;
using ToolsHelper.Tool;

namespace AdCommLibrary.MonitorDevice
{
    class ServiceManager
    {
        ShellCmd shellCmd;
        /// <summary>
        /// The device passed to the constructor, read back by the completion handler.
        /// </summary>
        public DeviceInfo deviceObject;

        public event SocketPrepareCompleteHandler SocketPrepareCompleteEvent;
        private Timer dTimer = null;
        public delegate void SocketPrepareCompleteHandler(ServiceManager serviceManager);

        public ServiceManager(DeviceInfo deviceInfo)
        {
            deviceObject = deviceInfo;
        }

        public void WaitServiceSocket()
        {
            // A null device or an empty serial runs logcat without -s, so adb uses its default
            // device; for example, serial ABC gives "-s ABC logcat -s calriVioAndroidTAG".
            string serialNumber = deviceObject != null ? deviceObject.SerialNumber : "";
            string filePath = Path.Combine(CommonTools.GetStartupPath(), "adb.exe");
            string logParams = "";
            if (string.IsNullOrEmpty(serialNumber))
            {
                logParams = "logcat -s calriVioAndroidTAG";
            }
            else
            {
                logParams = string.Format("-s {0} logcat -s calriVioAndroidTAG", serialNumber);
            }

            shellCmd = new ShellCmd();
            shellCmd.cmdResultEvent += new ShellCmd.CmdResultEventHandler(shellCmd_cmdResultEvent);
            shellCmd.AsyncCmdExcute(filePath, logParams);

            StartWaitTime();
        }

        private void StartWaitTime()
        {
            this.dTimer = new System.Timers.Timer();
            this.dTimer.Interval = 20000;// 20s
            this.dTimer.Elapsed += new System.Timers.ElapsedEventHandler(Heart_Tick);
            this.dTimer.Start();
        }

        /// <summary>
        /// The 20 s fallback ends the wait as the socket message does.
        /// </summary>
        void Heart_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            SocketPrepared();
        }

        void shellCmd_cmdResultEvent(string cmdResult)
        {
            if (string.IsNullOrEmpty(cmdResult))
            {
                return;
            }
            // Lines arrive one at a time; any line containing the marker ends the wait.
            if (cmdResult.Contains("calriVioAndroid_Socket_Listenning"))
            {
                SocketPrepared();
            }
        }

        /// <summary>
        /// Stops the logcat watch and the timer, then raises SocketPrepareCompleteEvent. The event
        /// is taken out before it is raised, so whichever of the socket message and the timer
        /// comes first raises it, once.
        /// </summary>
        private void SocketPrepared()
        {
            //先杀死进行，再回调
            AdbHelper.KillAdbProcess();

            // Closing the timer stops further ticks; a tick already in flight finds the event
            // already taken and raises nothing.
            if (dTimer != null)
            {
                dTimer.Close();
            }
            if (shellCmd != null)
            {
                shellCmd.cmdResultEvent -= new ShellCmd.CmdResultEventHandler(shellCmd_cmdResultEvent);
            }
            SocketPrepareCompleteHandler handler = System.Threading.Interlocked.Exchange(ref SocketPrepareCompleteEvent, null);
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
