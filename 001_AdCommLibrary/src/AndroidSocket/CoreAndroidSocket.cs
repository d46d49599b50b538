using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Sockets;
using ToolsHelper.SysLog;
using System.IO;
using System.Threading;

namespace AdCommLibrary.AndroidSocket
{
    /// <summary>
    /// 核心socket通讯类
    /// </summary>
    internal class CoreAndroidSocket
    {
        /// <summary>
        /// 线程执行对象
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        /// <summary>
        /// 是否跳过文件传输
        /// </summary>
        private bool _isSkip = false;

        /// <summary>
        /// 是否暂停文件传输
        /// </summary>
        private bool _isSuspend = false;

        /// <summary>
        /// 是否跳过文件传输
        /// </summary>
        public bool IsSkip
        {
            get { return _isSkip; }
            set
            {
                _isSkip = value;
            }
        }

        /// <summary>
        /// 是否暂停文件传输
        /// </summary>
        public bool IsSuspend
        {
            get { return _isSuspend; }
            set
            {
                _isSuspend = value;
            }
        }

        public void ResetThread()
        {
            if (autoReset != null)
            {
                autoReset.Set();
            }
        }

        public void CheckSuspendThread()
        {
            if (IsSuspend && autoReset != null)
            {
                autoReset.WaitOne();
            }
        }
        /// <summary>
        /// 发送普通命令并获取结果
        /// </summary>
        /// <param name="content"></param>
        /// <param name="client"></param>
        /// <returns></returns>
        public byte[] GetBytes(string content, Socket client, int waitMillSeconds = 0, int singleThreadSleepMillSeconds = 0)
        {
            if (client == null || !client.Connected)
            {
                return null;
            }
            byte[] clientData = GetPacelHead(content);
            try
            {
                client.Send(clientData, clientData.Length, SocketFlags.None);
            }
            catch (Exception)
            {
                return null;
            }
            int available = 0;
            var offset = 9;//偏移量
            long pacelLen = 0;
            using (var tempMs = new MemoryStream())
            using (var serverMs = new MemoryStream())
            {
                try
                {
                    var bytesRcv = 0;

                    int threadLoopTimes = 0;
                    int threadFactor = 0;

                    if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                    {
                        threadLoopTimes = WaitStrategy.threadSleepTime(waitMillSeconds, singleThreadSleepMillSeconds, out threadFactor);
                    }

                    while (true)
                    {
                        if (!client.Connected)
                        {
                            return null;
                        }
                        available = client.Available;
                        if (available == 0)//解决  ShareFromOldPhoneHelper 慢，account 快
                        {
                            if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                            {
                                available = WaitStrategy.waitThreadSleep(threadLoopTimes, singleThreadSleepMillSeconds, threadFactor, client);
                            }
                            else
                            {
                                available = WaitStrategy.waitThreadDefaultSleep(client);
                            }
                            if (available == 0)
                            {
                                return null;
                            }
                        }

                        if (available > 0)
                        {
                            var recData = new byte[available];
                            int rc = client.Receive(recData);
                            bytesRcv += rc;
                            if (tempMs.Length < 9)
                            {
                                var rcLen = available > offset ? offset : available;
                                tempMs.Write(recData, 0, rcLen);
                            }
                            //先把收到的数据都放到流里面
                            serverMs.Write(recData, 0, recData.Length);

                            //获取字节长度
                            if (tempMs.Length >= 9 && pacelLen == 0)
                            {
                                tempMs.Position = 0;
                                //此处解决转换成long型不正确问题
                                byte[] pacelBytes = new byte[8];
                                tempMs.Read(pacelBytes, 0, pacelBytes.Length);
                                pacelLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(pacelBytes, 0));

                                byte[] isLastpacelBytes = new byte[1];
                                tempMs.Read(isLastpacelBytes, 0, isLastpacelBytes.Length);
                                var isLastpacel = isLastpacelBytes[0];//1  表示最后一个数据包
                            }

                            //不能用else if 较多测试机型会出问题
                            if (bytesRcv >= pacelLen && pacelLen > 0)
                            {
                                break;
                            }
                        }
                    }

                    //去数据包头
                    serverMs.Position = offset;
                    byte[] jsonBytes = new byte[pacelLen - offset];
                    serverMs.Read(jsonBytes, 0, jsonBytes.Length);
                    return jsonBytes;//修改为返回json字节
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("GetBytes:" + ex.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// 检查流中是否有长度完整的数据包
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="availableBytes"></param>
        /// <param name="pacelLen"></param>
        /// <param name="isLastpacel"></param>
        /// <returns></returns>
        private bool CheckStreamContainsPacel(MemoryStream ms, long availableBytes, out long pacelLen, out byte isLastpacel, ref long readPos)
        {
            var tempReadPos = readPos;//原始读取指针
            ms.Position = readPos;
            pacelLen = 0;
            isLastpacel = 1;

            if (availableBytes > 9)//每次循环先判断已接收到的未处理流中的数据是否大于9
            {
                //获取字节长度
                byte[] pacelBytes = new byte[8];
                ms.Read(pacelBytes, 0, pacelBytes.Length);
                pacelLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(pacelBytes, 0));
                if (pacelLen > 0)
                {
                    byte[] isLastpacelBytes = new byte[1];
                    ms.Read(isLastpacelBytes, 0, isLastpacelBytes.Length);
                    isLastpacel = isLastpacelBytes[0];//1  表示最后一个数据包

                    if (pacelLen <= availableBytes)//说明至少一个数据包完整
                    {
                        readPos = ms.Position;
                        return true;
                    }
                }
            }

            ms.Position = tempReadPos;
            return false;
        }
        /// <summary>
        /// 持续接收数据
        /// </summary>
        /// <param name="command"></param>
        /// <param name="client"></param>
        /// <param name="resultFunc"></param>
        /// <returns>0 表示数据接收完毕，-1 未连接，-2 发送失败，-3 接收超时</returns>
        /// <remarks>完美解决tcp网络沾包问题</remarks>
        public int CirculReceiveBytes(string command, Socket client, Action<byte[]> resultFunc, int waitMillSeconds = 0, int singleThreadSleepMillSeconds = 0)
        {
            if (client == null || !client.Connected)
            {
                return -1;
            }
            byte[] clientData = GetPacelHead(command);
            try
            {
                client.Send(clientData, clientData.Length, SocketFlags.None);
            }
            catch (Exception e)
            {
                LogMessager.WriteInfo("ReceiveBytes send exception:" + e.Message);
                return -2;
            }
            var available = 0;
            int threadReceViveLoopTimes = 0;//线程等待时间整数部分
            int threadReceViveFactor = 0;  //线程等待时间余数部分
            byte isLastPacel = 1;//1 不是最后    0 最后一个数据包
            long pacelLen = 0;//每次捕获的完整包长度

            long readPos = 0;//每次读取的位置指针
            var offset = 9;//帧头偏移量
            MemoryStream serverMs = new MemoryStream();
            try
            {
                var bytesRcv = 0;
                if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                {
                    threadReceViveLoopTimes = WaitStrategy.threadSleepTime(waitMillSeconds, singleThreadSleepMillSeconds, out threadReceViveFactor);
                }

                while (true)
                {
                    if (!client.Connected)
                    {
                        break;
                    }
                    available = client.Available;

                    if (available == 0)
                    {
                        if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                        {
                            available = WaitStrategy.waitThreadSleep(threadReceViveLoopTimes, singleThreadSleepMillSeconds, threadReceViveFactor, client);
                        }
                        else
                        {
                            available = WaitStrategy.waitThreadDefaultSleep(client);
                        }
                        if (available == 0)
                        {
                            return -3;//Timeout
                        }
                    }

                    if (available > 0)
                    {
                        var recData = new byte[available];
                        var rc = client.Receive(recData);
                        bytesRcv += rc;
                        serverMs.Position = serverMs.Length;
                        serverMs.Write(recData, 0, recData.Length);
                        while (CheckStreamContainsPacel(serverMs, bytesRcv, out pacelLen, out isLastPacel, ref readPos))
                        {
                            byte[] jsonBytes = new byte[pacelLen - offset];
                            serverMs.Read(jsonBytes, 0, jsonBytes.Length);

                            bytesRcv -= (int)pacelLen;
                            readPos += jsonBytes.Length;//读取指针相对增长
                            if (jsonBytes.Length == 3)
                            {
                                var endMark = Encoding.UTF8.GetString(jsonBytes);
                                if (endMark == "END")
                                {
                                    isLastPacel = 0;
                                }
                            }
                            else
                            {
                                resultFunc(jsonBytes);
                            }
                            if (isLastPacel == 0)//如果是pc端传递的END而且是最后一个数据包
                            {
                                return 0;
                            }
                        }

                        if (serverMs.Length > 10485760)//缓存超过10M 才进程流重组
                        {
                            if (bytesRcv == 0)//表示没有剩余数据
                            {
                                serverMs.Close();
                                serverMs = null;
                                GC.Collect();
                                serverMs = new MemoryStream();
                                readPos = 0;
                            }
                            else if (bytesRcv > 0)
                            {
                                byte[] temp = new byte[bytesRcv];
                                serverMs.Read(temp, 0, temp.Length);
                                serverMs.Close();
                                serverMs = null;
                                GC.Collect();
                                serverMs = new MemoryStream();
                                serverMs.Write(temp, 0, temp.Length);
                                readPos = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("ReceiveBytes receive exception:" + ex.Message);
            }
            finally
            {
                if (serverMs != null)
                {
                    serverMs.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// 导出文件
        /// </summary>
        /// <param name="content"></param>
        /// <param name="fileName"></param>
        /// <param name="savePath"></param>
        /// <param name="client"></param>
        /// <returns>true 成功 false 失败</returns>
        public bool GetFile(string content, string fileName, string savePath, Socket client, int waitMillSeconds = 0, int singleThreadSleepMillSeconds = 0)
        {
            if (client == null || !client.Connected)
            {
                return false;
            }
            fileName = FileHelper.GetUniqueFileName(savePath, fileName);
            byte[] clientData = GetPacelHead(content);
            try
            {
                client.Send(clientData, clientData.Length, SocketFlags.None);
            }
            catch (Exception)
            {
                return false;
            }
            var isFirstPacel = false;
            long fileLen = 0;
            int available = 0;

            int threadLoopTimes = 0;
            int threadFactor = 0;

            byte isLastPacel = 1;
            long pacelLen = 0;
            long readPos = 0;//每次读取的位置指针
            var offset = 9;//帧头偏移量
            MemoryStream serverMs = new MemoryStream();
            FileStream fs = null;
            try
            {
                var bytesRcv = 0;
                if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                {
                    threadLoopTimes = WaitStrategy.threadSleepTime(waitMillSeconds, singleThreadSleepMillSeconds, out threadFactor);
                }
                while (true)
                {
                    if (IsSkip)
                    {
                        return false;
                    }
                    CheckSuspendThread();
                    if (!client.Connected)
                    {
                        return false;
                    }
                    available = client.Available;

                    if (available == 0)//解决  ShareFromOldPhoneHelper 慢，account 快
                    {
                        if (waitMillSeconds > 0 && singleThreadSleepMillSeconds > 0)
                        {
                            available = WaitStrategy.waitThreadSleep(threadLoopTimes, singleThreadSleepMillSeconds, threadFactor, client);
                        }
                        else
                        {
                            available = WaitStrategy.waitThreadDefaultSleep(client);
                        }
                        if (available == 0)
                        {
                            return false;
                        }
                    }

                    if (available > 0)
                    {
                        var recData = new byte[available];
                        var rc = client.Receive(recData);
                        bytesRcv += rc;
                        if (!isFirstPacel)//处理帧Head ,这样不影响后面的数据流
                        {
                            serverMs.Position = serverMs.Length;
                            serverMs.Write(recData, 0, recData.Length);
                            //首先写数据
                            if (!CheckStreamContainsPacel(serverMs, bytesRcv, out pacelLen, out isLastPacel, ref readPos))
                            {
                                continue;
                            }

                            byte[] jsonBytes = new byte[pacelLen - offset];
                            serverMs.Read(jsonBytes, 0, jsonBytes.Length);

                            FileInfoData fileInfoData = new FileInfoData();
                            if (!FileHelper.IsAvailableFileInDevice(jsonBytes, fileInfoData))
                            {
                                return false;
                            }

                            fs = new FileStream(Path.Combine(savePath, fileName), FileMode.Append);
                            bytesRcv -= (int)pacelLen;
                            if (bytesRcv > 0)
                            {
                                byte[] temp = new byte[bytesRcv];
                                serverMs.Read(temp, 0, temp.Length);
                                serverMs.Close();
                                serverMs = null;
                                fs.Write(temp, 0, temp.Length);
                                if (this.GetFileRateEvent != null)
                                {
                                    GetFileRateEvent(bytesRcv);
                                }
                            }
                            isFirstPacel = true;
                            fileLen = fileInfoData.fileLen;
                            if (fileLen <= 0)
                            {
                                return false;
                            }
                            if (bytesRcv < fileLen)
                            {
                                continue;
                            }
                            else
                            {
                                return true;
                            }
                        }

                        fs.Write(recData, 0, recData.Length);

                        if (this.GetFileRateEvent != null)
                        {
                            GetFileRateEvent(rc);
                        }

                        if (bytesRcv >= fileLen)//处理文件内容，此处如果网络出现中断，则存储出现问题导致循环未能退出
                        {
                            break;
                        }
                    }
                }
                fs.Close();
                fs = null;
                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (serverMs != null)
                {
                    serverMs.Close();
                    serverMs = null;
                }
                if (fs != null)
                {
                    fs.Close();
                    fs = null;
                }
            }
            return false;
        }

        /// <summary>
        /// 发送大文件
        /// </summary>
        /// <param name="content">头信息 包括发送的文件名和文件路径</param>
        /// <param name="filePath">文件传输路径</param>
        /// <param name="client"></param>
        public bool SendFile(string content, string filePath, Socket client)
        {
            if (client == null || !client.Connected)
            {
                return false;
            }
            NetworkStream ns = new NetworkStream(client, true);

            var feedback = 0;
            var buffer = new byte[8192];

            var fileInfo = new FileInfo(filePath);

            using (var fs = new FileStream(filePath, FileMode.Open))
            {
                long leftBytes = fileInfo.Length;//剩下未传输的字节数量
                long fragmentLen = 2097152;//分块大小   2M

                //分块大小
                while (leftBytes > 0)
                {
                    long tempFragmentSum = 0;//循环内分块传输总和

                    long singleFragmentLen = leftBytes > fragmentLen ? fragmentLen : leftBytes;//计算出当前循环内的一个分块大小

                    byte[] clientData = GetPacelHead(content, (int)singleFragmentLen);//每次循环头都要覆盖
                    ns.Write(clientData, 0, clientData.Length);
                    //一个分块
                    while (true)
                    {
                        if (tempFragmentSum == singleFragmentLen)//一个分块太大，接收方接收空间有限，会出现跨分块问题，需要暂停读取帧头操作
                        {
                            break;
                        }
                        if (!client.Connected)
                        {
                            break;
                        }
                        feedback = fs.Read(buffer, 0, buffer.Length);
                        tempFragmentSum += feedback;
                        leftBytes -= feedback;
                        ns.Write(buffer, 0, feedback);
                        if (this.SendFileRateEvent != null)
                        {
                            this.SendFileRateEvent(feedback);
                        }
                    }

                    //读取分块情况
                    var receiveFragmentLen = client.Available;

                    //解决约法三章模式下手机端读取帧头后没有应答问题
                    if (receiveFragmentLen == 0)
                    {
                        receiveFragmentLen = WaitStrategy.waitThreadSleep(5000, 1, 0, client);
                    }

                    if (receiveFragmentLen > 0)
                    {
                        byte[] recData = new byte[receiveFragmentLen];
                        client.Receive(recData);
                        var fragmentStatus = Encoding.UTF8.GetString(recData);
                        if (!fragmentStatus.Contains("import_fragment_finished"))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        #region 工具方法
        /// <summary>
        /// 添加消息头数据包
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public byte[] GetPacelHead(string content, int fragmentLen = 0)
        {
            byte[] contentBytes = Encoding.UTF8.GetBytes(content);
            byte[] sign = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(0x70F0F0F0));//数据包签名 避免干扰
            byte[] fragmentLenBytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(fragmentLen));//分块大小
            byte[] pacelLen = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(contentBytes.Length));//不包括一个字节数据包最后一个标识符

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(sign, 0, sign.Length);

                ms.Write(fragmentLenBytes, 0, fragmentLenBytes.Length);

                ms.Write(pacelLen, 0, pacelLen.Length);

                ms.Write(contentBytes, 0, contentBytes.Length);

                ms.Flush();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// 导出什么文件的进度
        /// </summary>
        /// <param name="fileBytes"></param>
        public delegate void GetFileRateHandler(long fileBytes);
        /// <summary>
        /// 导入什么文件的进度
        /// </summary>
        /// <param name="fileBytes"></param>
        public delegate void SendFileRateHandler(long fileBytes);
        /// <summary>
        /// 处理文件传输操作后，回调进度
        /// </summary>
        public event SendFileRateHandler SendFileRateEvent;
        /// <summary>
        /// 发送文件结束后通知外层应用已经发送完毕
        /// </summary>
        public event SendFileRateHandler SendFileFinishedEvent;
        /// <summary>
        /// 接收文件进度通知
        /// </summary>
        public event GetFileRateHandler GetFileRateEvent;
        /// <summary>
        /// 接收文件结束后通知外层应用已经发送完毕
        /// </summary>
        public event GetFileRateHandler GetFileFinishedEvent;

        public delegate void GetFileFinishedHandler();

        public delegate void SendFileFinishedHandler();
        #endregion
    }
}
