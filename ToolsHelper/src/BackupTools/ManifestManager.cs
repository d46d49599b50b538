/*
 * Loads the file list of an iOS device backup and turns each raw record into a ManifestDataModel
 * grouped by domain. CreateInstence hands out a shared instance kept in the static _instence until
 * CleanData clears it, though the public constructors can also build separate instances. Callers
 * must set iosVersion and BackUpFolder before calling ReadManifestDataBase. For major version
 * below 10 the records come from mbdb.ReadMBDB; otherwise MbFileList must already hold them.
 * GetBackUpFileInfo then locates each record's file on disk, using a flat layout before version 10
 * and two-character subfolders from 10 on.
 */
using System;
using System.Collections.Generic;
using System.IO;

using log4net;

namespace ToolsHelper.BackupTools
{
    public class ManifestManager
    {
        public Version iosVersion;
        /// <summary>
        /// Returns the same instance on every call until CleanData resets _instence to null, after
        /// which a new empty one is created.
        /// </summary>
        public static ManifestManager CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new ManifestManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Flat list of every model built by the last ReadManifestDataBase, in record order,
        /// alongside the per-domain dictionary it returns.
        /// </summary>
        public List<ManifestDataModel> MbFileModelList = new List<ManifestDataModel>();

        public string BackUpFolder = "";
        /// <summary>
        /// Raw records to convert. ReadManifestDataBase fills this only when iosVersion.Major is
        /// below 10, so for later versions the caller must assign it.
        /// </summary>
        public List<MBFileRecord> MbFileList;

        public ManifestManager(string backupDir)
        {
            BackUpFolder = backupDir;
        }

        public ManifestManager()
        {
        }
        /// <summary>
        /// Empties and drops the list and clears the shared instance. This object's MbFileModelList
        /// is null afterwards, so a later ReadManifestDataBase on it that finds records fails when
        /// adding them.
        /// </summary>
        public void CleanData()
        {
            if (MbFileModelList != null)
            {
                MbFileModelList.Clear();
            }
            MbFileModelList = null;
            _instence = null;
        }
        /// <summary>
        /// 读取备份文件清单并按域名分组
        /// </summary>
        /// <returns>返回我们打开的备份文件清单</returns>
        public Dictionary<string, List<ManifestDataModel>> ReadManifestDataBase()
        {
            // Clearing first keeps results from an earlier read out of MbFileModelList.
            if (MbFileModelList != null && MbFileModelList.Count > 0)
            {
                MbFileModelList.Clear();
            }
            var domainFiles = new Dictionary<string, List<ManifestDataModel>>();
            // An empty or missing folder yields an empty dictionary and leaves MbFileList
            // untouched.
            if (!String.IsNullOrEmpty(BackUpFolder) && Directory.Exists(BackUpFolder))
            {
                // iosVersion must be set beforehand, since reading Major on a null Version throws.
                if (iosVersion.Major < 10)
                {
                    MbFileList = mbdb.ReadMBDB(BackUpFolder);
                }

                if (MbFileList != null && MbFileList.Count > 0)
                {
                    foreach (var record in MbFileList)
                    {
                        var fileRecord = new ManifestDataModel(record);
                        fileRecord.Filekey = record.key;
                        fileRecord.FilePath = record.Path;
                        fileRecord.FileDomain = record.Domain;
                        fileRecord.Data = record.data;
                        //获取备份文件信息
                        GetBackUpFileInfo(BackUpFolder, record.key, record.Path, fileRecord);
                        // The first record seen for a domain creates its list and later ones
                        // append, so each list keeps record order.
                        if (!domainFiles.ContainsKey(record.Domain))
                        {
                            var items = new List<ManifestDataModel>();
                            items.Add(fileRecord);
                            domainFiles.Add(record.Domain, items);
                        }
                        else
                        {
                            domainFiles[record.Domain].Add(fileRecord);
                        }
                        MbFileModelList.Add(fileRecord);
                    }
                }
            }
            return domainFiles;
        }
        #region private method



        /// <summary>
        /// 获取备份文件信息
        /// </summary>
        /// <param name="backUpFolder"></param>
        /// <param name="key"></param>
        /// <param name="path"></param>
        /// <param name="fileRecord"></param>
        private void GetBackUpFileInfo(string backUpFolder, string key, string path, ManifestDataModel fileRecord)
        {
            if (string.IsNullOrEmpty(backUpFolder))
            {
                return;
            }

            string backUpFilePath = "";
            // From version 10, files sit in a subfolder named by the key's first two characters,
            // e.g. key "3d0d7e..." maps to <folder>\3d\3d0d7e...; earlier versions keep them
            // directly under the folder. The key needs at least two characters for Substring.
            if (iosVersion.Major >= 10)
            {
                backUpFilePath = Path.Combine(Path.Combine(backUpFolder, key.Substring(0, 2)), key);
            }
            else
            {
                backUpFilePath = Path.Combine(backUpFolder, key);
            }

            // The expected path is recorded even when no file is there.
            fileRecord.FileBackUpPath = backUpFilePath;
            FileInfo fileInfo;

            if (System.IO.File.Exists(backUpFilePath))
            {
                // Takes the text after the last '/', so "Library/SMS/sms.db" gives "sms.db"; a
                // path with no '/' is used whole.
                string[] pathParts = path.Split('/');
                if (pathParts != null && pathParts.Length > 0)
                {
                    fileRecord.FileName = pathParts[pathParts.Length - 1];
                }
                // Failures reading size or time are swallowed, leaving FileSize 0 and EditTime
                // empty, yet the file is still marked present.
                try
                {
                    fileInfo = new FileInfo(backUpFilePath);
                    fileRecord.FileSize = fileInfo.Length;
                    // Stores the file's creation time, not its last write time, as text.
                    fileRecord.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception)
                {
                }
                fileRecord.IsFileExist = true;//文件存在
            }
            else
            {
                // For a missing file the backup folder's creation time is used as EditTime and
                // FileSize stays 0.
                fileInfo = new FileInfo(backUpFolder);
                fileRecord.EditTime = fileInfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                fileRecord.IsFileExist = false;//文件不存在
            }
        }
        #endregion
        private static ManifestManager _instence;
    }

    /// <summary>
    /// 文件对象数据Model
    /// </summary>
    public class ManifestDataModel
    {
        /// <summary>
        /// 使用缺省构造函数
        /// </summary>
        public ManifestDataModel()
        {
        }

        /// <summary>
        /// Keeps the raw record; the other properties stay at their defaults until
        /// ReadManifestDataBase and GetBackUpFileInfo fill them.
        /// </summary>
        public ManifestDataModel(MBFileRecord record)
        {
            MbFileRecord = record;
        }

        private string _filekey = "";
        /// <summary>
        /// 获取或设置文件哈希key
        /// </summary>
        public string Filekey
        {
            get { return _filekey; }
            set { _filekey = value; }
        }

        private string _fileName = "";
        /// <summary>
        /// 获取或设置文件名称
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _filePath = "";
        /// <summary>
        /// 获取或设置文件全路径
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        private string _fileBackUpPath = "";
        /// <summary>
        /// 获取或设置文件备份全路径
        /// </summary>
        public string FileBackUpPath
        {
            get { return _fileBackUpPath; }
            set { _fileBackUpPath = value; }
        }


        private bool _isFileExist;
        /// <summary>
        /// 获取或设置备份文件是否存在
        /// </summary>
        public bool IsFileExist
        {
            get { return _isFileExist; }
            set { _isFileExist = value; }
        }

        private long _fileSize;
        /// <summary>
        /// 获取或设置文件大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        private string _data = "";
        /// <summary>
        /// 获取或设置文件设置文件属性
        /// </summary>
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Unlike the other string fields this one has no default, so FileDomain is null until set.
        /// </summary>
        private string _fileDomain;
        /// <summary>
        /// 获取或设置文件所属域名
        /// </summary>
        public string FileDomain
        {
            get { return _fileDomain; }
            set { _fileDomain = value; }
        }

        private string _editTime = "";
        /// <summary>
        /// 获取或设置文件最后修改时间
        /// </summary>
        public string EditTime
        {
            get { return _editTime; }
            set { _editTime = value; }
        }

        /// <summary>
        /// 获取或设置解密文件的本地地址
        /// </summary>
        private string _decryptionPath = "";
        public string DecryptionPath
        {
            get { return _decryptionPath; }
            set { _decryptionPath = value; }
        }

        /// <summary>
        /// 获取或设置文件属性
        /// </summary>
        private MBFileRecord _mbFileRecord;
        public MBFileRecord MbFileRecord
        {
            get { return _mbFileRecord; }
            set { _mbFileRecord = value; }
        }

        private bool _isFile ;
        public bool IsFile
        {
            get { return _isFile; }
            set { _isFile = value; }
        }

        /// <summary>
        /// 获取或设置略缩文件路径
        /// </summary>
        private string _displayFilePath = "";
        public string DisplayFilePath
        {
            get { return _displayFilePath; }
            set { _displayFilePath = value; }
        }

        /// <summary>
        /// 获取或设置略缩文件名
        /// </summary>
        private string _displayFileName = "";
        public string DisplayFileName
        {
            get { return _displayFileName; }
            set { _displayFileName = value; }
        }
    }
}
