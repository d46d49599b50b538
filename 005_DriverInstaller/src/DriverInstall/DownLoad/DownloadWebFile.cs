/*
 * Downloads one file over HTTP to a local path and reports progress through four events:
 * percentage, a "done/total" size text, bytes per second, and a final pair of success flags.
 * DownlodToPC does the transfer synchronously on the caller's thread. A one-second
 * System.Timers.Timer ticks on a thread-pool thread; it reads the shared byte counters to publish
 * progress and rate, and it closes the streams after a long stall or a cancel. Cancel only sets a
 * flag that both the read loop and the timer check, so progress handlers may run on either thread.
 */
using System;
using System.IO;
using System.Net;
using System.Timers;
using DriverInstaller.Utilities;
using ToolsHelper.SysLog;

namespace DriverInstall.DownLoad
{
    /// <summary>
    /// DownLoad file from servers IIS.
    /// </summary>
    public class DownloadWebFile
    {
        /// <summary>
        /// checkedWebFileSuccess is false when the response had no usable length; downloadSuccess
        /// is true only when every expected byte was written.
        /// </summary>
        public delegate void ProgressCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath);
        public delegate void ProgressMessage(string message);
        public delegate void ProgressRate(long rate);
        public delegate void ProgressValue(double value);

        private long totalByte;
        private long transferedByte;
        private int usedSeconds;
        private int currentSeconds;
        /// <summary>
        /// Byte counts recorded on the last five timer ticks; Timer_Elapsed uses the oldest one to
        /// compute a five-second moving rate.
        /// </summary>
        private long[] transMarks = new long[5];
        /// <summary>
        /// st is the response stream and so the local file stream; both are kept as fields so
        /// Timer_Elapsed can close them from the timer thread.
        /// </summary>
        private Stream st, so;
        System.Timers.Timer timer;
        private bool IsCancel ;

        /// <summary>
        /// 下载进度值委托.
        /// </summary>
        public event ProgressValue progressValue;

        /// <summary>
        /// 下载进度消息委托.
        /// </summary>
        public event ProgressMessage progressMessage;

        /// <summary>
        /// 下载进度速率委托.
        /// </summary>
        public event ProgressRate progressRate;

        /// <summary>
        /// 下载进度完成委托.
        /// </summary>
        public event ProgressCompleted progressCompleted;

        /// <summary>
        /// Resets the counters and the cancel flag so each call to DownlodToPC starts from zero.
        /// </summary>
        private void InitClass()
        {
            totalByte = 0;
            transferedByte = 0;
            usedSeconds = 0;
            currentSeconds = 0;
           
            IsCancel = false;
        }

        /// <summary>
        /// 建立远程链接从服务器下载文件
        /// </summary>
        /// <param name="url">远程字符grpbjf.exe/driver.zip</param>
        /// <param name="filePath">本地存储路径</param>
        /// <returns></returns>
        public bool DownlodToPC(string filePath, string url)
        {
            // Returns true only when the response stream was copied to filePath up to the reported
            // length; an empty url returns false without raising any event.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            bool result = false;
            HttpWebResponse resp = null;
            this.InitClass();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // GetResponse throws for a failed request, and that lands in the outer catch: the
                // error is logged, false is returned, and progressCompleted is not raised on that
                // path, so callers must rely on the return value.
                resp = (HttpWebResponse)req.GetResponse();
                if (resp != null)
                {
                    // ContentLength is -1 when the server sends no length; that passes the zero
                    // check below and is handled after the read loop.
                    this.totalByte = resp.ContentLength;
                    if (this.totalByte != 0)
                    {
                        string totalSize = this.ConvertByte(totalByte);

                        // Reports the starting point of 0 bytes before any data is read; with a
                        // length of 2048, a later report at 512 bytes gives 512*100/2048 = 25.
                        this.OnProgressValue(Math.Round(Convert.ToDouble((this.transferedByte * 100)) / Convert.ToDouble(this.totalByte), 2));
                        this.OnProgressMessage(this.ConvertByte(this.transferedByte) + "/" + totalSize);
                        // Path.GetPathRoot gives an empty root for a relative filePath, so
                        // DriveInfo throws and the outer catch ends the call with false.
                        DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(filePath).ToString());//判断目标磁盘是否有足够空间来保存文件
                        // When space is short, completion is raised with the check passed but the
                        // download failed, and nothing is written.
                        if (totalByte < driveInfo.AvailableFreeSpace)
                        {
                            try
                            {
                                this.st = resp.GetResponseStream();
                                // FileMode.Create truncates any existing file at filePath.
                                this.so = new FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                            }
                            catch (Exception ex)
                            {
                                // If opening either stream fails, both are set to null; the first
                                // Read then throws inside the next try and no data is copied.
                                LogMessager.WriteInfo("Open download file exception:" + ex.Message);
                                this.st = null;
                                this.so = null;
                            }

                            // Read may return fewer bytes than this buffer holds; the loop uses
                            // only the count it returns.
                            byte[] by = new byte[3048576];
                            int osize = 0;
                            timer = new Timer();
                            timer.Interval = 1000;
                            // Ticks arrive about once per second from here on, and usedSeconds
                            // counts them.
                            timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
                            timer.Start();
                            try
                            {
                                osize = st.Read(by, 0, by.Length);
                                while (osize > 0)
                                {
                                    // The flag is checked before each write, so a cancel stops at
                                    // most one chunk late.
                                    if (this.IsCancel)
                                    {
                                        break;
                                    }
                                    this.transferedByte += osize;
                                    so.Write(by, 0, osize);
                                    // Records the tick count at the latest written chunk;
                                    // Timer_Elapsed treats a gap of more than 60 ticks as a stall.
                                    this.currentSeconds = this.usedSeconds;
                                    osize = st.Read(by, 0, by.Length);

                                    // Stops as soon as the known length is reached instead of
                                    // waiting for a Read that returns 0.
                                    if (this.totalByte > 0 && this.transferedByte >= this.totalByte) { break; }
                                }
                                // With no ContentLength (totalByte -1), reaching the end of the
                                // stream sets the total to the bytes received, so the success test
                                // below passes.
                                if (this.totalByte < 0 && osize == 0)
                                {
                                    this.totalByte = this.transferedByte;//没有ContentLength时读到流末尾即完成
                                }
                            }
                            catch
                            {
                            }
                            // The timer is stopped before the final report so no tick can publish
                            // after it.
                            if (timer != null)
                            {
                                timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                                timer.Close();
                            }

                            // The final report shows the share actually written, so a cancelled or
                            // stalled transfer ends below 100.
                            this.OnProgressValue(Math.Round(Convert.ToDouble((this.transferedByte * 100)) / Convert.ToDouble(this.totalByte), 2));
                            this.OnProgressMessage(this.ConvertByte(this.transferedByte) + "/" + totalSize);
                            // A rate of 0 tells listeners the transfer has finished.
                            this.OnProgressRate(0L);
                            if (so != null)
                            {
                                so.Close();
                            }
                            if (st != null)
                            {
                                st.Close();
                            }
                            // Success needs a non-negative total and at least that many bytes; a
                            // cancel, stall or read error leaves transferedByte short and reports
                            // downloadSuccess false.
                            if (this.totalByte >= 0 && this.transferedByte >= this.totalByte)
                            {
                                this.OnProgressCompleted(true, true, filePath);
                                result = true;
                            }
                            else
                            {
                                this.OnProgressCompleted(true, false, filePath);
                            }
                        }
                        else
                        {
                            this.OnProgressCompleted(true, false, filePath);
                        }
                    }
                    else
                    {
                        // A ContentLength of 0 is treated as a missing file, so both flags are
                        // false.
                        this.OnProgressCompleted(false, false, filePath);
                    }
                }
                else
                {
                    this.OnProgressCompleted(false, false, filePath);
                }
            }
            catch(Exception ex)
            {
                LogMessager.WriteInfo("Download file exception:" + ex.Message);
                result = false;
            }
            finally
            {
                if (resp != null)
                {
                    // The response is closed on every path, including after the timer has closed
                    // the streams.
                    resp.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// 传输字节转换成kb,mb等
        /// </summary>
        /// <param name="convertByte"> 字节长度</param>
        /// <returns>字符串，如：11mb </returns>
        private string ConvertByte(long convertByte)
        {
            // Picks the largest binary unit that fits: 1572864 bytes is at least 1048576 but under
            // 1073741824, so it becomes 1572864/1048576 = "1.50" followed by the Capacity_M text.
            if (convertByte >= 1073741824L)
            {
                double gb = Convert.ToDouble(convertByte) / Convert.ToDouble(1073741824);
                return gb.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_G");
            }
            else if (convertByte >= 1048576L)
            {
                double mb = Convert.ToDouble(convertByte) / Convert.ToDouble(1048576);
                return mb.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_M");
            }
            else if (convertByte >= 1024L)
            {
                double kb = Convert.ToDouble(convertByte) / Convert.ToDouble(1024);
                // Kilobytes are shown without decimals, so 1740 bytes (about 1.70 KB) prints as
                // "2".
                return kb.ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_K");
            }
            else
            {
                // Values under 1024 are printed as a plain byte count, including the -1 length of
                // an unsized response.
                return Convert.ToDouble(convertByte).ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_b");
            }
        }

        /// <summary>
        /// 刷新时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread each second while DownlodToPC reads on its own thread;
            // both touch the same counters without locking.
            if (!this.IsCancel)
            {
                string totalSize = this.ConvertByte(totalByte);

                // The percentage is skipped when the length is unknown (-1) or zero, which avoids
                // dividing by it.
                if (totalByte > 0)
                {
                    this.OnProgressValue(Math.Round(Convert.ToDouble((this.transferedByte * 100)) / Convert.ToDouble(totalByte), 2));
                }
                this.OnProgressMessage(this.ConvertByte(this.transferedByte) + "/" + totalSize);
                this.usedSeconds += 1;
                // For the first five ticks the rate is the average since the start: at tick 3 with
                // 3000000 bytes it is 1000000 per second. From tick 6 on it is the bytes now minus
                // the mark from five ticks earlier, divided by 5; the marks then shift left and
                // the newest count goes in the last slot.
                if (this.usedSeconds > this.transMarks.Length)
                {
                    this.OnProgressRate((this.transferedByte - this.transMarks[0]) / this.transMarks.Length);
                    for (int i = 0; i < this.transMarks.Length - 1; i++)
                    {
                        this.transMarks[i] = this.transMarks[i + 1];
                    }
                    this.transMarks[this.transMarks.Length - 1] = this.transferedByte;
                }
                else
                {
                    this.transMarks[this.usedSeconds - 1] = this.transferedByte;
                    this.OnProgressRate(this.transferedByte / this.usedSeconds);
                }
                // currentSeconds changes only when a chunk is written, so more than 60 ticks
                // without a chunk closes both streams and stops the timer; the read loop's next
                // stream call then fails inside its try, and the download reports failure.
                if ((this.usedSeconds - this.currentSeconds) > 60)//如果60秒没响应  关闭
                {
                    if (st != null) { st.Close(); }
                    if (so != null) { so.Close(); }
                    if (timer != null) 
                    {
                        timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                        timer.Close(); 
                    }
                    return;
                }
            }
            else//点击了下载窗口的取消按钮
            {
                // After a cancel, the first tick closes both streams and stops the timer; the read
                // loop ends on the flag or on a failing stream call.
                if (st != null) { st.Close(); }
                if (so != null) { so.Close(); }
                if (timer != null)
                {
                    timer.Elapsed -= new ElapsedEventHandler(Timer_Elapsed);
                    timer.Close();
                }
            }

        }

        /// <summary>
        /// 回调完成进度函数
        /// </summary>
        /// <param name="checkedWebFileSuccess"></param>
        /// <param name="downloadSuccess"></param>
        /// <param name="filepath"></param>
        private void OnProgressCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath)
        {
            // Each On* helper raises its event only when a handler is attached, on whichever
            // thread called it.
            if (progressCompleted != null)
            {
                progressCompleted(checkedWebFileSuccess, downloadSuccess, filepath);
            }
        }

        /// <summary>
        /// 回调进度值函数
        /// </summary>
        /// <param name="value"></param>
        private void OnProgressValue(double value)
        {
            if (progressValue != null)
            {
                progressValue(value);
            }
        }

        /// <summary>
        /// 回调传输速率函数
        /// </summary>
        /// <param name="value"></param>
        private void OnProgressRate(long value)
        {
            if (progressRate != null)
            {
                progressRate(value);
            }
        }

        /// <summary>
        /// 回调进度消息函数
        /// </summary>
        /// <param name="message"></param>
        private void OnProgressMessage(string message)
        {
            if (progressMessage != null)
            {
                progressMessage(message);
            }
        }

        /// <summary>
        /// 取消下载动作
        /// </summary>
        public void Cancel()
        {
            // Only sets the flag; the read loop and the next timer tick act on it, and DownlodToPC
            // then reports downloadSuccess false unless all bytes were already written.
            IsCancel = true;
           
        }
    }
}
