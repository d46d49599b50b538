/*
 * Lists, exports, imports and deletes photos on a device by sending JSON commands over sockets
 * from SocketFactory, and reports progress through base-class events. Query sends three queries on
 * one socket for thumbnails, images and deleted images. It pairs thumbnails with images by image
 * id and turns every record into a PhotoModel. Export and Delete take those models back: Export
 * copies each file into a local folder, and Delete sends ids and urls. Each operation opens its
 * own socket and closes it in finally, and CoreSocket rate events drive CurrSize against TotalSize
 * for progress.
 */
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.Enum;
using AdCommLibrary.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

using ToolsHelper.SysLog;
using ToolsHelper.Tool;
namespace AdCommLibrary.Communicate.Photo
{
    /// <summary>
    /// Every operation addresses the device named by the base class's SerialNumber and returns a
    /// model list or a short status string.
    /// </summary>
    public class ADPhoto : BaseCommunicate
    {
        /// <summary>
        /// Kept in fields rather than locals so StopQuery can close a socket that Query or Export
        /// is still using.
        /// </summary>
        Socket socketQuery = null;
        Socket socketGetThumbnail = null;
        Socket socketExport = null;

        public ADPhoto(String serialNumber) : base(serialNumber)
        {
        }

        public override T Query<T>()
        {
            // With no serial, no socket is opened and the caller gets default(T).
            if (String.IsNullOrEmpty(SerialNumber))
            {
                return default(T);
            }

            Dictionary<String, String> param = null;
            List<PhotoModel> result = null;
            // 0 means fine, -1 means both the thumbnail and image answers were empty, -2 means an
            // exception was caught; the code is only logged.
            int errorCode = 0;
            try
            {
                socketQuery = SocketFactory.getInstence().GetSocket(SerialNumber);

                param = new Dictionary<string, string>();
                param.Add("tableName", "thumbnails");
                String thumbnailquerydata = CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.QUERY, param);
                // All three queries go over the same socket, one after another.
                String thumbnailresult = GetSocketQueryContent(socketQuery, thumbnailquerydata);


                param.Clear();
                param.Add("tableName", "images");
                String imagequerydata = CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.QUERY, param);
                String imageresult = GetSocketQueryContent(socketQuery, imagequerydata);

                // Reuses param, which still names the images table, for the query of deleted
                // images.
                String deletequerydata = CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.QUERY_DELETE, param);
                String deleteresult = GetSocketQueryContent(socketQuery, deletequerydata);

                // The deleted-image answer alone does not count: if both other answers are empty,
                // result stays null even when deleted images came back.
                if (!String.IsNullOrEmpty(thumbnailresult) || !String.IsNullOrEmpty(imageresult))
                {
                    List<PhotoThmb> thmbAll = null;
                    // A "0003" answer is treated as no data for that table and leaves the list
                    // null.
                    if (thumbnailresult != "0003")
                    {
                        thmbAll = JsonConvert.DeserializeObject<List<PhotoThmb>>(thumbnailresult);
                    }

                    List<PhotoImages> imageModels = null;
                    if (imageresult != "0003")
                    {
                        imageModels = JsonConvert.DeserializeObject<List<PhotoImages>>(imageresult);
                    }

                    //补足删除的图片数据
                    if (deleteresult != "0003" && !String.IsNullOrEmpty(deleteresult))
                    {
                        if (imageModels == null)
                        {
                            imageModels = new List<PhotoImages>();
                        }
                        // Deleted images join the image list, so they get paired with thumbnails
                        // and emitted exactly like other images.
                        imageModels.AddRange(JsonConvert.DeserializeObject<List<PhotoImages>>(deleteresult));
                    }

                    result = new List<PhotoModel>();
                    if (thmbAll != null && thmbAll.Count > 0 && imageModels != null && imageModels.Count > 0)
                    {
                        // The loop walks the shorter list and searches the longer one; for
                        // example, 3 thumbnails against 5 images walks the thumbnails.
                        if (thmbAll.Count < imageModels.Count)
                        {
                            for (int i = 0; i < thmbAll.Count; i++)
                            {
                                PhotoImages imageModel = imageModels.Find(p => p.id == thmbAll[i].imageId);
                                if (imageModel != null)
                                {
                                    PhotoModel model = GetPhotoModelImgAndThmb(thmbAll[i], imageModel);
                                    result.Add(model);

                                    imageModels.Remove(imageModel);
                                    // Removing the matched pair from both lists and stepping i
                                    // back keeps the element that shifted into index i from being
                                    // skipped, and leaves only unmatched records behind.
                                    thmbAll.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < imageModels.Count; i++)
                            {
                                PhotoThmb thumbnailModel = thmbAll.Find(p => p.imageId == imageModels[i].id);
                                if (thumbnailModel != null)
                                {
                                    PhotoModel model = GetPhotoModelImgAndThmb(thumbnailModel, imageModels[i]);
                                    result.Add(model);

                                    thmbAll.Remove(thumbnailModel);
                                    imageModels.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }


                    // Leftovers become single-sided models. For example, 3 thumbnails, 5 images
                    // and 2 shared ids give 2 paired, 1 thumbnail-only and 3 image-only models, 6
                    // in total before duplicates by url are removed.
                    if (thmbAll != null && thmbAll.Count > 0)
                    {
                        foreach (PhotoThmb thmb in thmbAll)
                        {
                            PhotoModel model = GetPhotoModelThmb(thmb);
                            result.Add(model);
                        }
                        thmbAll.Clear();
                    }

                    if (imageModels != null && imageModels.Count > 0)
                    {
                        foreach (PhotoImages image in imageModels)
                        {
                            PhotoModel model = GetPhotoModelImage(image);
                            result.Add(model);
                        }
                        imageModels.Clear();
                    }
                }
                else
                {
                    errorCode = -1;
                }
            }
            catch (Exception ex)
            {
                errorCode = -2;
                LogMessager.WriteInfo("Query photo exception:" + ex.Message);
            }
            finally
            {
                // Closed even after an exception; the null check also covers a socket already
                // cleared by StopQuery.
                if (socketQuery != null)
                {
                    SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                }
            }

            if (errorCode != 0)
            {
                LogMessager.WriteInfo("Query photo failed, errorCode:" + errorCode.ToString());
            }

            // An empty list also returns default(T), so no photos and a failed query look the same
            // to the caller.
            if (result == null || result.Count == 0)
            {
                return default(T);
            }

            // Entries that share a url are collapsed by PhotoUrlComparer. T must
            // accept a List<PhotoModel> through Convert.ChangeType, or the cast throws.
            return (T)Convert.ChangeType(result.Distinct(new PhotoUrlComparer()).ToList(), typeof(T));
        }

        /// <summary>
        /// 通过缩略图获取模型
        /// </summary>
        /// <returns>The photo model thmb.</returns>
        PhotoModel GetPhotoModelThmb(PhotoThmb _photoThmb)
        {
            // Used for thumbnails with no matching image: id comes from the thumbnail's imageId
            // and the name from its url's file name, while image size, image url and time stay
            // unset.
            PhotoModel model = new PhotoModel();
            model.thmbid = _photoThmb.id;
            model.thmbsize = _photoThmb.size;
            model.existimage = false;
            model.id = _photoThmb.imageId;
            model.thmburl = _photoThmb.url;
            model.width = _photoThmb.width;
            if (!String.IsNullOrEmpty(model.thmburl))
            {
                model.name = Path.GetFileName(model.thmburl);
            }
            model.height = _photoThmb.height;
            model.existThmb = true;
            return model;
        }

        /// <summary>
        /// 通过图片模型获取模型
        /// </summary>
        /// <returns>The photo model.</returns>
        PhotoModel GetPhotoModelImage(PhotoImages _photoImage)
        {
            PhotoModel model = new PhotoModel();
            model.id = _photoImage.id;
            // The record's own name wins; otherwise the url's file name is used, and the name
            // stays unset when both are empty.
            if (String.IsNullOrEmpty(_photoImage.name))
            {
                if (!String.IsNullOrEmpty(_photoImage.url))
                {
                    model.name = Path.GetFileName(_photoImage.url);
                }
            }
            else
            {
                model.name = _photoImage.name;
            }
            model.isDelete = _photoImage.isDelete;
            model.imagesize = _photoImage.size;
            model.imageurl = _photoImage.url;
            model.width = _photoImage.width;
            model.height = _photoImage.height;
            // A positive dateModified wins; 0 or less falls back to dateAdded.
            if (_photoImage.dateModified > 0)
            {
                model.time = _photoImage.dateModified;
            }
            else
            {
                model.time = _photoImage.dateAdded;
            }
            model.existimage = true;
            model.existThmb = false;
            return model;
        }

        /// <summary>
        /// 把数据模型 生成 照片模型
        /// </summary>
        /// <returns>The photo model.</returns>
        /// <param name="_photoThmb">Photo thmb.</param>
        /// <param name="_photoImage">Photo image.</param>
        PhotoModel GetPhotoModelImgAndThmb(PhotoThmb _photoThmb, PhotoImages _photoImage)
        {
            // The image record supplies id, name, image size, url, dimensions, delete flag and
            // time; the thumbnail adds only its id, url and size.
            PhotoModel model = new PhotoModel();
            model.id = _photoImage.id;
            if (String.IsNullOrEmpty(_photoImage.name))
            {
                if (!String.IsNullOrEmpty(_photoImage.url))
                {
                    model.name = Path.GetFileName(_photoImage.url);
                }
            }
            else
            {
                model.name = _photoImage.name;
            }
            model.thmbid = _photoThmb.id;
            model.thmburl = _photoThmb.url;
            model.thmbsize = _photoThmb.size;
            model.imagesize = _photoImage.size;
            model.imageurl = _photoImage.url;
            model.isDelete = _photoImage.isDelete;
            model.width = _photoImage.width;
            model.height = _photoImage.height;
            if (_photoImage.dateModified > 0)
            {
                model.time = _photoImage.dateModified;
            }
            else
            {
                model.time = _photoImage.dateAdded;
            }
            model.existimage = true;
            model.existThmb = true;
            return model;
        }

        public byte[] GetThumbnailData(String thumbnailImgPath, String realImgPath)
        {
            byte[] content = null;
            Socket socket = null;
            try
            {
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);

                Dictionary<String, String> param = new Dictionary<string, string>();
                // Empty paths are replaced with a fixed placeholder so both keys are always sent.
                if (String.IsNullOrEmpty(thumbnailImgPath))
                {
                    thumbnailImgPath = "0*#&";
                }

                if (String.IsNullOrEmpty(realImgPath))
                {
                    realImgPath = "0*#&";
                }

                param.Add("thumbnailImagePath", thumbnailImgPath);
                param.Add("realImagePath", realImgPath);
                string getThmbdata = CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.THUMBNAIL, param);

                // The reply is raw bytes: either the thumbnail data or a short status text.
                content = GetBytesSocketQueryContent(socket, getThmbdata, 5000);
                if (content == null)
                {
                    return null;
                }
                else
                {
                    // Only replies shorter than 10 bytes are decoded, so image data is never
                    // compared as text; a "0003" reply gives null.
                    if (content.Length < 10 && System.Text.Encoding.UTF8.GetString(content).Equals("0003"))
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the method still returns whatever content holds, which is
                // null if the failure came before the reply.
                LogMessager.WriteInfo("Get photo exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return content;
        }

        public byte[] GetThumbnailData_ExportFileBytes(String thumbnailImgPath, String realImgPath)
        {
            // Same request as GetThumbnailData with the ExportFileBytes action, but "0003" replies
            // come back as bytes unfiltered and every exception is swallowed, leaving null or the
            // bytes already read.
            Socket socket = null;
            byte[] content = null;
            try
            {
                socket = SocketFactory.getInstence().GetSocket(SerialNumber);

                Dictionary<String, String> param = new Dictionary<string, string>();
                if (String.IsNullOrEmpty(thumbnailImgPath))
                {
                    thumbnailImgPath = "0*#&";
                }

                if (String.IsNullOrEmpty(realImgPath))
                {
                    realImgPath = "0*#&";
                }

                param.Add("thumbnailImagePath", thumbnailImgPath);
                param.Add("realImagePath", realImgPath);
                string getThmbdata = CreateNoParamsJsonCommand(CommunicateCategory.IMAGE, EnumOperate.ExportFileBytes, param);
                content = GetBytesSocketQueryContent(socket, getThmbdata, 5000);
            }
            catch (Exception)
            {
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);

            }
            return content;
        }

        public override String Export(String targetPath, Object exportObject)
        {
            // Status codes: "0001" for no serial, "0002" for no target folder, "0003" when the
            // export object is not a List<PhotoModel>. All are checked before the folder is
            // created.
            if (String.IsNullOrEmpty(SerialNumber))
            {
                return "0001";
            }
            if (String.IsNullOrEmpty(targetPath))
            {
                return "0002";
            }

            List<PhotoModel> photos = null;
            if (exportObject is List<PhotoModel>)
            {
                photos = exportObject as List<PhotoModel>;
            }
            else
            {
                return "0003";
            }

            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }

            string resultStr = "";
            try
            {
                CurrCount = 0;
                CurrSize = 0;
                // Progress divides bytes received by this sum of image sizes.
                TotalSize = photos.Sum(v => v.imagesize);

                socketExport = SocketFactory.getInstence().GetSocket(SerialNumber);

                // Subscribed only for this export and removed in finally, so later rate events
                // never reach this handler.
                CoreSocket.GetFileRateEvent += CoreSocket_FileRateEvent;

                CommonOperate command = new CommonOperate();

                foreach (PhotoModel model in photos)
                {
                    // IsSkip ends the whole export, not just this item, and the result is still
                    // "success".
                    if (IsSkip)
                    {
                        break;
                    }

                    // Called before each item, so it takes effect between files.
                    CheckSuspendThread();

                    // Records with neither image nor thumbnail count as done for progress but
                    // raise no per-item success or failure event.
                    if (!model.existimage && !model.existThmb)
                    {
                        CoreSocket_FileRateEvent(model.imagesize);
                        continue;
                    }

                    String newFileName = model.name;
                    // App photos whose name has no dot get ".jpg" appended.
                    if (model.IsAppPhoto && !model.name.Contains("."))
                    {
                        newFileName += ".jpg";
                    }

                    if (!String.IsNullOrEmpty(newFileName))
                    {
                        // Only the last path segment is kept, and IsInsideFolder rejects names
                        // such as ".." that resolve outside targetPath; rejected items count
                        // toward progress and as a failed transfer.
                        newFileName = Path.GetFileName(newFileName);
                        if (String.IsNullOrEmpty(newFileName) || !IsInsideFolder(targetPath, newFileName))
                        {
                            CoreSocket_FileRateEvent(model.imagesize);
                            OnSingleTransferSuccessEvent(false, 0, 1);
                            continue;
                        }
                    }

                    OnSingleTransferItemEvent(model.name);

                    Dictionary<String, String> param = new Dictionary<String, String>();

                    // The full image is preferred; thumbnail-only models export their thumbnail
                    // file under the same name.
                    if (model.existimage)
                    {
                        param.Add("sourcePath", model.imageurl);
                    }
                    else {
                        param.Add("sourcePath", model.thmburl);
                    }

                    command.Category = CommunicateCategory.IMAGE.ToString();
                    command.Action = EnumOperate.EXPORT.ToString();
                    // One command object is reused; Params is replaced for each item.
                    command.Params = param;

                    // GetFile writes newFileName into targetPath over socketExport, and its bool
                    // picks the per-item event.
                    bool isSuccess = CoreSocket.GetFile(JsonConvert.SerializeObject(command), newFileName, targetPath, socketExport, 2000, 2);
                    if (isSuccess)
                    {
                        OnSingleTransferSuccessEvent(true, 1, 1);
                    }
                    else {
                        OnSingleTransferSuccessEvent(false, 0, 1);
                    }
                }

                command = null;

                // "success" only means the loop finished; failures of individual files are
                // reported through OnSingleTransferSuccessEvent.
                resultStr = "success";
            }
            catch (IOException ex)
            {
                // Any other IOException, and any other exception, give "0010"; in every case the
                // remaining items are not exported.
                if (ToolsHelper.Tool.Tools.GetWin32ErrorCode(ex) == 112) //磁盘空间不足
                {
                    resultStr = "0039";
                }
                else
                {
                    resultStr = "0010";
                }
                LogMessager.WriteInfo("Recovery Writer IOException:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            catch (Exception ex)
            {
                resultStr = "0010";
                LogMessager.WriteInfo("Export video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                // The handler is unsubscribed first and then the socket is closed, even after an
                // exception.
                CoreSocket.GetFileRateEvent -= CoreSocket_FileRateEvent;

                SocketFactory.getInstence().CloseDisposeSocket(socketExport, SerialNumber);
            }
            return resultStr;
        }

        public override String Import(Object importObject)
        {
            List<String> files = null;
            // Anything other than a List<String> leaves files null.
            if (importObject is List<String>)
            {
                files = importObject as List<String>;
            }

            string resultStr = "";
            // Opened before the try, so a failure here is not turned into "0011".
            Socket socket = SocketFactory.getInstence().GetSocket(SerialNumber);
            try
            {
                CurrSize = 0;
                // TotalSize is the local files' combined size, and CurrSize restarts from 0 for
                // this import.
                TotalSize = GetLocalFileTotalSize(files);

                CommonOperate command = new CommonOperate();

                CoreSocket.SendFileRateEvent += CoreSocket_FileRateEvent;

                foreach (String filePath in files)
                {
                    FileInfo info = new FileInfo(filePath);
                    String fileName = info.Name;
                    long filesize = info.Length;

                    command.Category = CommunicateCategory.IMAGE.ToString();
                    command.Action = EnumOperate.IMPORT.ToString();

                    command.Params = new Dictionary<string, string>();
                    command.Params.Add("fileName", fileName);
                    // Current-time ticks serve as the id, and the same value goes with the SYNC
                    // that follows, tying both commands to one file.
                    string crt = DateTime.Now.Ticks.ToString();
                    command.Params.Add("uniqueId", crt);//唯一标识

                    OnSingleTransferItemEvent(fileName);

                    // SYNC is sent only after SendFile succeeds; a failed send leaves resultStr
                    // unchanged and moves on to the next file.
                    bool isSucsess = CoreSocket.SendFile(JsonConvert.SerializeObject(command), filePath, socket);
                    if (isSucsess)
                    {
                        command.Category = CommunicateCategory.IMAGE.ToString();
                        command.Action = EnumOperate.SYNC.ToString();

                        command.Params = new Dictionary<string, string>();
                        command.Params.Add("uniqueId", crt);//唯一标识
                        command.Params.Add("fileName", fileName);

                        byte[] content = CoreSocket.GetBytes(JsonConvert.SerializeObject(command), socket, 2000, 2);
                        if (content != null && content.Length > 0)
                        {
                            // Each SYNC reply overwrites resultStr, so the method returns the last
                            // reply received, or "" when none came.
                            resultStr = System.Text.Encoding.UTF8.GetString(content);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                resultStr = "0011";
                LogMessager.WriteInfo("Import video exception:" + ex.Message + "\r\nStackTrace:" + ex.StackTrace);
            }
            finally
            {
                CoreSocket.SendFileRateEvent -= CoreSocket_FileRateEvent;

                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return resultStr;
        }

        public override String Delete(Object deleteObject)
        {
            List<PhotoModel> photos = null;
            if (deleteObject is List<PhotoModel>)
            {
                photos = deleteObject as List<PhotoModel>;
            }
            else
            {
                return "0003";
            }

            // Starts as "0001", which stays when the list is empty or no reply arrives.
            string resultStr = "0001";
            Socket socket = null;
            try
            {
                CommonOperate command = new CommonOperate();

                socket = SocketFactory.getInstence().GetSocket(SerialNumber);
                foreach (PhotoModel model in photos)
                {
                    command.Action = EnumOperate.DELETE.ToString();
                    command.Category = CommunicateCategory.IMAGE.ToString();
                    command.Params = new Dictionary<string, string>();
                    // Image and thumbnail ids and urls all go to the device in a single command
                    // per model.
                    command.Params.Add("imageUrl", model.imageurl);
                    command.Params.Add("imageId", model.id.ToString());
                    command.Params.Add("thumbnailId", model.thmbid.ToString());
                    command.Params.Add("thumbnailUrl", model.thmburl);
                    byte[] content = CoreSocket.GetBytes(JsonConvert.SerializeObject(command), socket, 2000, 2);
                    if (content != null && content.Length > 0)
                    {
                        resultStr = System.Text.Encoding.UTF8.GetString(content);
                        // Any reply containing "0000" is normalized to exactly "0000"; each reply
                        // overwrites the previous one, so the result is the last answered item's
                        // status.
                        if (resultStr.Contains("0000"))
                        {
                            resultStr = "0000";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                resultStr = "0011";
                LogMessager.WriteInfo("Delete video exception:" + ex.Message);
            }
            finally
            {
                SocketFactory.getInstence().CloseDisposeSocket(socket, SerialNumber);
            }
            return resultStr;
        }

        private static bool IsInsideFolder(String folder, String fileName)
        {
            // A trailing separator is added to the base so a sibling such as "C:\out2" cannot pass
            // a check against "C:\out".
            String baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String full = Path.GetFullPath(Path.Combine(folder, fileName));
            // Case-insensitive prefix test. For example, with folder "C:\out", name ".." resolves
            // to "C:\", which fails, while "a.jpg" resolves to "C:\out\a.jpg", which passes.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private void CoreSocket_FileRateEvent(long filebytes)
        {
            // Adds each byte count reported by CoreSocket; Export also calls this directly with
            // imagesize for skipped items so progress still advances.
            CurrSize += filebytes;
            // The ratio is rounded to two decimals before scaling, giving whole-percent steps: 256
            // of 1000 bytes gives 0.256, then 0.26, then 26. With TotalSize 0 the double division
            // yields NaN or infinity.
            Double rate = Math.Round(CurrSize / (double)TotalSize, 2) * 100;
            OnTransferProgressEvent(rate);
        }

        public override void StopQuery()
        {
            // Each socket is closed through the factory, disposed and cleared; with socketQuery
            // nulled, Query's finally finds nothing left to close.
            if (socketQuery != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketQuery, SerialNumber);
                socketQuery.Dispose();
                socketQuery = null;
            }

            if (socketGetThumbnail != null)
            {
                SocketFactory.getInstence().CloseDisposeSocket(socketGetThumbnail, SerialNumber);
                socketGetThumbnail.Dispose();
                socketGetThumbnail = null;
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
