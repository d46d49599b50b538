/*
 * Runs a WPF install screen that gets a driver package, checks it, installs it, reports the
 * outcome and closes the application. InitInstallEnvironmental starts the flow on a background
 * thread. DownloadFileMethod then either copies a bundled driver.7z (driver name "local") or
 * downloads config.plist and a per-driver plist from the Url_Drvie resource, picks an entry by
 * "currency" or by OS key, and passes its Url to DownloadFileFromWeb. DownloadWebFile events
 * update the bound progress properties through the dispatcher, and its completion leads to an MD5
 * check, 7z extraction and installation, either with DPInst on an .inf folder or by running an
 * .exe in a compatibility mode. The shared _donwloadDict carries "localPath", "Url" and "Md5"
 * between these steps. Failures open a modal retry dialog on the UI thread, and Retry restarts the
 * download on a new thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO;
using DriverInstaller.Utilities;
using DriverInstall.DownLoad;
using DriverInstaller.Model;
using DriverInstaller.Driver;
using DriverInstaller.View.ViewControl;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Management;
using System.Security.Cryptography;

namespace DriverInstaller.ViewModel
{
    /// <summary>
    /// View-model for the installing screen. Besides its bound properties it holds download state
    /// shared between threads. _donwloadDict holds the chosen plist entry plus the "localPath" key
    /// added to it. LocalDriverPath holds the latest web download target. dowloadTool is non-null
    /// only while a web download has its events attached. Bound properties are also set from worker
    /// threads, while dialogs and shutdown go through Application.Current.Dispatcher.
    /// </summary>
    public class InstallingViewModel : ViewModelBase
    {
        /// <summary>
        /// 安装启动参数对象
        /// </summary>
        private InstallModel _installModel;

        /// <summary>
        /// 第三方操作系统驱动包地址
        /// </summary>
        private string LocalDriverPath = "";

        /// <summary>
        /// 从web端下载的参数信息
        /// </summary>
        private Dictionary<string, object> _donwloadDict = new Dictionary<string, object>();

        /// <summary>
        /// config.xml文件本地保存地址
        /// </summary>
        private string localXMLPath = "";

        /// <summary>
        /// 驱动压缩包解压目录地址
        /// </summary>
        private string decompressDirector = "";

        /// <summary>
        /// 视图对象
        /// </summary>
        public InstallingControl ViewControl;

        /// <summary>
        /// 下载广告图片定时器
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// 进度条宽度
        /// </summary>
        public double ProgressWidth;

        /// <summary>
        /// 广告地址列表
        /// </summary>
        private List<ADInfo> ADList;

        /// <summary>
        /// 当前广告图片路径索引
        /// </summary>
        private int currentAdPicIndex=0;
        
        /// <summary>
        /// 永资下文件下载地址对
        /// </summary>
        private Dictionary<string, string> UrlDics;

        /// <summary>
        /// web端下载工具
        /// </summary>
        private DownloadWebFile dowloadTool;

        /// <summary>
        /// 放置参数参数字典
        /// </summary>
        private Dictionary<string, string> _configDict=new Dictionary<string,string>();

        private string _progressMessageTx = "";
        /// <summary>
        /// 下载过程显示内容
        /// </summary>
        public string ProgressMessageTx
        {
            get
            {
                return _progressMessageTx;
            }
            set
            {
                _progressMessageTx = value;
                // The name string must match the property exactly for bindings to refresh. This
                // setter, like every setter below, raises the event on each assignment, even when
                // the value is unchanged.
                OnPropertyChanged("ProgressMessageTx");
            }
        }

        private string _downloadRatioTx = "0%";
        /// <summary>
        /// 显示下载的进度
        /// </summary>
        public string DownloadRatioTx
        {
            get
            {
                return _downloadRatioTx;
            }
            set
            {
                _downloadRatioTx = value;
                OnPropertyChanged("DownloadRatioTx");
            }
        }

        private string _downloadSpeedTx = "0 k/s";
        /// <summary>
        /// 显示下载速度的TextBox的数据
        /// </summary>
        public string DownloadSpeedTx
        {
            get
            {
                return _downloadSpeedTx;
            }
            set
            {
                _downloadSpeedTx = value;
                OnPropertyChanged("DownloadSpeedTx");
            }
        }

        private string _downloadCompletedTx = "";
        /// <summary>
        /// 显示下载完成状态的TextBox的数据
        /// </summary>
        public string DownloadCompletedTx
        {
            get
            {
                return _downloadCompletedTx;
            }
            set
            {
                _downloadCompletedTx = value;
                OnPropertyChanged("DownloadCompletedTx");
            }
        }

        private double _downLoadCompletedWidth = 0.0d;
        /// <summary>
        /// 下载进度条的变化宽度
        /// </summary>
        public double DownLoadCompletedWidth
        {
            get
            {
                return _downLoadCompletedWidth;
            }
            set
            {
                _downLoadCompletedWidth = value;
                OnPropertyChanged("DownLoadCompletedWidth");
            }
        }

        private string _messageTitle = "";
        /// <summary>
        /// 主窗口标题文本
        /// </summary>
        public string MessageTitle
        {
            get
            {
                return _messageTitle;
            }
            set
            {
                _messageTitle = value;
                OnPropertyChanged("MessageTitle");
            }
        }

        /// <summary>
        /// Shown until a timer tick replaces it with an entry from ADList. AdClick compares ads
        /// against whatever path is current.
        /// </summary>
        private string _aDPictruePath = "/Resource/Image/InstallingControl/default.jpg";
        /// <summary>
        /// 广告图片Url
        /// </summary>
        public string ADPictruePath
        {
            get
            {
                return _aDPictruePath;
            }
            set
            {
                _aDPictruePath = value;
                OnPropertyChanged("ADPictruePath");
            }
        }

        private Visibility _installVisual = Visibility.Collapsed;
        /// <summary>
        /// 驱动安装动画
        /// </summary>
        public Visibility InstallVisual
        {
            get
            {
                return _installVisual;
            }
            set
            {
                _installVisual = value;
                OnPropertyChanged("InstallVisual");
            }
        }

        private Visibility _adPictrueVisual = Visibility.Collapsed;
        /// <summary>
        /// 广告Gif动画是否可见
        /// </summary>
        public Visibility AdPictrueVisual
        {
            get
            {
                return _adPictrueVisual;
            }
            set
            {
                _adPictrueVisual = value;
                OnPropertyChanged("AdPictrueVisual");
            }
        }

        private Visibility _installPictrueVisual = Visibility.Collapsed;
        /// <summary>
        /// 驱动安装状态动画是否可见
        /// </summary>
        public Visibility InstallPictrueVisual
        {
            get
            {
                return _installPictrueVisual;
            }
            set
            {
                _installPictrueVisual = value;
                OnPropertyChanged("InstallPictrueVisual");
            }
        }

        /// <summary>
        /// Made visible by GetDownloadedValue once the bar is wider than 20 units. This class never
        /// collapses it again.
        /// </summary>
        private Visibility _percentVisible = Visibility.Collapsed;
        /// <summary>
        /// 指定进度条的百分比数字是否可见
        /// </summary>
        public Visibility PercentVisible
        {
            get
            {
                return _percentVisible;
            }
            set
            {
                _percentVisible = value;
                OnPropertyChanged("PercentVisible");
            }
        }

        private Visibility _dlDetailVisible = Visibility.Collapsed;
        /// <summary>
        /// 进度条部分是否可见
        /// </summary>
        public Visibility DlDetailVisible
        {
            get
            {
                return _dlDetailVisible;
            }
            set
            {
                _dlDetailVisible = value;
                OnPropertyChanged("DlDetailVisible");
            }
        }

        private Visibility _dlTipsVisible = Visibility.Collapsed;
        /// <summary>
        /// 解释文字部分是否可见
        /// </summary>
        public Visibility DlTipsVisible
        {
            get
            {
                return _dlTipsVisible;
            }
            set
            {
                _dlTipsVisible = value;
                OnPropertyChanged("DlTipsVisible");
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="installModel"></param>
        public InstallingViewModel(InstallModel installModel)
        {
            // Only stores the model; nothing is downloaded until InitInstallEnvironmental is
            // called. The model's DriverName drives both the plist choice and the bundled-package
            // branch.
            this._installModel = installModel;
        }

        /// <summary>
        /// 获取需要下载的驱动名称
        /// </summary>
        /// <param name="configPath">配置文件路径</param>
        private string GetDownloadFileName(string configPath)
        {
            // With no driver name the plist is not read at all, and the generic package name at
            // the end is returned.
            if (!string.IsNullOrEmpty(_installModel.DriverName))
            {
                object readValue = null;

                try
                {
                    // A read failure is only logged. readValue stays null, fails the type test
                    // below and leads to the fallback name.
                    readValue = ToolsHelper.Plist.PListReadWrite.readPlist(configPath); 
                }
                catch (Exception exc)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Read config.plist exception:" + exc.Message);
                }

                if (readValue is Dictionary<string, object>)
                {
                    string fileName = "";
                    Dictionary<string, object> valueDict = readValue as Dictionary<string, object>;
                    if (valueDict.ContainsKey("configNames"))
                    {
                        List<object> namesList = valueDict["configNames"] as List<object>;

                        if (namesList != null && namesList.Count > 0)
                        {
                            string oneValue = "";

                            foreach (object oneObj in namesList)
                            {
                                oneValue = oneObj.ToString().ToLower();
                                // The list entry is lowercased but DriverName is compared as it
                                // is, so a match needs DriverName in lower case. For example,
                                // entry "Abc" matches DriverName "abc" and yields "Abc.plist",
                                // while DriverName "Abc" matches nothing.
                                if (oneValue == _installModel.DriverName)
                                {
                                    fileName = oneObj.ToString() + ".plist";
                                    break;
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        return fileName;
                    }
                }
            }

            // Fallback for an empty name, an unreadable or differently shaped plist, a missing or
            // empty configNames list, or no matching entry.
            return "currency.plist";
        }

        /// <summary>
        /// 显示下载视图
        /// </summary>
        public void ShowDownloadElement()
        {
            // Resets every progress text and the bar width, so a retried download starts again
            // from zero.
            ProgressMessageTx = "";
            DownloadRatioTx = "0%";
            DownloadSpeedTx = "0 k/s";
            DownloadCompletedTx = "";
            DownLoadCompletedWidth = 0d;

            // Swaps the install animation for the ad picture during the download.
            AdPictrueVisual = Visibility.Visible;
            InstallPictrueVisual = Visibility.Collapsed;

            MessageTitle = LanguageResManager.GetResourceValue("Msg_Downloading");
        }

        /// <summary>
        /// 如果选择了镜像安装方式，则检查临时文件夹，如果没有则从web服务器上下载文件
        /// </summary>
        private void DownloadFileMethod()
        {
            // Without a running application there is no dispatcher for dialogs or progress
            // updates, so nothing starts.
            if (Application.Current == null) return;

            ShowDownloadElement();    //显示安装程序准备视图

            // The work runs on its own thread because downloads, Dispatcher.Invoke dialogs and
            // installation all block. A retry calls DownloadFileMethod again, which starts a fresh
            // thread while the current one runs to its end.
            Thread newInstallDriverThread = new Thread(new ThreadStart(() =>
            {
                bool bDownloadFileFromWeb = true;
                #region linux只需要我们自带的驱动，值为local

                // The "local" name uses the driver.7z shipped beside the executable instead of the
                // web. If that file cannot be prepared, the name is changed to "currency" and the
                // web path below runs.
                if (_installModel.DriverName == "local")
                {
                    //local driver
                    string destTempPath = DeviceVIDIniManager.GetTempPath();
                    string destFilePath = Path.Combine(destTempPath, "driver.7z");
                    // The delete has to succeed first, because File.Copy without an overwrite flag
                    // fails when the destination already exists. When it fails, TryDeleteFile has
                    // already shown an error and started shutdown.
                    if (TryDeleteFile(destFilePath))
                    {
                        string localFilePath = CommonTools.GetStartupPath();
                        string localDriverPath = Path.Combine(localFilePath, "driver.7z");
                        if (File.Exists(localDriverPath))
                        {
                            File.Copy(localDriverPath, destFilePath);
                        }

                        // Checked again because the copy is skipped when the startup folder has no
                        // driver.7z.
                        if (File.Exists(destFilePath))
                        {
                            // PrepareInstallDriver reads the archive path from "localPath". No MD5
                            // check is made on this branch.
                            if (_donwloadDict.ContainsKey("localPath"))
                            {
                                _donwloadDict["localPath"] = destFilePath;
                            }
                            else
                            {
                                _donwloadDict.Add("localPath", destFilePath);
                            }
                            PrepareInstallDriver();
                            // The bar is filled only after PrepareInstallDriver returns, that is,
                            // after extraction and the install attempt.
                            GetDownloadedValue(100);
                            bDownloadFileFromWeb = false;
                        }
                    }

                    if (bDownloadFileFromWeb)
                    {
                        _installModel.DriverName = "currency";
                    }
                }

                #endregion

                if (bDownloadFileFromWeb)
                {
                    string tempPath = DeviceVIDIniManager.GetTempPath();
                    string localPath = Path.Combine(tempPath, "config.plist");
                    // A failed delete has already started shutdown inside TryDeleteFile, so this
                    // thread just ends.
                    if (!TryDeleteFile(localPath))
                    {
                        return;
                    }

                    //从网络下载config.plist配置文件
                    string webPath = Path.Combine(LanguageResManager.GetResourceValue("Url_Drvie"), "config.plist");

                    DownloadWebFile webTool = new DownloadWebFile();

                    // Two files come down before the package itself: config.plist maps driver
                    // names to plist names, and that plist then holds the package entries.
                    if (webTool.DownlodToPC(localPath, webPath))
                    {
                        // GetDownloadFileName turns the downloaded config into a plist name, for
                        // example "currency.plist".
                        string fileName = GetDownloadFileName(localPath);

                        #region 下载驱动文件

                        string driverPath = Path.Combine(tempPath, fileName);
                        string webDriverPath = Path.Combine(LanguageResManager.GetResourceValue("Url_Drvie"), fileName);

                        // Removes a leftover file from an earlier run before downloading to the
                        // same name.
                        TryDeleteFile(driverPath);

                        if (webTool.DownlodToPC(driverPath, webDriverPath))
                        {
                            object readValue = null;

                            try
                            {
                                readValue = ToolsHelper.Plist.PListReadWrite.readPlist(driverPath); 
                            }
                            catch (Exception exc)
                            {
                                ToolsHelper.SysLog.LogMessager.WriteInfo("Read config.plist exception:" + exc.Message);
                            }

                            if (readValue is Dictionary<string, object>)
                            {
                                Dictionary<string, object> valueDict = readValue as Dictionary<string, object>;
                                // A "currency" key wins over any OS-specific key. Otherwise the
                                // key comes from GetSystemVersionKeyName, which gives "win7_64" on
                                // any 64-bit version above 6.0. If neither key exists,
                                // _donwloadDict keeps its previous contents.
                                if (valueDict.ContainsKey("currency"))
                                {
                                    _donwloadDict = valueDict["currency"] as Dictionary<string, object>;
                                }
                                else
                                {
                                    string keyName = GetSystemVersionKeyName();
                                    if (valueDict.ContainsKey(keyName))
                                    {
                                        _donwloadDict = valueDict[keyName] as Dictionary<string, object>;
                                    }
                                }

                                // Hides the tip text and shows the progress bar section before the
                                // package download starts.
                                DlTipsVisible = Visibility.Collapsed;
                                DlDetailVisible = Visibility.Visible;

                                if (_donwloadDict.ContainsKey("Url"))
                                {
                                    // The rest of the flow continues from DownloadWebFile's
                                    // completion callback, DownLoadPackCompleted.
                                    DownloadFileFromWeb(_donwloadDict["Url"].ToString(), false);
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Not found download driver file.");
                                }
                            }
                        }
                        else
                        {
                            // The driver plist could not be downloaded. Retry restarts from
                            // config.plist; Cancel reports failure and shuts down.
                            if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Download_Interrupted")))
                            {
                                DownloadFileMethod();
                            }
                            else
                            {
                                SendInstallResultToView(false);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // Same prompt when config.plist itself fails to download.
                        if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Download_Interrupted")))
                        {
                            DownloadFileMethod();
                        }
                        else
                        {
                            SendInstallResultToView(false);
                        }
                    }
                }
            }));

            newInstallDriverThread.Name = "DownloadThread";
            newInstallDriverThread.Start();
        }

        /// <summary>
        /// Maps the running Windows version to a key in the driver plist. Versions 5.1 and 5.0 give
        /// "xp_32" whatever the bitness, and 6.0 gives "vista_64" or "vista_32". Every other
        /// version, 6.1 and later included, gives "win7_64" or "win7_32". For example, version 6.1
        /// on a 64-bit OS yields "win7_64".
        /// </summary>
        private string GetSystemVersionKeyName()
        {
            string keyName = "";

            Version osVersion = Environment.OSVersion.Version;

            if (osVersion.Major == 5 && osVersion.Minor == 1)
            {
                keyName = "xp_32";
            }
            else if (osVersion.Major == 6 && osVersion.Minor == 0)
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    keyName = "vista_64";
                }
                else
                {
                    keyName = "vista_32";
                }
            }
            else if (osVersion.Major == 5 && osVersion.Minor == 0)
            {
                keyName = "xp_32";
            }
            else
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    keyName = "win7_64";
                }
                else
                {
                    keyName = "win7_32";
                }
            }

            return keyName;
        }

        /// <summary>
        /// 从web服务器下载文件保存到临时目录
        /// </summary>
        /// <param name="url">文件地址</param>
        /// <param name="fixeURL">是否是固定的地址，如果不是需要加headers</param>
        private void DownloadFileFromWeb(string url, bool fixeURL)
        {
            // An empty url does nothing at all: no callback and no prompt, so the calling thread
            // simply ends.
            if (!string.IsNullOrEmpty(url))
            {
                // Each download gets a new tool. Its four events feed the progress callbacks, and
                // DownLoadPackCompleted detaches them and clears this field.
                dowloadTool = new DownloadWebFile();
                dowloadTool.progressCompleted += new DownloadWebFile.ProgressCompleted(this.DownLoadPackCompleted);
                dowloadTool.progressRate += new DownloadWebFile.ProgressRate(this.GetDownloadRate);
                dowloadTool.progressValue += new DownloadWebFile.ProgressValue(this.GetDownloadedValue);
                dowloadTool.progressMessage += new DownloadWebFile.ProgressMessage(this.GetDownloadMessage);

                if (Application.Current == null) return;
                // Invoke blocks until the UI thread has set the message.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Downloading");
                    }));

                // The timestamp goes down to ten-thousandths of a second, so each attempt normally
                // writes to a new file name.
                string tempName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + "_usbdriver.7z";
                string tempPath = DeviceVIDIniManager.GetTempPath();
                // Kept in a field because CheckMd5CryptoMatch deletes by this path.
                LocalDriverPath = Path.Combine(tempPath, tempName);

                if (!TryDeleteFile(LocalDriverPath)) return;

                try
                {
                    // Replaces any "localPath" left by the bundled-package branch, so the MD5
                    // check and the extraction read this download.
                    if (_donwloadDict.ContainsKey("localPath"))
                    {
                        _donwloadDict["localPath"] = LocalDriverPath;
                    }
                    else
                    {
                        _donwloadDict.Add("localPath", LocalDriverPath);
                    }

                    // A request that fails before any reply gives no completion callback, which
                    // would clear dowloadTool; it is handled as an interrupted download.
                    DownloadWebFile tool = dowloadTool;
                    if (!tool.DownlodToPC(LocalDriverPath, url) && dowloadTool == tool)
                    {
                        // Called directly with downloadSuccess false. This detaches the tool's
                        // handlers and offers the retry prompt.
                        DownLoadPackCompleted(false, false, LocalDriverPath);
                    }
                }
                catch
                {
                    // An exception from the download offers the retry prompt, and Retry restarts
                    // the whole flow.
                    if(OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Download_Interrupted")))
                    {
                        DownloadFileMethod();
                    }
                }
            }
        }

        /// <summary>
        /// 下载完成后准备装载驱动代码
        /// </summary>
        /// <param name="checkedWebFileSuccess"></param>
        /// <param name="downloadSuccess"></param>
        /// <param name="filepath"></param>
        void DownLoadPackCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath)
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method. After this, the tool's events no longer reach this view-model.
            dowloadTool.progressCompleted -= new DownloadWebFile.ProgressCompleted(this.DownLoadPackCompleted);
            dowloadTool.progressRate -= new DownloadWebFile.ProgressRate(this.GetDownloadRate);
            dowloadTool.progressValue -= new DownloadWebFile.ProgressValue(this.GetDownloadedValue);
            dowloadTool.progressMessage -= new DownloadWebFile.ProgressMessage(this.GetDownloadMessage);
            // The identity check in DownloadFileFromWeb depends on this field being cleared, so
            // the same failure is not handled twice.
            dowloadTool = null;
            GC.Collect();

            // checkedWebFileSuccess is not read; only downloadSuccess decides which path is taken.
            if (downloadSuccess)
            {
                // With isDelNoMatch false the check returns only 1 (match) or -3 (mismatch), so
                // any result other than 1 offers a fresh download.
                int matchResult = CheckMd5CryptoMatch(false);
                if (matchResult == 1)
                {
                    PrepareInstallDriver();
                }
                else
                {
                    if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_MD5_NotMached")))
                    {
                        DownloadFileMethod();
                    }
                    else
                    {
                        SendInstallResultToView(false);
                    }
                }
            }
            else
            {
                if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Download_Interrupted")))
                {
                    DownloadFileMethod();
                }
                else
                {
                    SendInstallResultToView(false);
                }
            }
        }

        /// <summary>
        /// 获取下载速度的回调方法
        /// </summary>
        /// <param name="rate"></param>
        void GetDownloadRate(long rate)
        {
            if (Application.Current == null) return;
            // The UI update is marshalled through Dispatcher.Invoke, which blocks the reporting
            // thread until it is applied.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DownloadSpeedTx = RateConvert(rate);
            }));
        }

        /// <summary>
        /// 获取下载进度的回调方法
        /// </summary>
        /// <param name="value"></param>
        void GetDownloadedValue(double value)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Scales the 0–100 value to the bar's width. With ProgressWidth 400, a value of 25
                // gives a width of 100.
                DownLoadCompletedWidth = value * ProgressWidth / 100;

                // The percentage text appears once the bar is wider than 20 units, for example
                // above 5% on a bar 400 wide.
                if (DownLoadCompletedWidth > 20 && PercentVisible == Visibility.Collapsed)
                {
                    PercentVisible = Visibility.Visible;
                }

                DownloadRatioTx = string.Format("{0:F2}", value) + "%";
                // The later assignment is the one left bound, so the text shows the truncated
                // integer: 57.9 displays as "57%".
                DownloadRatioTx = ((int)value) + "%";
            }));
        }

        /// <summary>
        /// 获取下载过程文本显示的回调方法
        /// </summary>
        /// <param name="value"></param>
        void GetDownloadMessage(string value)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DownloadCompletedTx = value;
            }));
        }

        /// <summary>
        /// 转换下载速度
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        private string RateConvert(long rate)
        {
            // Picks the largest 1024-based unit the rate reaches. For example, 1,572,864 bytes
            // gives "1.50" with the Capacity_Mbs text, and 5,000 gives 4.88 KB, shown without
            // decimals as "5".
            if (rate >= 1073741824)   //Gb/s
            {
                double gb = Convert.ToDouble(rate) / Convert.ToDouble(1073741824);
                return gb.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_Gbs");
            }
            else if (rate >= 1048576) //Mb/s
            {
                double mb = Convert.ToDouble(rate) / Convert.ToDouble(1048576);
                return mb.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_Mbs");
            }
            else if (rate >= 1024) //Kb/s
            {
                double kb = Convert.ToDouble(rate) / Convert.ToDouble(1024);
                return kb.ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_Kbs");
            }
            else
            { 
                // Below 1024 the raw byte count is shown with its unit text.
                return Convert.ToDouble(rate).ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_bs");
            }
        }

        /// <summary>
        /// 图片播放事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Any exception from a tick is swallowed, so the handler returns normally.
            try
            {
                if (ADList != null && ADList.Count() > 0)
                {
                    // Advances before showing and wraps to 0. With three ads the index goes 1, 2,
                    // 0, 1, so the first tick shows the second ad.
                    currentAdPicIndex = currentAdPicIndex + 1;
                    if (currentAdPicIndex == ADList.Count()) currentAdPicIndex = 0;
                    ADPictruePath = ADList[currentAdPicIndex].ADPictruePath;
                }
            }
            catch { }
        }

        /// <summary>
        /// 开始安装驱动程序
        /// </summary>
        public void InitInstallEnvironmental()
        {
            // This thread only launches DownloadFileMethod, which starts its own download thread,
            // so this method returns at once.
            Thread newInstallDriverThread = new Thread(new ThreadStart(() =>
            {
                #region 获取网络上的驱动信息

                DownloadFileMethod();

                #endregion
            }));

            newInstallDriverThread.Name = "installDriverThread";
            newInstallDriverThread.Start();
        }

        /// <summary>
        /// MD5加密对比
        /// </summary>
        private int CheckMd5CryptoMatch(bool isDelNoMatch)
        {
            // Result codes: 1 when the file's MD5 equals the plist's "Md5". Otherwise 0 after
            // deleting, -2 if that delete threw, or -3 when deletion was not requested.
            int result = 0;

            bool matched = false;

            //获取本地文件路径
            string localPath = "";
            // The file checked is the one under "localPath", which DownloadFileFromWeb sets to
            // LocalDriverPath.
            if (_donwloadDict.ContainsKey("localPath"))
            {
                localPath = _donwloadDict["localPath"] != null ? _donwloadDict["localPath"].ToString() : "";
            }

            // A missing file, an empty computed hash, or a missing or empty "Md5" entry all leave
            // matched false.
            if (File.Exists(localPath))
            {
                //获取当前下载文件的MD5值
                string currentMd5 = GetFileMd5Crypto(localPath);

                if (!string.IsNullOrEmpty(currentMd5))
                {
                    //获取服务器配置文件中的MD5加密值
                    string nativeMd5 = "";
                    if (_donwloadDict.ContainsKey("Md5"))
                    {
                        nativeMd5 = _donwloadDict["Md5"] != null ? _donwloadDict["Md5"].ToString() : "";
                    }
                    
                    // The comparison ignores case and surrounding spaces, so an uppercase computed
                    // hash still equals a lowercase value in the plist.
                    if (!string.IsNullOrEmpty(nativeMd5))
                    {
                        //对比Md5值 
                        if (currentMd5.ToLower().Trim() == nativeMd5.ToLower().Trim())
                        {
                            matched = true;
                        }
                        else
                        {
                            matched = false;
                        }
                    }
                }
            }

            if (!matched)
            {
                if (isDelNoMatch)
                {
                    try
                    {
                        //删除文件
                        File.Delete(LocalDriverPath);
                        result = 0;
                    }
                    catch (Exception exc)
                    {
                        result = -2;
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Delete driver file exception:" + exc.Message);
                    }
                }
                else
                {
                    result = -3;
                }
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// 准备安装驱动程序
        /// </summary>
        private void PrepareInstallDriver()
        {
            //获取本地文件路径
            string localPath = "";
            // The archive path comes from "localPath", set either by the bundled-package branch or
            // by DownloadFileFromWeb.
            if (_donwloadDict.ContainsKey("localPath"))
            {
                localPath = _donwloadDict["localPath"] != null ? _donwloadDict["localPath"].ToString() : "";
            }
            
            // DecompressDriverFiles returns null after its own prompts when extraction fails, is
            // cancelled or restarts the download.
            List<string> files = DecompressDriverFiles(localPath);
            
            if (files != null && files.Count() > 0)
                InstallDriverFile(files); //开始安装驱动
            else
                ToolsHelper.SysLog.LogMessager.WriteInfo("Decompress Driver Failed, Path:" + LocalDriverPath);
        }

        /// <summary>
        /// 把安装路径返回给用户
        /// </summary>
        /// <param name="driverPaths">安装程序路径</param>
        private void InstallDriverFile(List<string> driverPaths)
        {
            // Switches the screen from the download view to the install animation. This runs on
            // the calling worker thread.
            MessageTitle = LanguageResManager.GetResourceValue("driver_installing");
            DlTipsVisible = Visibility.Collapsed;
            DlDetailVisible = Visibility.Collapsed;
            AdPictrueVisual = Visibility.Collapsed;
            InstallPictrueVisual = Visibility.Visible;

            bool isInfSuccess = true;

            string installDirectory = "";

            //处理inf文件
            string driverInfFilePath = driverPaths.Find(d => d.EndsWith(".inf")||d.EndsWith(".INF"));
            // Only ".inf" and ".INF" endings count. Find takes the first one in the order
            // RecursiveGetFiles built, which lists a folder's files before those of its
            // subfolders.
            if (string.IsNullOrEmpty(driverInfFilePath))
            {
                isInfSuccess = false;
            }
            else
            {
                // DPInst is copied into, and run against, the folder that holds that .inf.
                installDirectory = Path.GetDirectoryName(driverInfFilePath);
            }

            if (isInfSuccess)
            {
                string targetPath = "";
                // PreparingInstallInfFile gives back an empty targetPath when the copy failed or
                // DPInst is missing.
                PreparingInstallInfFile(out targetPath, installDirectory);
                if (!string.IsNullOrEmpty(targetPath) && File.Exists(targetPath))
                {
                    // Success is reported after the DPInst command call returns, and the report
                    // also shuts the application down.
                    DriverService.CMDInstallDriver(installDirectory);
                    SendInstallResultToView(true);
                }
            }
            else
            {
                // With no .inf, the first file ending in lowercase ".exe" is treated as the
                // installer.
                string driverFilePath = driverPaths.Find(d => d.EndsWith(".exe"));
                if (!string.IsNullOrEmpty(driverFilePath) && System.IO.File.Exists(driverFilePath))
                {
                    // The installer is launched only after its compatibility-mode registry entry
                    // has been written.
                    if (SetProgramCompatibilityMode(driverFilePath))
                    {
                        DriverService.InstallSamsungDriver(driverFilePath);
                        SendInstallResultToView(true);
                        return;
                    }
                }
                else
                {
                    // No installer was found. Retry extracts the same archive again into a new
                    // folder.
                    if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Extract_Failed")))
                    {
                        PrepareInstallDriver();
                    }
                    return;
                }
            }

            // Reached only when an .exe exists but the compatibility setting failed. The user may
            // then retry the extraction.
            if (!isInfSuccess)
            {
                if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Extract_Failed")))
                {
                    PrepareInstallDriver();
                }
            }
        }

        /// <summary>
        /// 设置程序为VISTARTM的兼容模式
        /// </summary>
        /// <param name="programPath"></param>
        /// <returns></returns>
        private bool SetProgramCompatibilityMode(string programPath)
        {
            //HKCU
            //\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers
            bool isSuccess = false;

            // Under this HKCU key Windows reads values named by an executable's full path and
            // applies the listed compatibility layers when that program starts.
            string regSubKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
            Register newRegister = new Register(regSubKey, RegDomain.CurrentUser);

            try
            {
                // The value name is the program path and the data is the layer string. The result
                // is whatever WriteRegeditKey reports, or false if it throws.
                isSuccess = newRegister.WriteRegeditKey(programPath, "~ VISTARTM");
            }
            catch (Exception exc)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Set Register Compatibility Mode Exception:" + exc.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// 为安装INF文件做准备
        /// </summary>
        /// <param name="targetPath"></param>
        private void PreparingInstallInfFile(out string targetPath, string driversPath)
        {
            //原始文件地址
            string nativePath = System.Windows.Forms.Application.StartupPath;
            string nativeFile = "";

            string fileName = "";
            // The DPInst variant follows OS bitness, so a 64-bit system copies DPInst_x64.exe from
            // the startup folder.
            if (Environment.Is64BitOperatingSystem)
            {
                fileName = "DPInst_x64.exe";
            }
            else
            {
                fileName = "DPInst32.exe";
            }

            nativeFile = Path.Combine(nativePath, fileName);
            targetPath = Path.Combine(driversPath, fileName);

            // Any existing copy is removed first, because File.Copy without overwrite fails if the
            // target exists.
            if (File.Exists(targetPath))
            {
                TryDeleteFile(targetPath);
            }

            if (File.Exists(nativeFile))
            {
                try
                {
                    File.Copy(nativeFile, targetPath);
                }
                catch (Exception exc)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Copy dpinst.exe failed. " + exc.Message);
                    // An empty targetPath tells InstallDriverFile not to run the install.
                    targetPath = "";
                }
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Dpinst install program not exist.");
                targetPath = "";
            }
        }

        /// <summary>
        /// 把安装结果返回给视图
        /// </summary>
        /// <param name="isSuccess"></param>
        private void SendInstallResultToView(bool isSuccess)
        {
            // The result goes to the sender window known to the main window's view-model. Without
            // that view-model nothing is sent and the application keeps running.
            MainViewManager mainViewMgr = MainViewManager.getInstance();

            MainWindowViewModel mainWindowVM = mainViewMgr.MainWindowVM;

            if (mainWindowVM == null) return;

            if (isSuccess)
            {
                ContactWithSender.SendMessage("", mainWindowVM.SenderWindowIntper, "install_success");
            }
            else
            {
                ContactWithSender.SendMessage("", mainWindowVM.SenderWindowIntper, "install_failed");
            }

            if (Application.Current == null) return;
            // Shutdown is marshalled to the UI thread through the dispatcher.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Application.Current.Shutdown();
            }));
        }

        /// <summary>
        /// 解析服务器端XML文件
        /// </summary>
        /// <param name="filePath"></param>
        private bool ParseWebXml(string filepath)
        {
            // Reads an XML whose root has Ad/pic entries (Url, Des, Replace) and Packs groups
            // tagged by a visitor attribute; each group holds Pack entries with a packer
            // attribute, Md5 and Url. It refills ADList and UrlDics. It returns true once a Packs
            // group for this bitness has any Pack, even when no entry matched.
            if (System.IO.File.Exists(filepath))
            {
                //获取XML文档对象
                XDocument xdoc = null;
                try
                {
                    // A load or parse error is handled like a missing file and returns false.
                    xdoc = XDocument.Load(filepath);
                }
                catch (Exception)
                {
                    xdoc = null;
                }

                if (xdoc == null)
                {
                    return false;
                }

                //获取广告链接地址
                if (ADList == null)
                {
                    ADList = new List<ADInfo>();
                }
                else
                {
                    ADList.Clear();
                }

                int i = 0;
                foreach (XElement picElement in xdoc.Root.Element("Ad").Elements("pic"))
                {
                    // ADID counts from 1 in document order.
                    i++;
                    string url = picElement.Element("Url") != null ? picElement.Element("Url").Value.Trim() : "";
                    string product = picElement.Element("Des") != null ? picElement.Element("Des").Value.Trim() : "";
                    // Only the text "true", in any case, sets IsReplace. Anything else, a missing
                    // element included, leaves it false.
                    string isReplace = picElement.Element("Replace") != null ? picElement.Element("Replace").Value.Trim() : "";

                    // The Des text is stored as the product URL that AdClick later opens.
                    ADInfo adInfo = new ADInfo() { ADID = i, ADPictrueUrl= url, ADProductUrl= product };
                    if (!string.IsNullOrEmpty(isReplace) && isReplace.ToLower() == "true")
                    {
                        adInfo.IsReplace = true;
                    }
                    else
                    {
                        adInfo.IsReplace = false;
                    }

                    ADList.Add(adInfo);
                }

                string visitor = "";
                // The visitor value, "64systembit" or "32systembit", is matched against each Packs
                // element's trimmed visitor attribute.
                if (Win32Api.Is64Bit())
                {
                    visitor = "64systembit";
                }
                else
                {
                    visitor = "32systembit";
                }

                IEnumerable<XElement> packNodes = xdoc.Root.Elements("Packs").Where(e => e.Attribute("visitor").Value.Trim() == visitor);
                if (packNodes != null && packNodes.Count() > 0)
                {
                    // Only the first Packs group for this bitness is used.
                    IEnumerable<XElement> urlNodes = packNodes.First().Elements("Pack");
                    if (urlNodes != null && urlNodes.Count() > 0)
                    {
                        if (UrlDics == null)
                        {
                            UrlDics = new Dictionary<string, string>();
                        }
                        else
                        {
                            UrlDics.Clear();
                        }

                        foreach (XElement oneElement in urlNodes)
                        {
                            string oneDriverName = oneElement.Attribute("packer").Value;
                            string md5Value = oneElement.Element("Md5").Value.Trim();
                            string urlValue = oneElement.Element("Url").Value.Trim();
                            // Names compare case-insensitively. The first match with both Url and
                            // Md5 is stored as Md5 → Url and the scan stops, so this loop adds at
                            // most one pair.
                            if (!string.IsNullOrEmpty(oneDriverName) && oneDriverName.ToLower() == _installModel.DriverName.ToLower())
                            {
                                if (!string.IsNullOrEmpty(urlValue) 
                                    && !string.IsNullOrEmpty(md5Value))
                                {
                                    UrlDics.Add(md5Value, urlValue);
                                    break;
                                }
                            }
                        }

                        if (UrlDics.Count == 0)
                        {
                            // With no usable match, a Pack whose packer is exactly
                            // "google_currency" supplies the pair, with its values untrimmed.
                            var v = urlNodes.Where(d => d.Attribute("packer").Value == "google_currency");
                            if (v.Count() > 0)
                            {
                                XElement ele = v.First();
                                UrlDics.Add(ele.Element("Md5").Value, ele.Element("Url").Value);
                            }
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// get file md5 value
        /// </summary>
        /// <param name="path">File Path</param>
        /// <returns></returns>
        private string GetFileMd5Crypto(string path)
        {
            if(File.Exists(path))
            {
                // The file is streamed through the hash in 8192-byte reads rather than loaded
                // whole.
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
                md5.ComputeHash(fileStream);
                fileStream.Close();
                
                byte[] bytes = md5.Hash;

                StringBuilder sb = new StringBuilder();

                foreach (byte b in bytes)
                {
                    // Each byte becomes two uppercase hex digits, so 10 gives "0A" and the 16-byte
                    // hash gives a 32-character string.
                    sb.Append(string.Format("{0:X2}", b));
                }

                return sb.ToString();
            }
            else
            {
                // An empty string marks a missing file, and CheckMd5CryptoMatch treats it as a
                // mismatch.
                return "";
            }
        }

        /// <summary>
        /// 解压缩驱动压缩包
        /// </summary>
        /// <param name="driverPack">压缩包文件路径</param>
        private List<string> DecompressDriverFiles(string filepath)
        {
            // Cleared first, so a call that fails does not leave an earlier extraction folder in
            // the field.
            decompressDirector = "";

            if (File.Exists(filepath))
            {
                decompressDirector = DeviceVIDIniManager.GetTempPath();


                // Each extraction gets a timestamped folder under the temp path, named as the
                // timestamp followed by "_Driver".
                string tempName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + "_Driver";
                decompressDirector = Path.Combine(decompressDirector, tempName);

                if (Directory.Exists(decompressDirector))
                {
                    try
                    {
                        Directory.Delete(decompressDirector, true);
                    }
                    catch (Exception)
                    {
                        // If an older folder of that name cannot be deleted, a second timestamped
                        // name starting with "-" is nested inside it, not placed beside it.
                        tempName = "-" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + "_Driver";
                        decompressDirector = Path.Combine(decompressDirector, tempName);
                    }
                }

                if (!Directory.Exists(decompressDirector))
                {
                    Directory.CreateDirectory(decompressDirector);
                }

                MessageTitle = LanguageResManager.GetResourceValue("Msg_Extracting");

                List<string> eFilelist = null;

                try
                {
                    // Extraction and file listing share one try, and any exception from either
                    // gives a null list.
                    Com7zHelpers.getInstence().DeCompress(
                        filepath, decompressDirector, 1);

                    eFilelist = new List<string>();

                    RecursiveGetFiles(decompressDirector, ref eFilelist);
                }
                catch
                {
                    eFilelist = null;
                }

                // An empty folder also counts as a failure, because InstallDriverFile needs at
                // least one file.
                if (eFilelist != null && eFilelist.Count() > 0)
                {
                    return eFilelist;
                }
                else
                {
                    if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_Extract_Failed")))
                    {
                        // Retry recurses and extracts again into a new timestamped folder. Cancel
                        // falls through to return null.
                        return DecompressDriverFiles(filepath);
                    }
                }
            }
            else
            {
                if (OpenConfirmWindow(ButtonType.RetryCancel, LanguageResManager.GetResourceValue("Msg_DriverFile_NotExist")))
                {
                    // Retry restarts the download on a new thread. This call still returns null,
                    // so PrepareInstallDriver logs a decompress failure.
                    DownloadFileMethod();
                }
            }

            return null;
        }

        /// <summary>
        /// 递归获取文件地址和目录名
        /// </summary>
        /// <param name="directorPath">需要遍历的目录路径</param>
        /// <param name="fileList">输出结果</param>
        private void RecursiveGetFiles(string directorPath, ref List<string> fileList)
        {
            // Adds a folder's files before descending depth first into its subfolders.
            // Directory.GetFiles returns paths that include directorPath, so an absolute root
            // gives full paths.
            string[] files = Directory.GetFiles(directorPath);
            if (files != null && files.Count() > 0)
            {
                fileList.AddRange(files);
            }

            string[] directors = Directory.GetDirectories(directorPath);
            if (directors != null && directors.Count() > 0)
            {
                foreach (string director in directors)
                {
                    RecursiveGetFiles(director, ref fileList);
                }
            }
        }

        /// <summary>
        /// 尝试删除文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        private bool TryDeleteFile(string filePath)
        {
            // Returns true when the file is absent or was deleted.
            bool result = true;

            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception exc)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Delete File Exception, Path: " + filePath);
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Exception Message: " + exc.Message);

                    result = false;
                }
            }

            if (!result)
            {
                // A failed delete is fatal: the user gets an error with only an OK button, the
                // application shuts down, and false tells the caller to stop.
                OpenConfirmWindow(ButtonType.Ok, LanguageResManager.GetResourceValue("MSG_TranResult_UnknownFailed"));
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
                }
            }

            return result;
        }

        /// <summary>
        /// 弹出确认框
        /// </summary>
        /// <param name="btnType"></param>
        /// <param name="tipMessage"></param>
        /// <returns></returns>
        private bool OpenConfirmWindow(ButtonType btnType, string tipMessage)
        {
            bool result = false;

            // The dialog is built and shown on the UI thread. Invoke blocks the calling thread
            // until the dialog closes, which is how the choice gets back to it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainViewManager mainViewMgr = MainViewManager.getInstance();
                    MainWindowViewModel mainWindowVM = mainViewMgr.MainWindowVM;

                    DriverInstaller.View.Windows.ConfirmWindow retryWin = new View.Windows.ConfirmWindow(btnType, tipMessage);
                    
                    // With a main window, the dialog is owned by it and centred on it; otherwise
                    // it is made topmost.
                    if (mainWindowVM != null && mainWindowVM.WindowObject != null)
                    {
                        retryWin.Owner = (Window)mainWindowVM.WindowObject;
                    }
                    else
                    { 
                        retryWin.Topmost = true;
                    }

                    retryWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    retryWin.ShowDialog();
                    // Callers treat a true Result as the user choosing to retry.
                    result = retryWin.Result;
                }));

            return result;
        }

        /// <summary>
        /// 点击广告
        /// </summary>
        public void AdClick()
        {
            // Finds the ad whose picture path equals the one shown and opens the product URL of
            // the first such ad. Nothing happens when no ad matches.
            if (!string.IsNullOrEmpty(ADPictruePath))
            {
                if (ADList != null && ADList.Count() > 0)
                {
                    IEnumerable<ADInfo> ads = ADList.Where(ad => ad.ADPictruePath == ADPictruePath);
                    if (ads != null && ads.Count()>0)
                    {
                        CommonTools.OpenURL(ads.First().ADProductUrl);
                    }
                }
            }
        }
    }
}
