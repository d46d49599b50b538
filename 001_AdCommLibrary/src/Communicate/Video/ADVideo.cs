/*
 * Lists, exports, imports and deletes videos on an Android device through sockets that
 * SocketFactory hands out by serial number. Query sends QUERY and QUERY_DELETE on one socket and
 * merges both JSON lists. Export and Import attach CoreSocket_FileRateEvent to CoreSocket's
 * file-rate event for the length of the transfer and detach it in finally. The handler adds to
 * CurrSize and reports progress as a share of TotalSize. Export's loop follows IsSkip and
 * CheckSuspendThread; Import's and Delete's do not. socketQuery and socketExport are fields so
 * StopQuery can close them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using AdCommLibrary.AndroidSocket.MutilConnect;
using Newtonsoft.Json;
using ToolsHelper.SysLog;
using System.IO;
using System.Net.Sockets;
using ToolsHelper.Tool;
using AdCommLibrary.Tools;

namespace AdCommLibrary.Communicate.Video
{
    public class ADVideo : BaseCommunicate
    {
        /// <summary>
        /// Set during Query so StopQuery can close it.
        /// </summary>
        private Socket socketQuery;
        /// <summary>
        /// Set during Export so StopQuery can close an export in progress.
        /// </summary>
        private Socket socketExport;

        public ADVideo(string serialNumber)
            : base(serialNumber)
        {
        }

        /// <summary>
        /// Turns byte counts from CoreSocket into a percentage rounded to whole numbers. For
        /// example, with TotalSize 1000 and CurrSize 333, Math.Round(0.333, 2) is 0.33, which
        /// reports about 33. If TotalSize is 0, the double division yields NaN or infinity.
        /// </summary>
        private void CoreSocket_FileRateEvent(long filebytes)
        {
            CurrSize += filebytes;
            double currValue = Math.Round(CurrSize / (double)TotalSize, 2) * 100;
            OnTransferProgressEvent(currValue);
        }
        #region 查询操作
        /// <summary>
        /// 查询手机上的所有视频
        /// </summary>
        /// <returns></returns>
        public override T Query<T>()
        {
            // Without a serial number, the default of T is returned (null for a list).
            if (string.IsNullOrEmpty(SerialNumber))
            {
                return default(T);
            }
            List<VideoModel> videoList = null;
            int errIndex = 0;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);
                var command = CreateNoParamsJsonCommand(CommunicateCategory.VIDEO, EnumOperate.QUERY);
                string resultContent = GetSocketQueryContent(socketQuery, command);

                var deleteCommand = CreateNoParamsJsonCommand(CommunicateCategory.VIDEO, EnumOperate.QUERY_DELETE);
                // The second request reuses the same socket after the first reply has been read.
                string deleteResultContent = GetSocketQueryContent(socketQuery, deleteCommand);

                // An empty or "0003" first reply sets error -1 and leaves videoList null, and the
                // second reply is then ignored.
                if (!string.IsNullOrEmpty(resultContent) && resultContent != "0003")
                {
                    videoList = JsonConvert.DeserializeObject<List<VideoModel>>(resultContent);
                    if (!string.IsNullOrEmpty(deleteResultContent) && deleteResultContent != "0003")
                    {
                        // The first JSON can deserialize to null, so a list is created before the
                        // second batch is appended.
                        if(videoList == null)
                        {
                            videoList = new List<VideoModel>();
                        }
                        // Entries from the QUERY_DELETE reply are appended after the ordinary
                        // ones.
                        videoList.AddRange(JsonConvert.DeserializeObject<List<VideoModel>>(deleteResultContent));
                    }

                }
                else
                {
                    errIndex = -1;
                }
            }
            catch (Exception ex)
            {
                // Error codes are only logged; the caller gets the list or null.
                errIndex = -2;
                LogMessager.WriteInfo("Query video exception:" + ex.Message);
            }
            finally
            {
                if (socketQuery != null)
                {
                    SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                }
            }

            if (errIndex != 0)
            {
                LogMessager.WriteInfo("Query video failed, errorCode:" + errIndex);
            }

            // T must be exactly List<VideoModel> for Convert.ChangeType to pass the list through;
            // a null list converts to null.
            return (T)Convert.ChangeType(videoList, typeof(T));
        }
        #endregion

        #region 导出操作
        /// <summary>
        /// 导出视频至本地
        /// </summary>
        /// <param name="targetPath"></param>
        /// <param name="exportObject"></param>
        /// <returns></returns>
        public override string Export(string targetPath, object exportObject)
        {
            // Returns 0001 for no serial, 0002 for no target path, and 0003 for a wrong export
            // type, in that order, before any socket is opened.
            if (string.IsNullOrEmpty(SerialNumber))
            {
                return "0001";
            }
            if (string.IsNullOrEmpty(targetPath))
            {
                return "0002";
            }

            List<VideoModel> exportList = null;
            if (!(exportObject is List<VideoModel>))
            {
                return "0003";
            }

            exportList = exportObject as List<VideoModel>;
            if (!Directory.Exists(targetPath))
            {
                // The target folder is created if missing, so the first export to a new path does
                // not fail.
                Directory.CreateDirectory(targetPath);
            }

            string result = "";
            try
            {
                // CurrSize, which the progress handler adds to, starts from 0 for each export.
                CurrCount = 0;
                CurrSize = 0;
                // The sum of the model sizes is the denominator for CoreSocket_FileRateEvent's
                // percentage.
                TotalSize = exportList.Sum(v => v.size);// 计算传输大小
                socketExport = SocketFactory.getInstence().GetSocket(SerialNumber);

                // Subscribed only for this export; the finally block removes it so later transfers
                // do not report into this instance.
                CoreSocket.GetFileRateEvent += CoreSocket_FileRateEvent;

                // One CommonOperate is reused, and its Params are replaced for every video.
                CommonOperate commonOperate = new CommonOperate();

                foreach (VideoModel model in exportList)
                {
                    if (IsSkip)
                    {
                        break;
                    }

                    CheckSuspendThread();

                    OnSingleTransferItemEvent(model.name);

                    // Keeps only the last path segment of the device name, so files land directly
                    // in targetPath.
                    string localFileName = GetLocalFileName(model.name);
                    if (localFileName == null)
                    {
                        LogMessager.WriteInfo("Export video skipped, invalid file name:" + model.name);
                        // A video with an unusable name is logged and skipped, and the loop
                        // continues.
                        continue;
                    }

                    Dictionary<string, string> paramsDic = new Dictionary<string, string>();
                    paramsDic.Add("sourcePath", model.url);
                    commonOperate.Category = CommunicateCategory.VIDEO.ToString();
                    commonOperate.Action = EnumOperate.EXPORT.ToString();
                    commonOperate.Params = paramsDic;

                    // The serialized command carries the device path in sourcePath; the file is
                    // written under localFileName in targetPath.
                    CoreSocket.GetFile(JsonConvert.SerializeObject(commonOperate), localFileName, targetPath, socketExport, 2000, 2);

                }

                commonOperate = null;
                // "success" is set once the loop ends, including when items were skipped or IsSkip
                // stopped it early.
                result = "success";
            }
            catch (IOException ioEx)
            {
                // The Win32 error code is checked so a full disk returns "0039"; any other IO
                // error returns "0010".
                const int HR_ERROR_DISK_FULL = 112;
                if (ToolsHelper.Tool.Tools.GetWin32ErrorCode(ioEx) == HR_ERROR_DISK_FULL)//磁盘空间不够无法导出
                {
                    result = "0039";
                }
                else
                {
                    result = "0010";
                }
                LogMessager.WriteInfo("Recovery Writer IOException:" + ioEx.Message + "\r\nStackTrace:" + ioEx.StackTrace);
            }
            catch (Exception ex)
            {
                result = "0010";
                LogMessager.WriteInfo("Export video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                //释放
                CoreSocket.GetFileRateEvent -= CoreSocket_FileRateEvent;
                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
            }

            return result;
        }

        /// <summary>
        /// 取视频名称中的文件名部分，用作本地文件名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string GetLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Forward slashes become the platform separator before the name is taken, so
            // "DCIM/Camera/a.mp4" gives "a.mp4".
            string fileName = Path.GetFileName(name.Replace('/', Path.DirectorySeparatorChar));
            // Rejects names that are only dots or spaces, such as "..", so a file is not named
            // after the target folder or its parent.
            if (string.IsNullOrEmpty(fileName) || fileName.Trim().Trim('.').Length == 0)
            {
                return null;
            }
            return fileName;
        }
        #endregion

        #region 导入操作
        /// <summary>
        /// 导入视频
        /// </summary>
        /// <param name="importObject"></param>
        /// <returns></returns>
        public override string Import(object importObject)
        {
            // A non-list argument leaves sourceFileList null.
            List<string> sourceFileList = null;
            if (importObject is List<string>)
            {
                sourceFileList = importObject as List<string>;
            }

            string result = "";

            MediaTool mediaTool = new MediaTool();
            // The socket is requested before the try block, so an error here is not turned into
            // "0011" by this method.
            var socket = SocketFactory.getInstence().GetSocket(SerialNumber);
            try
            {
                CurrSize = 0;
                TotalSize = GetLocalFileTotalSize(sourceFileList);

                // Initialized before any duration lookup and released in finally.
                mediaTool.InitMediaInfo();

                CommonOperate commonOperate = new CommonOperate();

                CoreSocket.SendFileRateEvent += CoreSocket_FileRateEvent;

                foreach (string file in sourceFileList)
                {
                    FileInfo fi = new FileInfo(file);
                    string title = fi.Name;
                    var videoSize = fi.Length;

                    commonOperate.Category = CommunicateCategory.VIDEO.ToString();
                    commonOperate.Action = EnumOperate.IMPORT.ToString();
                    commonOperate.Params = new Dictionary<string, string>();
                    commonOperate.Params.Add("fileName", title);
                    // The tick count serves as an identifier shared by the IMPORT and SYNC
                    // commands for the same file.
                    string uniqueId = DateTime.Now.Ticks.ToString();
                    commonOperate.Params.Add("uniqueId", uniqueId);

                    OnSingleTransferItemEvent(title);
                    // SYNC, carrying size, name and duration, is sent only after SendFile reports
                    // success for that file.
                    if (CoreSocket.SendFile(JsonConvert.SerializeObject(commonOperate), file, socket))
                    {
                        commonOperate.Action = EnumOperate.SYNC.ToString();
                        commonOperate.Params = new Dictionary<string, string>();
                        commonOperate.Params.Add("uniqueId", uniqueId); //uniqueId标识符
                        commonOperate.Params.Add("videoSize", videoSize.ToString());
                        commonOperate.Params.Add("fileName", title);
                        string duration = mediaTool.GetVideoDuration(file);
                        commonOperate.Params.Add("videoDuration", duration);
                        commonOperate.Category = CommunicateCategory.VIDEO.ToString();
                        var receiveData = CoreSocket.GetBytes(JsonConvert.SerializeObject(commonOperate), socket, 2000, 2);
                        if (receiveData != null && receiveData.Length > 0)
                            result = Encoding.UTF8.GetString(receiveData);
                    }
                }
            }
            catch (Exception ex)
            {
                result = "0011";
                LogMessager.WriteInfo("Import video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                //释放
                CoreSocket.SendFileRateEvent -= CoreSocket_FileRateEvent;

                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);

                mediaTool.ReleaseMediaInfo();
            }

            return result;
        }
        #endregion

        public override string Delete(object deleteObject)
        {
            List<VideoModel> videoList = null;
            // Anything but a List<VideoModel> returns "0003" without opening a socket.
            if (!(deleteObject is List<VideoModel>))
            {
                return "0003";
            }

            string result = "";
            videoList = deleteObject as List<VideoModel>;

            Socket socket = null;
            try
            {
                CommonOperate commonOperate = new CommonOperate();

                socket = SocketFactory.getInstence().GetSocket(SerialNumber);

                foreach (VideoModel model in videoList)
                {
                    commonOperate.Action = EnumOperate.DELETE.ToString();
                    commonOperate.Category = CommunicateCategory.VIDEO.ToString();
                    commonOperate.Params = new Dictionary<string, string>();
                    // Each video gets its own DELETE command, identified by both its id and its
                    // url.
                    commonOperate.Params.Add("videoId", model.id);
                    commonOperate.Params.Add("videoUrl", model.url);
                    var receiveData = CoreSocket.GetBytes(JsonConvert.SerializeObject(commonOperate), socket, 2000, 2);
                    if (receiveData != null && receiveData.Length > 0)
                    {
                        string resultContent = Encoding.UTF8.GetString(receiveData);
                    }
                }
                // "success" here means every DELETE was sent without an exception, whatever the
                // device replied.
                result = "success";
            }
            catch (Exception ex)
            {
                // Any exception returns "0011", even if some videos were already deleted.
                result = "0011";
                LogMessager.WriteInfo("Delete video exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }

            return result;
        }

        /// <summary>
        /// Closes and nulls each socket field, so a repeat call does nothing.
        /// </summary>
        public override void StopQuery()
        {
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketExport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
                socketExport.Dispose();
                socketExport = null;
            }
        }

    }
}
