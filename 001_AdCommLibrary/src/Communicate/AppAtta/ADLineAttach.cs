using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ToolsHelper.MD5Helper;
using ToolsHelper.Security;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace AdCommLibrary.Communicate.AppAtta
{
    public class ADLineAttach : BaseCommunicate
    {
        Socket socketQuery;
        Socket socketExport;

        public ADLineAttach(string serialNumber)
            : base(serialNumber)
        { }

        #region Implementation of BaseCommunicate

        public override T Query<T>()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取图片文件
        /// </summary>
        /// <param name="attachmentLocalUri"></param>
        /// <returns></returns>
        public byte[] GetImageAttachment(string attachmentLocalUri)
        {
            if (string.IsNullOrEmpty(attachmentLocalUri)) return null;
            byte[] imgBytes = null;
            Socket socketGet = null;
            try
            {
                socketGet = SocketFactory.getInstence().GetSocket(SerialNumber);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("attachement_local_uri", attachmentLocalUri);
                string operate = this.CreateNoParamsJsonCommand(CommunicateCategory.LINE, EnumOperate.ATTACHMENT, param);

                // The reply is awaited up to 5000; any exception is swallowed and null is
                // returned.
                imgBytes = GetBytesSocketQueryContent(socketGet, operate, 5000);
            }
            catch (Exception) { }
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketGet, SerialNumber); }
            return imgBytes;
        }

        public override string Export(string targetPath, object exportObject)
        {
            if (string.IsNullOrEmpty(SerialNumber)) return "0002";
            List<string> filePaths = null;
            if (!(exportObject is List<string>)) return "0003";
            filePaths = exportObject as List<string>;

            if (!System.IO.Directory.Exists(targetPath)) System.IO.Directory.CreateDirectory(targetPath);

            string result = "";
            try
            {
                socketExport = SocketFactory.getInstence().GetSocket(this.SerialNumber);
                CommonOperate co = new CommonOperate();

                foreach (string filePath in filePaths)
                {
                    // Empty paths are skipped before the skip and suspend checks.
                    if (string.IsNullOrEmpty(filePath)) continue;

                    if (IsSkip) break;
                    CheckSuspendThread();

                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("attachement_local_uri", filePath);
                    co.Category = CommunicateCategory.LINE.ToString();
                    co.Action = EnumOperate.EXPORT.ToString();
                    co.Params = param;
                    string[] pathParts = filePath.Split('/');
                    // The last segment of the device path gets ".jpg" appended, e.g. "a/b/123"
                    // gives "123.jpg".
                    string fileName = GetLocalFileName(pathParts[pathParts.Length - 1]) + ".jpg";
                    OnSingleTransferItemEvent(fileName);
                    // The result of GetFile is ignored, so a failed file still leaves "sucess".
                    CoreSocket.GetFile(JsonConvert.SerializeObject(co), fileName, targetPath, socketExport, 2000, 2);
                }
                co = null;
				
				result = "sucess";
            }
            catch (System.IO.IOException ex)
            {
                // HResult 112 maps to "0039", other IO errors to "0010".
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
            finally { SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber); }
            return result;
        }

        /// <summary>
        /// Strips directory parts and rejects "." and ".." so the name stays inside targetPath.
        /// </summary>
        private static string GetLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string fileName = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\', ':' }) + 1);
            if (fileName == "." || fileName == "..") return string.Empty;
            return fileName;
        }

        public override string Import(object importObject)
        {
            throw new NotSupportedException();
        }

        public override string Delete(object deleteObject)
        {
            throw new NotSupportedException();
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
        }

        #endregion
    }
}
