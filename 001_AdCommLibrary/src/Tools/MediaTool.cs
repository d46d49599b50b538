/*
 * Reads tag values from media files through one shared MediaTypeDll instance. Each public getter
 * creates that instance on first use, opens the given path and reads one named property of the
 * first General stream. A getter returns "" when any of these steps throws. ReleaseMediaInfo drops
 * the instance, so the next getter builds a new one.
 */
using System;
using System.Linq;
using ToolsHelper.MediaInfo;

namespace AdCommLibrary.Tools
{
    public class MediaTool
    {
        private MediaTypeDll MI;

        /// <summary>
        /// Creates the instance and issues the Info_Version, Info_Parameters and Info_Codecs option
        /// queries; the getters call this only while MI is null.
        /// </summary>
        public void InitMediaInfo()
        {
            MI = new MediaTypeDll();
            int Count = MI.Option("Info_Version", "").Length;
            Count = MI.Option("Info_Parameters").Length;
            Count = MI.Option("Info_Codecs").Length;
        }

        /// <summary>
        /// Clears the reference without any other call on it; a later getter runs InitMediaInfo
        /// again.
        /// </summary>
        public void ReleaseMediaInfo()
        {
            if (MI != null)
            {
                MI = null;
            }
        }

        #region Media属性

        public string GetVideoDuration(string videoPath)
        {
            try
            {
                if (MI == null)
                    InitMediaInfo();

                MI.Open(videoPath);
                // Returns the General stream's Duration text as the library formats it; an
                // exception from Open or Get gives "".
                return MediaGetProperty(StreamKind.General, "Duration");
            }
            catch (Exception)
            {

            }
            return "";
        }

        public string GetAlbums(string videoPath)
        {
            try
            {
                if (MI == null)
                    InitMediaInfo();

                MI.Open(videoPath);
                return MediaGetProperty(StreamKind.General, "Album");
            }
            catch (Exception)
            {

            }
            return "";
        }

        public string GetArtist(string videoPath)
        {
            try
            {
                if (MI == null)
                    InitMediaInfo();

                MI.Open(videoPath);
                // The artist value comes from the General stream's "Performer" field.
                return MediaGetProperty(StreamKind.General, "Performer");
            }
            catch (Exception)
            {

            }
            return "";
        }

        private string MediaGetProperty(StreamKind streamKind, string propertyName)
        {
            string value = "";
            try
            {
                // Stream number 0 means only the first stream of the given kind is read; a failing
                // Get gives "".
                value = MI.Get(streamKind, 0, propertyName);
            }
            catch (Exception)
            {
                value = "";
            }

            return value;
        }

        //get duration from meta. format:HH:mm:ss.x or HH:mm:ss.xx
        private static string getVideoDurationByMeta(string result)
        {
            string duration = "";
            if (result.Contains("Duration:"))
            {
                result = result.Substring(result.LastIndexOf("Duration:"));
                result = result.Substring(result.LastIndexOf("Duration:"), result.Length - result.LastIndexOf("Duration:") - (result.Length - result.IndexOf(",")));
                result = result.Substring(result.IndexOf(":") + 1, result.Length - result.IndexOf(":") - 1);
                var times = result.Split(':');
                int hours = 0, mins = 0, seconds = 0;
                double milliseconds = 0;
                int.TryParse(times[0], out hours);
                int.TryParse(times[1], out mins);
                double.TryParse(times[2], out milliseconds);
                if (milliseconds != 0)
                {
                    seconds = Convert.ToInt32(milliseconds);
                }
                duration = ((hours * 3600 + mins * 60 + seconds) * 1000L).ToString();
            }
            return duration.Trim();
        }
        #endregion
    }
}
