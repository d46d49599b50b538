using AdCommLibrary.AndroidSocket;
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AdCommLibrary.Communicate.AppAtta
{
    public class ADWhatsAppAtta : BaseCommunicate
    {
        private Socket socketQuery;
        private Socket socketRealImg;
        private Socket socketExport;

        public ADWhatsAppAtta(string serialNumber)
            : base(serialNumber)
        { }

        public override T Query<T>()
        {
            if (string.IsNullOrEmpty(this.SerialNumber)) return default(T);

            //获取列表页面数据
            List<DocumentModel> documentList = null;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("Path", "/WhatsApp/Media");
                param.Add("Kind", "WhatsApp");
                string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.DOUCMENT, EnumOperate.QUERY, param);
                CoreAndroidSocket coreSocket = new CoreAndroidSocket();
                 // The list is created before the receive so that items already received are kept
                 // if it throws midway.
                 documentList = new List<DocumentModel>();
                // Each received chunk is one JSON document record; "0003" chunks and nulls are
                // dropped. The wait uses 10000 with 2 as the last argument.
                coreSocket.CirculReceiveBytes(operate, socketQuery, data =>
                {
                    if (data != null)
                    {
                        string resultStr = System.Text.Encoding.UTF8.GetString(data);
                        if (resultStr != "0003")
                        {
                            DocumentModel model = JsonConvert.DeserializeObject<DocumentModel>(resultStr);
                            if (model != null) documentList.Add(model);
                        }
                    }
                }, 10000, 2);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query whatsapp attach exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery,this.SerialNumber);
                socketQuery = null;
            }

            return (T)Convert.ChangeType(documentList, typeof(T));
        }

        /// <summary>
        /// 获取手机上压缩图的数据
        /// </summary>
        /// <param name="thumbnailImgPath"></param>
        /// <param name="realImgPath"></param>
        /// <returns></returns>
        public byte[] GetThumbnailData(string thumbnailImgPath,string realImgPath)
        {
            byte[] imageBytes = null;
            Socket getSocket=null;
            try
            {
                getSocket = SocketFactory.getInstence().GetSocket(SerialNumber);
                Dictionary<string, string> param = new Dictionary<string, string>();
                // An empty path is replaced by the marker "0*#&" so both keys always carry a
                // value.
                if(string.IsNullOrEmpty(thumbnailImgPath)) thumbnailImgPath="0*#&";
                if(string.IsNullOrEmpty(realImgPath)) realImgPath="0*#&";
                param.Add("thumbnailImagePath", thumbnailImgPath);
                param.Add("realImagePath", realImgPath);
                string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.THUMBNAIL, param);

                // Waits up to 5000 for the image; failures give null.
                imageBytes = GetBytesSocketQueryContent(getSocket, operate, 5000);
            }
            catch (Exception) { }
            finally { SocketFactory.getInstence().CloseDisposeSocket(getSocket,SerialNumber); }
            return imageBytes;
        }

        public override string Export(string targetPath, object exportObject) { throw new NotSupportedException(); }

        public string Export(string targetPath, object exportObject,ref int SuccessCount)
        {
            if (string.IsNullOrEmpty(this.SerialNumber)) return "0001";
            if (string.IsNullOrEmpty(targetPath)) return "0002";
            List<DocumentModel> docList = null;
            if (!(exportObject is List<DocumentModel>)) return "0003";
            docList = exportObject as List<DocumentModel>;

            if (!System.IO.Directory.Exists(targetPath)) System.IO.Directory.CreateDirectory(targetPath);

            String message = "";
            try
            {
                // CurrSize, which the progress handler adds to, starts from 0 for each export.
                CurrCount = 0;
                CurrSize = 0;
                TotalSize = docList.Sum(v => v.fileSize);
                socketExport = SocketFactory.getInstence().GetSocket(this.SerialNumber);
                CoreSocket.GetFileRateEvent +=new CoreAndroidSocket.GetFileRateHandler( CoreSocket_FileRateEvent);

                CommonOperate co = new CommonOperate();
                foreach (DocumentModel model in docList)
                {
                    if (IsSkip) break;
                    CheckSuspendThread();

                    OnSingleTransferItemEvent(model.fileName);
                    Dictionary<string, string> param = new Dictionary<string, string>();

                    param.Add("sourcePath", model.filePath);
                    co.Category = CommunicateCategory.DOUCMENT.ToString();
                    co.Action = EnumOperate.EXPORT.ToString();
                    co.Params = param;
                    // SuccessCount is raised only for files GetFile reports as received; it is not
                    // reset here and adds to the caller's value.
                    if (CoreSocket.GetFile(JsonConvert.SerializeObject(co), GetLocalFileName(model.fileName), targetPath, socketExport, 2000, 2))
                        SuccessCount++;
                }
                co = null;
                message = "success";
            }
            catch (System.IO.IOException ex)
            {
                // HResult 112 gives "0039", any other error gives "0010".
                if (ToolsHelper.Tool.Tools.GetWin32ErrorCode(ex) == 112)
                    message = "0039";
                else
                    message = "0010";
                LogMessager.WriteInfo("Recovery Writer IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                message = "0010";
                LogMessager.WriteInfo("Export video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                CoreSocket.GetFileRateEvent -= new CoreAndroidSocket.GetFileRateHandler(CoreSocket_FileRateEvent);
                SocketFactory.getInstence().CloseDisposeSocket(socketExport,SerialNumber);
            }
            return message;
        }

        private static string GetLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string fileName = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\', ':' }) + 1);
            if (fileName == "." || fileName == "..") return string.Empty;
            return fileName;
        }

        /// <summary>
        /// Rate is the rounded share of TotalSize times 100, e.g. 1 of 4 MB gives 25.
        /// </summary>
        private void CoreSocket_FileRateEvent(long filebytes)
        {
            CurrSize += filebytes;
            double rate = Math.Round(CurrSize / (double)TotalSize, 2) * 100;
            OnTransferProgressEvent(rate);
        }

        public override string Import(object importObject) { throw new NotSupportedException(); }//所有附件都不可导入

        public override string Delete(object deleteObject) { throw new NotSupportedException(); }//所有附件都不可以删除

        public override void StopQuery()
        {
            // socketExport is not closed here, so StopQuery does not interrupt a running export.
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (socketRealImg != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketRealImg, SerialNumber);
                socketRealImg.Dispose();
                socketRealImg = null;
            }
        }
    }
}
