using ARUsbLibrary.AdbTool;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AdCommLibrary.Cmd;
using ToolsHelper;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    public class SocketFactory
    {
        private const string ip = "127.0.0.1";
        private static SocketFactory _instence;
        /// <summary>
        /// singleton pattern
        /// </summary>
        /// <returns></returns>
        public static SocketFactory getInstence()
        {
            if (_instence == null)
            {
                _instence = new SocketFactory();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// quote a command line argument
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// execute adb forward, fixed phone port 53518
        /// </summary>
        /// <param name="serialNumber">device serialNumber</param>
        /// <returns></returns>
        private int TcpForward(string serialNumber)
        {
            var portItem = PortTable.Instance.GetPortItem();//singleton instance
            if (portItem == null)
            {
                LogMessager.WriteInfo("TcpForward:get port failed");
                return -1;
            }
            var port = portItem.CPort;
            ShellCmd cmd = new ShellCmd();
            //format: adb -s <serialNumber> forward tcp:53518 tcp:53518
            string instruct = string.Format("-s {0} forward tcp:{1} tcp:{2} ", QuoteArgument(serialNumber), portItem.CPort, portItem.SPort);
            cmd.SyncCmdExcute(instruct);//Execute adb forward 
            return port;
        }

        /// <summary>
        /// create socket connect
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private Socket CreateSocketConnect(int port)
        {
            Socket client = null;
            IPEndPoint serverEP = null;
            try
            {
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                serverEP = new IPEndPoint(IPAddress.Parse(ip), port);
                client.Connect(serverEP);
            }
            catch (Exception ex)
            {
                client = null;
                LogMessager.WriteInfo("Create socket exception:" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return client;
        }

        /// <summary>
        /// get or create socket connect
        /// </summary>
        /// <returns></returns>
        public Socket GetSocket(string serialNumber)
        {
            //If socket connection cannot be socket  by specified port or before create socket tcp forward 
            //However, after a successful connection, if the port of the switch direction may need to take a long time (more than 10 seconds), 
            //it is recommended not to perform port forwarding, has been forwarding multiple port. 
            //server shut reconnection  after forwarding takes advantage of the original port 
            var port = TcpForward(serialNumber);
            Socket client = null;
            if (port != -1)
            {
                client = this.CreateSocketConnect(port);
            }
            if (client == null)//If client is null, restart adb and forward again
            {
                LogMessager.WriteInfo("Create socket failed.");
                this.KillADBResetForward();//restart adb
                port = this.TcpForward(serialNumber);//forword
                client = this.CreateSocketConnect(port);
            }   
            return client;
        }

        /// <summary>
        /// kill the adb process and restart the adb process
        /// </summary>
        private void KillADBResetForward()
        {
            AdbHelper.KillAdbProcess();
            AdbHelper.StartAdbServer(null);  
        }

        /// <summary>
        /// release resource command adb forword –remove tcp:PortNumber 
        /// </summary>
        /// <param name="client"></param>
        /// <param name="serialNumber"></param>
        public void CloseDisposeSocket(Socket client, string serialNumber)
        {
            if (client != null)
            {
                EndPoint endPoint = null;
                if (client.Connected)
                {
                    endPoint = client.RemoteEndPoint;
                }
                if (endPoint != null)
                {
                    var tempStr = endPoint.ToString();
                    if (!string.IsNullOrEmpty(tempStr))
                    {
                        var arr = tempStr.Split(':');
                        if (arr.Length > 1)
                        {
                            int port = 0;
                            int.TryParse(arr[1], out port);
                            PortTable.Instance.Release(port);
                            ShellCmd cmd = new ShellCmd();
                            //format: adb -s <serialNumber> forward --remove tcp:53518 
                            string instruct = string.Format("-s {0} forward --remove tcp:{1} ", QuoteArgument(serialNumber), port);//remove hardcoding port
                            cmd.SyncCmdExcute(instruct);//Execute adb forward
                        }
                    }
                }

                if (client.Connected)
                {
                    client.Close();
                }
                client.Dispose();
            }
            else
            {
                LogMessager.WriteInfo("Client is null.");
            }
        }
    }
}
