using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DriverInstall.DownLoad;
using Xunit;

namespace PhoneManager.Tests
{
    public class DownloadWebFileTests
    {
        /// <summary>Serves the files by name until disposed; other names get 404.</summary>
        private static HttpListener Serve(int port, Dictionary<string, byte[]> files)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    byte[] body;
                    if (files.TryGetValue(context.Request.Url.AbsolutePath.Trim('/'), out body))
                    {
                        // a name under stream/ is sent chunked, with no content length
                        if (context.Request.Url.AbsolutePath.StartsWith("/stream/")) context.Response.SendChunked = true;
                        else context.Response.ContentLength64 = body.Length;
                        try { context.Response.OutputStream.Write(body, 0, body.Length); } catch (HttpListenerException) { continue; }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ConfigAndDriverDownloadWholeThroughOneDownloader()
        {
            int port = Network.FreePort();
            byte[] config = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();
            byte[] driver = Enumerable.Range(0, 5000000).Select(i => (byte)(i * 7)).ToArray();
            string folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DownloadWebFile downloader = new DownloadWebFile();
            List<double> progress = new List<double>();
            List<bool> completed = new List<bool>();
            downloader.progressValue += progress.Add;
            downloader.progressCompleted += (checkedFile, success, path) => completed.Add(checkedFile && success);

            using (Serve(port, new Dictionary<string, byte[]> { { "config.plist", config }, { "driver.7z", driver } }))
            {
                Assert.True(downloader.DownlodToPC(Path.Combine(folder, "config.plist"), "http://127.0.0.1:" + port + "/config.plist"));
                Assert.True(downloader.DownlodToPC(Path.Combine(folder, "driver.7z"), "http://127.0.0.1:" + port + "/driver.7z"));
            }

            Assert.Equal(config, File.ReadAllBytes(Path.Combine(folder, "config.plist")));
            Assert.Equal(driver, File.ReadAllBytes(Path.Combine(folder, "driver.7z")));
            Assert.Equal(new[] { true, true }, completed);
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void ARetryAfterCancelOverwritesTheOldFileAndAStreamWithoutLengthDownloadsWhole()
        {
            int port = Network.FreePort();
            byte[] driver = Enumerable.Range(0, 4000000).Select(i => (byte)(i * 3)).ToArray();
            string target = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N") + ".7z");
            File.WriteAllBytes(target, new byte[] { 1, 2, 3 });
            DownloadWebFile downloader = new DownloadWebFile();
            downloader.Cancel();

            using (Serve(port, new Dictionary<string, byte[]> { { "driver.7z", driver }, { "stream/driver.7z", driver } }))
            {
                Assert.True(downloader.DownlodToPC(target, "http://127.0.0.1:" + port + "/driver.7z"));
                Assert.Equal(driver, File.ReadAllBytes(target));
                Assert.True(downloader.DownlodToPC(target, "http://127.0.0.1:" + port + "/stream/driver.7z"));
                Assert.Equal(driver, File.ReadAllBytes(target));
            }
        }

        [Fact]
        public void AMissingFileOrNoServerFailsWithoutAFile()
        {
            int port = Network.FreePort();
            string target = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N") + ".7z");
            DownloadWebFile downloader = new DownloadWebFile();

            using (Serve(port, new Dictionary<string, byte[]>()))
            {
                Assert.False(downloader.DownlodToPC(target, "http://127.0.0.1:" + port + "/driver.7z"));
            }
            Assert.False(downloader.DownlodToPC(target, "http://127.0.0.1:" + Network.FreePort() + "/driver.7z"));
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void ConfigPlistArraysComeBackAsListsSoTheDriversPlistIsChosen()
        {
            string path = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N") + ".plist");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>"
                + "<key>configNames</key><array><string>Google</string><string>Samsung</string></array>"
                + "<key>currency</key><dict><key>Md5</key><string>AB12</string><key>Urls</key><array><string>a.7z</string></array></dict>"
                + "</dict></plist>");

            Dictionary<string, object> config = ToolsHelper.Plist.PListReadWrite.readPlist(path) as Dictionary<string, object>;
            List<object> names = config["configNames"] as List<object>;
            Dictionary<string, object> currency = config["currency"] as Dictionary<string, object>;

            Assert.Equal("Samsung", names.First(name => name.ToString().ToLower() == "samsung"));
            Assert.Equal("AB12", currency["Md5"]);
            Assert.Equal(new List<object> { "a.7z" }, currency["Urls"] as List<object>);
        }
    }
}
