/*
 * Sends permission, default-SMS-app and root-state requests to the device app over a socket from
 * SocketFactory, and hands each reply string to PermissionResultEvent. GetSocket records the
 * serial number and opens the socket. Each request method reopens the socket with that stored
 * serial when it is null, then sends a serialized CommonOperate through
 * CoreAndroidSocket.CirculReceiveBytes and returns that call's int. Inside the reply callback the
 * socket is closed and set to null before the event fires, so the next request opens a fresh one.
 * A separate method starts device logcat output on a background thread.
 */
using AdCommLibrary.AndroidSocket;
using AdCommLibrary.Enum;
using AdCommLibrary.Logcat;
using AdCommLibrary.Model;
using ToolsHelper.SysLog;
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AdCommLibrary.Communicate.Permission
{
    /// <summary>
    /// 检查设置设备权限和默认短信应用
    /// </summary>
    public class GrantedPermission
    {
        /// <param name="resultStr">检查后返回的结果字符串</param>
        public delegate void PermissionResultHandler(String resultStr);

        /// <summary>
        /// 授权事件，返回设备和应用的交互结果
        /// </summary>
        public event PermissionResultHandler PermissionResultEvent;

        private static readonly object lockHelper = new object();

        /// <summary>
        /// Shared by all request methods; it is null between requests once a reply callback has
        /// closed it.
        /// </summary>
        Socket _socket = null;
        /// <summary>
        /// Set only by GetSocket and reused by every reopen, so GetSocket must have been called
        /// once before any request method.
        /// </summary>
        String _serialNumber = null;
        AdCommLibrary.Logcat.Adlogcat adlogcat;

        /// <summary>
        /// 用来获取用来接收通讯数据的Socket
        /// </summary>
        /// <returns><c>true</c>, if socket was gotten, <c>false</c> otherwise.</returns>
        /// <param name="serialNumber">设备序列号</param>
        public bool GetSocket(String serialNumber)
        {
            // Stored before the attempts, so CloseSocket and later reopens use this serial even
            // when every attempt fails.
            _serialNumber = serialNumber;

            // Three immediate attempts with no delay; the loop stops at the first non-null socket.
            for (int i = 0; i < 3; i++)
            {
                _socket = AdCommLibrary.AndroidSocket.MutilConnect.SocketFactory.getInstence().GetSocket(_serialNumber);
                if (_socket != null)
                {
                    break;
                }
            }

            return _socket == null ? false : true;
        }

        /// <summary>
        /// 关闭Socket连接
        /// </summary>
        public void CloseSocket()
        {
            // The factory closes by socket and serial together, so both must be present.
            if (_socket != null && !String.IsNullOrEmpty(_serialNumber))
            {
                AdCommLibrary.AndroidSocket.MutilConnect.SocketFactory.getInstence().CloseDisposeSocket(_socket, _serialNumber);
                // Cleared so the null checks in the request methods fetch a new socket on the next
                // call.
                _socket = null;
            }
        }

        /// <summary>
        /// 检查设备Android权限（调用依次即可）
        /// </summary>
        /// <returns>
        /// 此接口有异步返回结果，通过PermissionResultEvent返回字符串值：
        /// 0000成功 
        /// </returns>
        public int CheckDevicePermisson()
        {
            // Reopens with the serial from the last GetSocket; the bool result is ignored, so a
            // failed reopen passes a null socket to CirculReceiveBytes.
            if (_socket == null)
            {
                GetSocket(_serialNumber);
            }


            CommonOperate command = new CommonOperate();
            command.Category = CommunicateCategory.RequestPermission.ToString();
            string jsonStr = JsonConvert.SerializeObject(command);
            // Stays empty when the reply has no data, so the event can receive an empty string.
            String resultText = "";

            CoreAndroidSocket socketCore = new CoreAndroidSocket();
            return socketCore.CirculReceiveBytes(jsonStr, _socket, (byte[] data) =>
            {
                if (data != null && data.Length > 0)
                {
                    resultText = System.Text.Encoding.UTF8.GetString(data);
                }

                // Only non-empty replies other than "0000" are logged; the event receives every
                // reply.
                if (!String.IsNullOrEmpty(resultText) && !resultText.Equals("0000"))
                {
                    LogMessager.WriteInfo("CheckDevicePermisson:" + resultText);
                }

                if (PermissionResultEvent != null)
                {
                    // Closed before the handler runs, so a handler that starts another request
                    // gets a new socket; with no subscriber the socket is left open.
                    CloseSocket();
                    PermissionResultEvent(resultText);
                }
            }, 4000, 2);
        }

        /// <summary>
        /// 检查是否已设置为默认短信应用（调用依次即可）
        /// </summary>
        /// <returns>
        /// 此接口有异步返回结果，通过PermissionResultEvent返回字符串值：
        /// 0000成功 
        /// </returns>
        public int CheckIsSetSMSImport()
        {
            if (_socket == null)
            {
                GetSocket(_serialNumber);
            }

            CommonOperate command = new CommonOperate();
            // SMS requests carry an Action as well as a Category; the permission request sends
            // only a Category.
            command.Category = CommunicateCategory.SMS.ToString();
            command.Action = EnumOperate.CHECKSMSDEFAPP.ToString();
            string jsonStr = JsonConvert.SerializeObject(command);
            String resultText = "";

            CoreAndroidSocket socketCore = new CoreAndroidSocket();
            // Reply handling matches CheckDevicePermisson; only the log label differs.
            return socketCore.CirculReceiveBytes(jsonStr, _socket, (byte[] data) =>
            {
                if (data != null && data.Length > 0)
                {
                    resultText = System.Text.Encoding.UTF8.GetString(data);
                }

                if (!String.IsNullOrEmpty(resultText) && !resultText.Equals("0000"))
                {
                    LogMessager.WriteInfo("CheckIsSetSMSImport:" + resultText);
                }

                if (PermissionResultEvent != null)
                {
                    CloseSocket();
                    PermissionResultEvent(resultText);
                }
            }, 4000, 2);
        }

        /// <summary>
        /// 请设置iMobie为默认短信应用
        /// </summary>
        /// <returns>
        /// 此接口有异步返回结果，通过PermissionResultEvent返回字符串值：
        /// 0000成功 
        /// </returns>
        public int SetSMSApp()
        {

            if (_socket == null)
            {
                GetSocket(_serialNumber);
            }

            CommonOperate command = new CommonOperate();
            command.Category = CommunicateCategory.SMS.ToString();
            command.Action = EnumOperate.SETSMSAPP.ToString();
            string jsonStr = JsonConvert.SerializeObject(command);
            String resultText = "";

            CoreAndroidSocket socketCore = new CoreAndroidSocket();
            // Same reply handling again, with a different log label.
            return socketCore.CirculReceiveBytes(jsonStr, _socket, (byte[] data) =>
            {
                if (data != null && data.Length > 0)
                {
                    resultText = System.Text.Encoding.UTF8.GetString(data);
                }

                if (!String.IsNullOrEmpty(resultText) && !resultText.Equals("0000"))
                {
                    LogMessager.WriteInfo("SETSMSAPP:" + resultText);
                }

                if (PermissionResultEvent != null)
                {
                    CloseSocket();
                    PermissionResultEvent(resultText);
                }
            }, 4000, 2);
        }

        /// <summary>
        /// 验证设备是否是root设备
        /// </summary>
        /// <returns>
        /// 返回参数：（成功：0000，失败:0001） 
        /// </returns>
        public int CheckIsRoot()
        {
            if (_socket == null)
            {
                GetSocket(_serialNumber);
            }

            CommonOperate command = new CommonOperate();
            command.Category = CommunicateCategory.DEVICE.ToString();
            command.Action = EnumOperate.ROOTSTATE.ToString();
            string jsonStr = JsonConvert.SerializeObject(command);

            String resultText = "";
            // Set as soon as the callback runs, even with empty data, so the "0001" fallback below
            // fires only when no callback ran at all.
            bool answered = false;
            CoreAndroidSocket socketCore = new CoreAndroidSocket();
            int state = socketCore.CirculReceiveBytes(jsonStr, _socket, (byte[] data) =>
            {
                answered = true;
                if (data != null && data.Length > 0)
                {
                    resultText = System.Text.Encoding.UTF8.GetString(data);
                }

                if (!String.IsNullOrEmpty(resultText) && !resultText.Equals("0000"))
                {
                    LogMessager.WriteInfo("CheckIsRoot:" + resultText);
                }

                if (PermissionResultEvent != null)
                {
                    CloseSocket();
                    PermissionResultEvent(resultText);
                }
            }, 4000, 2);

            // A nonzero state is reported as "0001" unless the callback has already given a result.
            if (state != 0 && !answered && PermissionResultEvent != null)
            {
                CloseSocket();
                PermissionResultEvent("0001");
            }
            return state;
        }

        /// <summary>
        /// 开启输出设备Log信息
        /// </summary>
        public void OutputDeviceLogcat()
        {
            // adlogcat is assigned inside the thread, so this check skips starting a thread only
            // after an earlier thread has created its Adlogcat.
            if (adlogcat == null)
            {
                //使用线程，避免阻塞程序的执行
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    // Construction and InitLogcat both run on the new thread, so the caller
                    // returns without waiting for them.
                    adlogcat = new Adlogcat();
                    adlogcat.InitLogcat();
                });
                thread.Name = "LogcatThread";
                thread.Start();
            }
        }

    }
}
