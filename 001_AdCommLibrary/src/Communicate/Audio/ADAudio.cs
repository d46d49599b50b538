using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdCommLibrary.Enum;
using System.IO;
using ToolsHelper.ImageHelper;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using AdCommLibrary.Tools;
using ToolsHelper.SysLog;
using AdCommLibrary.AndroidSocket.MutilConnect;
using System.Net.Sockets;
using ToolsHelper.Tool;

namespace AdCommLibrary.Communicate.Audio
{
    public class ADAudio : BaseCommunicate
    {
        private Socket socketQuery;
        private Socket socketExport;
        private Socket socketImport;

        public ADAudio(string serialNumber) : base(serialNumber) { }
       
        /// <summary>
        /// Adds the bytes just moved and reports progress as a rounded percentage, e.g. 3 MB of 8
        /// MB gives 0.38 and so 38.
        /// </summary>
        private void CoreSocket_GetFileRateEvent(long filebytes)
        {
            CurrSize += filebytes;
            // A TotalSize of zero yields NaN or infinity here, not an exception.
            double rate = Math.Round(CurrSize / (double)TotalSize, 2) * 100;
            OnTransferProgressEvent(rate);
        }
              
        public override T Query<T>()
        {
            List<AudioTrack> audios = null;
            if (string.IsNullOrEmpty(this.SerialNumber)) return default(T);
            //0:成功;-1:命令执行失败;-2:其他失败
            int code = 0;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);

                string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.AUDIO, EnumOperate.QUERY);
                string resultStr = GetSocketQueryContent(socketQuery, operate);

                // Both queries run on one socket before either reply is checked, so the second is
                // sent even when the first failed.
                string operateTwo = this.CreateNoParamsJsonCommand(CommunicateCategory.AUDIO,EnumOperate.QUERY_DELETE);
                string resultStrTwo = GetSocketQueryContent(socketQuery, operateTwo);

                if (!string.IsNullOrEmpty(resultStr) && resultStr != "0003")
                {
                    audios = JsonConvert.DeserializeObject<List<AudioTrack>>(resultStr);
                    // The second list is appended only when the first reply held data; a null
                    // first list is replaced by an empty one first.
                    if (!string.IsNullOrEmpty(resultStrTwo) && resultStrTwo != "0003")
                    {
                        if(audios == null) audios = new List<AudioTrack>();
                        audios.AddRange(JsonConvert.DeserializeObject<List<AudioTrack>>(resultStrTwo));
                    }
                }
                else
                    code = -1;
            }
            catch (Exception ex)
            {
                code = -2;
                LogMessager.WriteInfo("Query music exception:" + ex.Message);
            }
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketQuery,this.SerialNumber); }

            // -1 means the first query gave no data, -2 means an exception.
            if (code != 0) LogMessager.WriteInfo("Query music failed, errorCode:" + code);
            return (T)Convert.ChangeType(audios, typeof(T));
        }
      
        public override string Export(string targetPath, object exportObject)
        {
            if (string.IsNullOrEmpty(SerialNumber)) return "0002";
            List<AudioTrack> audios = null;
            if (!(exportObject is List<AudioTrack>)) return "0003";
            audios = exportObject as List<AudioTrack>;

            if(!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

            string result = "";
            try
            {
                CurrSize = 0;
                // TotalSize must be set before the rate handler is attached, since each chunk
                // divides by it.
                TotalSize = audios.Sum(a => a.size);

                socketExport = SocketFactory.getInstence().GetSocket(this.SerialNumber);
                CommonOperate co = new CommonOperate();
                // The handler is removed in finally, so a failed export leaves no extra subscriber
                // behind.
                CoreSocket.GetFileRateEvent += new AndroidSocket.CoreAndroidSocket.GetFileRateHandler(CoreSocket_GetFileRateEvent);
                foreach (AudioTrack audio in audios)
                {
                    if (IsSkip) break;
                    CheckSuspendThread();

                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("sourcePath", audio.url);
                    co.Category = CommunicateCategory.AUDIO.ToString();
                    co.Action = EnumOperate.EXPORT.ToString();
                    co.Params = param;
                    string fileName = GetLocalFileName(audio.name);
                    // When the track name yields no usable file name, the last part of the device
                    // path is used instead.
                    if (string.IsNullOrEmpty(fileName)) fileName = GetLocalFileName(audio.url);
                    OnSingleTransferItemEvent(fileName);
                    
                    // Each file is attempted with a 2000 timeout and 2 as the last argument; a
                    // false result counts one failure and the loop goes on.
                    if (CoreSocket.GetFile(JsonConvert.SerializeObject(co), fileName, targetPath, socketExport, 2000, 2))
                        OnSingleTransferSuccessEvent(true, 1, 1);
                    else
                        OnSingleTransferSuccessEvent(false, 0, 1);
                }
                co = null;
				
				result = "sucess";
            }
            catch (IOException ex)
            {
                // HResult 112 maps to "0039" for a full disk, any other IO error to "0010".
                if (ToolsHelper.Tool.Tools.GetWin32ErrorCode(ex) == 112)//磁盘空间不足
                    result = "0039";
                else
                    result = "0010";
                LogMessager.WriteInfo("Recovery Writer IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                result = "0001";
                LogMessager.WriteInfo("Export video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                CoreSocket.GetFileRateEvent -= new AndroidSocket.CoreAndroidSocket.GetFileRateHandler(CoreSocket_GetFileRateEvent);
                SocketFactory.getInstence().CloseDisposeSocket(socketExport,this.SerialNumber);
            }

            return result;
        }

        public override string Import(object importObject)
        {
            List<String> fileList = null;
            if (importObject is List<String>)
                fileList = importObject as List<String>;

            string result = "";
            MediaTool mediaTool = new MediaTool();
            // The socket is opened before the try, so a failure here is not turned into "0011".
            socketImport = SocketFactory.getInstence().GetSocket(this.SerialNumber);
            try
            {
                CurrSize = 0;
                TotalSize = GetLocalFileTotalSize(fileList);

                CommonOperate co = new CommonOperate();
                mediaTool.InitMediaInfo();
                CoreSocket.SendFileRateEvent += new AndroidSocket.CoreAndroidSocket.SendFileRateHandler(CoreSocket_GetFileRateEvent);
                foreach (string filePath in fileList)
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    string fileName = fileInfo.Name;
                    long fileSize = fileInfo.Length;
                    co.Category = CommunicateCategory.AUDIO.ToString();
                    co.Action = EnumOperate.IMPORT.ToString();
                    co.Params = new Dictionary<string, string>();
                    co.Params.Add("fileName", fileName);
                    // The tick count ties the uploaded file to the SYNC message sent after it with
                    // the same uniqueId.
                    string uniqueId = DateTime.Now.Ticks.ToString();
                    co.Params.Add("uniqueId", uniqueId);
                    OnSingleTransferItemEvent(fileName);
                    
                    // Metadata is sent only after the file itself was sent successfully.
                    if (CoreSocket.SendFile(JsonConvert.SerializeObject(co), filePath, socketImport))
                    {
                        string audioName = Path.GetFileNameWithoutExtension(filePath);
                        string audioDuration = mediaTool.GetVideoDuration(filePath);
                        string audioTitle = audioName;
                        string audioArtists = mediaTool.GetArtist(filePath);
                        string audioAlbum = mediaTool.GetAlbums(filePath);
                        co.Action = EnumOperate.SYNC.ToString();
                        co.Params = new Dictionary<string, string>();
                        co.Params.Add("uniqueId",uniqueId);
                        co.Params.Add("audioSize", fileSize.ToString());
                        co.Params.Add("audioName", audioName);
                        co.Params.Add("audioDuration", audioDuration);
                        co.Params.Add("audioTitle", audioTitle);
                        co.Params.Add("audioArtists", audioArtists);
                        co.Params.Add("audioAlbum", audioAlbum);
                        co.Params.Add("fileName",fileName);

                        co.Category = CommunicateCategory.AUDIO.ToString();
                        // result holds only the reply to the last file; earlier replies are
                        // overwritten.
                        byte[] responseBytes = CoreSocket.GetBytes(JsonConvert.SerializeObject(co), socketImport, 2000, 2);
                        if(responseBytes != null && responseBytes.Length > 0)
                            result = Encoding.UTF8.GetString(responseBytes);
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
                CoreSocket.SendFileRateEvent -= new AndroidSocket.CoreAndroidSocket.SendFileRateHandler(CoreSocket_GetFileRateEvent);
                SocketFactory.getInstence().CloseDisposeSocket(socketImport,this.SerialNumber);
                mediaTool.ReleaseMediaInfo();
            }

            return result;
        }

        public override string Delete(object deleteObject) { return ""; }

        /// <summary>
        /// Keeps the part after the last '/', '\\' or ':', e.g. "/sdcard/Music/a.mp3" gives
        /// "a.mp3"; "." and ".." become empty so no parent or current directory is written to.
        /// </summary>
        private static string GetLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string fileName = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\', ':' }) + 1);
            if (fileName == "." || fileName == "..") return string.Empty;
            return fileName;
        }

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
            if (socketImport != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketImport, SerialNumber);
                socketImport.Dispose();
                socketImport = null;
            }
        }
    }
}
