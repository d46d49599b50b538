/*
 * Talks to an Android device through sockets that SocketFactory hands out by serial number. It
 * lists SMS threads, fetches contact avatars and attachments, imports threads, and checks or sets
 * the default SMS app. Query receives JSON threads through a CoreAndroidSocket callback. When
 * GetNewMessageEvent has a subscriber, each thread first gets its avatar over a second socket and
 * is then raised to that subscriber. Import sends one thread per command and reports each item
 * through base-class events, following IsSkip and CheckSuspendThread. socketQuery and socketImport
 * are kept as fields so StopQuery can close them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdCommLibrary.Enum;
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.AndroidSocket;
using Newtonsoft.Json;
using AdCommLibrary.Model;
using System.Net.Sockets;
using ToolsHelper.SysLog;

namespace AdCommLibrary.Communicate.SMS
{
    public class ADSMS : BaseCommunicate
    {
        /// <summary>
        /// Set while Query runs; GetSMSThreadImages only fetches avatars while this is non-null.
        /// </summary>
        private Socket socketQuery;
        /// <summary>
        /// Held as a field rather than a local so StopQuery can close an import in progress.
        /// </summary>
        private Socket socketImport;
        public delegate void GetNewMessageHandle(ThreadsEntity _messageModel);
        /// <summary>
        /// Raised once per thread parsed by Query, after its avatar has been requested.
        /// </summary>
        public event GetNewMessageHandle GetNewMessageEvent;

        public ADSMS(string serialNumber)
            : base(serialNumber)
        {
        }

        #region 查询操作

        /// <summary>
        /// 查询手机上的所有短信会话
        /// </summary>
        /// <returns></returns>
        public override T Query<T>()
        {
            // Without a serial number no socket can be requested, so the default of T is returned
            // (null for a list).
            if (string.IsNullOrEmpty(SerialNumber))
            {
                return default(T);
            }
            List<ThreadsEntity> smsThreadsList = null;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);
                var command = CreateNoParamsJsonCommand(CommunicateCategory.SMS, EnumOperate.QUERY);

                CoreAndroidSocket coreSocket = new CoreAndroidSocket();
                smsThreadsList = new List<ThreadsEntity>();
                // Each received payload goes through this callback; the list is filled as data
                // arrives rather than parsed in one block at the end.
                coreSocket.CirculReceiveBytes(command, socketQuery, (data) =>
                    {
                        if (data == null) return;
                        string content = Encoding.UTF8.GetString(data);
                        // "0003" is a status reply, not a thread, and is skipped.
                        if (content == "0003") return;

                        ThreadsEntity newthread = null;
                        try
                        {
                            // A malformed payload is logged and dropped, and receiving continues
                            // with the next payload.
                            newthread = JsonConvert.DeserializeObject<ThreadsEntity>(content);
                        }
                        catch(Exception ex)
                        {
                            newthread = null;
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Get sms threads exception" + ex.Message);
                        }
                        if (newthread != null)
                        {
                            // Avatars are fetched only when a listener is subscribed; without one,
                            // threads come back with no headerImage.
                            if (GetNewMessageEvent != null)
                            {
                                GetSMSThreadImages(newthread);
                                GetNewMessageEvent(newthread);
                            }
                            smsThreadsList.Add(newthread);
                        }
                    }, 10000, 2);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query calendar exception:" + ex.Message);
            }
            finally
            {
                // Runs even on failure, so the socket is released however the receive loop ends.
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
            }
            // Convert.ChangeType returns a non-IConvertible value only when T is exactly its type,
            // so T must be List<ThreadsEntity>; otherwise it throws. If an exception occurred, the
            // list may be partial, or null if it occurred before the list was created.
            return (T)Convert.ChangeType(smsThreadsList, typeof(T));
        }

        /// <summary>
        /// 查询短信会话对应联系人的头像
        /// </summary>
        /// <param name="thread"></param>
        private void GetSMSThreadImages(ThreadsEntity thread)
        {
            // A null socketQuery means no query is running or StopQuery has run, so no avatar is
            // requested.
            if (socketQuery == null) return;
            if (thread == null) return;
             Socket socket = null;
            try
            {
                // Opens its own socket because socketQuery is still carrying the thread stream.
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("contactId", thread.contactId.ToString());
                var getHeadImagesCommand = CreateNoParamsJsonCommand(CommunicateCategory.SMS, EnumOperate.THUMBNAIL, dict);

                // Waits up to 5000 ms for the avatar bytes.
                byte[] resultData = GetBytesSocketQueryContent(socket, getHeadImagesCommand, 5000);

                if (resultData != null)
                {
                    // A reply of 4 bytes or fewer is taken as a status code, not an image, and
                    // headerImage is left unchanged.
                    if (resultData.Length <= 4)
                    {
                        return;
                    }
                    thread.headerImage = resultData;
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Query sms thread image exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
        }
        #endregion

        /// <summary>
        /// 获取socket通道对象
        /// </summary>
        /// <returns></returns>
        public Socket GetSocketObject()
        {
            // A caller that takes a socket here hands it back through CloseSocket.
            return SocketFactory.getInstence().GetSocket(SerialNumber);
        }
        /// <summary>
        /// 关闭socket连接
        /// </summary>
        /// <param name="socket"></param>
        public void CloseSocket(Socket socket)
        {
            SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
        }

        /// <summary>
        /// 读取短信附件
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="attchmentid"></param>
        /// <returns></returns>
        public byte[] GetMsgAttachment(Socket socket, string attchmentid)
        {
            byte[] attchmentData = null;
            try
            {
                // The socket argument is replaced by a newly obtained socket, and the finally
                // block closes that new socket.
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("attchmentId", attchmentid);
                // Uses the QUERY action with an attchmentId parameter, not a separate attachment
                // action.
                var readAttachmentMessageCommand = CreateNoParamsJsonCommand(CommunicateCategory.SMS, EnumOperate.QUERY, dict);
                CoreSocket.CirculReceiveBytes(readAttachmentMessageCommand, socket, (data) =>
                {
                    // Each non-empty payload overwrites the previous one, so the last one received
                    // is returned. The method returns null if nothing arrives or an exception is
                    // thrown.
                    if (data != null && data.Length>0)
                    {
                        attchmentData = data;
                    }
                }, 10000, 2);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Read SMS Attachment exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return attchmentData;
        }
        #region 导出操作

        public override string Export(string targetPath, object exportObject)
        {
            return "";
        }
        #endregion

        /// <summary>
        /// Returns the device's raw reply to CHECKSMSDEFAPP, or "" on an empty reply or any
        /// exception.
        /// </summary>
        public string CheckAPKIsSMSDefault()
        {
            string resultValue = "";
            Socket socket = null;
            try
            {
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);
                resultValue = SendImportCommand(socket, EnumOperate.CHECKSMSDEFAPP);
            }
            catch (Exception)
            {
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return resultValue;
        }

        /// <summary>
        /// Same pattern as CheckAPKIsSMSDefault, sending SETSMSAPP instead.
        /// </summary>
        public string ResetDefaultSMSApp()
        {
            string resultValue = "";
            Socket socket = null;
            try
            {
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);
                resultValue = SendImportCommand(socket, EnumOperate.SETSMSAPP);
            }
            catch (Exception)
            {
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return resultValue;
        }
        #region 导入操作

        /// <summary>
        /// 导入短信
        /// </summary>
        /// <param name="importObject"></param>
        /// <returns></returns>
        public override string Import(object importObject)
        {
            string result = "";

            // Anything but a List<ThreadsEntity>, including null, returns "0001" without opening a
            // socket.
            if (!(importObject is List<ThreadsEntity>))
            {
                return "0001";
            }

            List<ThreadsEntity> sourceModelList = importObject as List<ThreadsEntity>;

            try
            {
                // Counts threads the device rejected.
                int count = 0;
                socketImport = SocketFactory.getInstence().GetSocket(SerialNumber);

                foreach (var model in sourceModelList)
                {
                    // Skipping stops the loop; threads not yet sent are not counted, and the
                    // result is built from the count so far.
                    if (IsSkip)
                    {
                        break;
                    }

                    CheckSuspendThread();

                    // Announces the thread name before it is sent.
                    OnSingleTransferItemEvent(model.threadsname);

                    //Serialize 序列化 
                    var threadString = JsonConvert.SerializeObject(model);
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("ADDSMS", threadString);
                    string command = CreateNoParamsJsonCommand(CommunicateCategory.SMS, EnumOperate.IMPORT, dict);

                    // Waits up to 1000 ms for each thread's reply.
                    var responseBytes = GetBytesSocketQueryContent(socketImport, command, 1000);
                    // An empty or missing reply counts as neither success nor failure.
                    if (responseBytes != null && responseBytes.Length > 0)
                    {
                        var responseString = Encoding.Default.GetString(responseBytes);
                        // Any reply other than "0000" is a failure and reports 0 of smsList.Count
                        // messages. For example, with three threads where one replies "0001", the
                        // result is "0000|FAILED:1".
                        if (responseString != "0000")
                        {
                            OnSingleTransferSuccessEvent(false, 0, model.smsList.Count);
                            count++;
                        }
                        else
                        {
                            OnSingleTransferSuccessEvent(true, model.smsList.Count, model.smsList.Count);
                        }
                    }
                }
                if (count > 0)
                {
                    result = "0000|FAILED:" + count;
                }
                else
                {
                    result = "0000";
                }
            }
            catch (Exception)
            {
                // "0002" replaces any partial result when an exception escapes the loop.
                result = "0002";
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketImport, SerialNumber);
            }
            return result;
        }
        /// <summary>
        /// 发送导入消息
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="enumOperate"></param>
        /// <returns></returns>
        private string SendImportCommand(Socket socket, EnumOperate enumOperate)
        {
            string command = CreateNoParamsJsonCommand(CommunicateCategory.SMS, enumOperate);
            // Allows up to 60000 ms for the reply, then decodes it with Encoding.Default, unlike
            // Query, which uses UTF8.
            var responseBytes = GetBytesSocketQueryContent(socket, command, 60000);
            if (responseBytes != null && responseBytes.Length > 0)
            {
                return Encoding.Default.GetString(responseBytes);
            }
            else return "";
        }
        #endregion

        public override string Delete(object deleteObject)
        {
            return "";
        }

        /// <summary>
        /// Closes and nulls each socket field, so GetSMSThreadImages stops fetching and a second
        /// call does nothing.
        /// </summary>
        public override void StopQuery()
        {
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketImport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketImport, SerialNumber);
                socketImport.Dispose();
                socketImport = null;
            }
        }
    }
}
