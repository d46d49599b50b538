/*
 * Lists the files and folders under the device's primary storage root and copies selected files to
 * a local folder, using sockets from SocketFactory. Query receives one DocumentModel per data
 * block and raises CountChanged for files that pass an extension and parent-folder filter. Export
 * keeps one socket and one command object in fields across calls and downloads each file through
 * CoreSocket.GetFile. It turns the byte counts reported by GetFileRateEvent into a percentage for
 * OnTransferProgressEvent. After the last Export the caller calls ExportComplete or StopQuery to
 * release the shared socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AdCommLibrary.Model;
using AdCommLibrary.AndroidSocket;
using AdCommLibrary.AndroidSocket.MutilConnect;
using System.Net.Sockets;
using AdCommLibrary.Enum;
using Newtonsoft.Json;
using System.IO;
using ToolsHelper.SysLog;


namespace AdCommLibrary.Communicate.Document
{
    /// <summary>
    /// Android document management class
    /// </summary>
    public class ADDocument : BaseCommunicate
    {
        public ADDocument(string serialNumber) : base(serialNumber) { }


        #region Event Handler


        /// <summary>
        /// Takes no arguments, so listeners learn only that one more counted document was seen, not
        /// which one.
        /// </summary>
        public delegate void CountChangedEvent();


        /// <summary>
        ///  The left for detection the count changed event
        /// </summary>
        public event CountChangedEvent CountChanged;


        #endregion


        #region Private member variable


        //Global query socket
        private Socket socketQuery;


        //Export socket
        private Socket exportSocket;


        //Common action parameters
        private CommonOperate commonOperate;


        //Filter parameter
        private string Filter = "music|audio|ringtones|podcasts|movies|pictures|DCIM|image|image_cache|videocache|photo|";


        #endregion


        #region Override base abstract method


        /// <summary>
        /// Query specified type of data
        /// </summary>
        /// <typeparam name="T">Type of data object</typeparam>
        /// <returns>Returns the specified type of set of data objects</returns>
        public override T Query<T>()
        {
            #region Write the code here


            // Without a serial number no socket can be requested, so the default of T is returned.
            if (string.IsNullOrEmpty(SerialNumber))
                return default(T);


            List<DocumentModel> documentList = null;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);


                Dictionary<string, string> paramDic = new Dictionary<string, string>();
                // The listing always starts at /storage/emulated/0; this method offers no way to
                // request another root.
                paramDic.Add("Path", "/storage/emulated/0");


                //Get command
                string exchangeJson = CreateNoParamsJsonCommand(CommunicateCategory.DOUCMENT, EnumOperate.QUERY, paramDic);


                //Instantiation CoreSocket (Core socket communications class)
                CoreAndroidSocket coreSocket = new CoreAndroidSocket();
                // The list is created before the receive loop so documents received before an
                // exception are still returned.
                documentList = new List<DocumentModel>();
                //Query the document information which curr document directory
                coreSocket.CirculReceiveBytes(exchangeJson, socketQuery, (data) =>
                {
                    if (data != null)
                    {
                        DocumentModel model = JsonConvert.DeserializeObject<DocumentModel>(Encoding.UTF8.GetString(data));
                        if (model != null)
                        {
                            // Every model is added to the list; the filter below only decides
                            // which ones are counted.
                            documentList.Add(model);


                            //Document count +1
                            if (model.isFile && CountChanged != null)
                            {
                                // The trailing | in Filter produces an empty last entry, so a file
                                // whose parent name is empty is not counted either.
                                string[] array = Filter.Split('|');
                                var dotIndex = model.fileName.LastIndexOf(".");
                                // CountChanged fires only for a file whose name has an extension,
                                // whose parent folder is not in Filter and is not named 0, and
                                // which is not a .png. For example, notes.txt in Download fires,
                                // while song.mp3 in music and logo.png in Download do not.
                                if (dotIndex != -1
                                    && IsFlite(array, model.parentName)
                                    && !model.fileName.Substring(dotIndex).Equals(".png", StringComparison.OrdinalIgnoreCase)
                                    && !model.parentName.Equals("0")
                                    )
                                {
                                    CountChanged();
                                }
                            }
                        }
                    }
                }, 10000, 2);
            }
            catch (Exception exception)
            {
                LogMessager.WriteInfo("Query document exception:" + exception.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
            }


            #endregion


            // T must be exactly List<DocumentModel>; any other T throws InvalidCastException from
            // Convert.ChangeType.
            return (T)Convert.ChangeType(documentList, typeof(T));
        }


        /// <summary>
        /// By querying the keywords to filter the relevant file types
        /// </summary>
        /// <param name="filter">Filter text</param>
        /// <param name="parentname">Parents document path</param>
        /// <returns>True filtering success with a statistical document</returns>
        private bool IsFlite(string[] filter, string parentname)
        {
            // Returns true when parentname matches no filter entry, ignoring case; the first match
            // ends the scan with false.
            bool result = true;
            foreach (string item in filter)
            {
                if (parentname.Equals(item, StringComparison.OrdinalIgnoreCase))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Export the specified data to the specified directory
        /// </summary>
        /// <param name="targetPath">Target directory</param>
        /// <param name="exportObject">Export data object</param>
        /// <returns>sucess(success);other failed</returns>
        public override string Export(string targetPath, object exportObject)
        {
            if (string.IsNullOrEmpty(SerialNumber))
                return "0002";


            List<DocumentModel> docList = null;
            if (!(exportObject is List<DocumentModel>))
                return "0003";
            else
                docList = exportObject as List<DocumentModel>;


            // The folder is created before the try, so a failure here reaches the caller as an
            // exception rather than as a result code.
            if (Directory.Exists(targetPath) == false)
            {
                Directory.CreateDirectory(targetPath);
            }


            string execResult = "";
            try
            {
                //Carry on the sucess
                CurrSize = 0;
                //Folder size Totoal
                TotalSize = docList.Sum(a => a.fileSize);


                // The socket and command object survive between Export calls and are reused; only
                // ExportComplete or StopQuery clears them. CurrSize and TotalSize are reset on
                // each call, so progress covers only the current batch.
                if (exportSocket == null)
                {
                    exportSocket = SocketFactory.getInstence().GetSocket(SerialNumber);
                }
                if (commonOperate == null)
                {
                    commonOperate = new CommonOperate();
                }
                ///Speed event
                this.CoreSocket.GetFileRateEvent += CoreSocket_GetFileRateEvent;


                // IsSkip ends the export between files, and the result is still sucess for the
                // files already written.
                foreach (DocumentModel item in docList)
                {
                    if (IsSkip)
                        break;
                    CheckSuspendThread();


                    // A new dictionary per file is assigned to the shared command's Params,
                    // replacing the previous file's source path.
                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    //Source path
                    paramDic.Add("sourcePath", item.filePath);


                    commonOperate.Category = CommunicateCategory.DOUCMENT.ToString();
                    commonOperate.Action = EnumOperate.EXPORT.ToString();
                    commonOperate.Params = paramDic;


                    OnSingleTransferItemEvent(item.fileName);
                    //Export invocation
                    CoreSocket.GetFile(JsonConvert.SerializeObject(commonOperate), item.fileName, targetPath, exportSocket, 2000, 2);
                }


                // This method reports success with the value sucess, not 0000 as the other classes
                // do. It is set only after every file has been handled without an exception.
                execResult = "sucess";
            }
            catch (IOException exception)
            {
                // Win32 error code 112 from the IOException is reported as 0039 and any other IO
                // error as 0010. Either one stops the remaining files.
                if (ToolsHelper.Tool.Tools.GetWin32ErrorCode(exception) == 112)//-2147024784
                {
                    execResult = "0039";
                }
                else
                {
                    execResult = "0010";
                }


                LogMessager.WriteInfo("Recovery Writer IOException:" + exception.Message + "\r\nStackTrace:" + exception.StackTrace);
            }
            catch (Exception exception)
            {
                execResult = "0001";


                LogMessager.WriteInfo("Export video exception:" + exception.Message + "\r\nStackTrace:" + exception.StackTrace);
            }
            finally
            {
                //Logging speed of the deal
                this.CoreSocket.GetFileRateEvent -= CoreSocket_GetFileRateEvent;
            }


            return execResult;
        }


        /// <summary>
        /// Export Document completion operate
        /// </summary>
        public void ExportComplete()
        {
            // Closes the socket shared by Export calls and drops the command object, so the next
            // Export starts with new ones.
            if (exportSocket != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(exportSocket, SerialNumber);
                exportSocket = null;
            }


            commonOperate = null;
        }


        /// <summary>
        /// Solving speed calculation problem
        /// </summary>
        /// <param name="filebytes">Size of each file</param>
        void CoreSocket_GetFileRateEvent(long filebytes)
        {
            // Each event adds that chunk's byte count. Progress is the running total divided by
            // TotalSize, rounded to two places and scaled to percent. For example, 1000 of 3000
            // bytes gives 0.33, reported as about 33.
            CurrSize = CurrSize + filebytes;
            double progressCount = Math.Round(Convert.ToDouble(CurrSize) / Convert.ToDouble(TotalSize), 2) * 100;
            OnTransferProgressEvent(progressCount);
        }


        /// <summary>
        /// Import data to Android device
        /// </summary>
        /// <param name="importObject">Import parameter data</param>
        public override string Import(object importObject)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Delete the specified document
        /// </summary>
        /// <param name="deleteObject">Deleted document object</param>
        public override string Delete(object deleteObject)
        {
            throw new NotSupportedException();
        }


        public override void StopQuery()
        {
            // Closes the listing and export sockets. The command object is kept, so a later Export
            // reuses it.
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }
            if (exportSocket != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(exportSocket, SerialNumber);
                exportSocket.Dispose();
                exportSocket = null;
            }
        }

     
        #endregion
    }
}
