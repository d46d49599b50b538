using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Core.Tracing.GA4;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PhoneManager.Tests
{
    public class GA4ServiceTests
    {
        /// <summary>
        /// A collector on a free loopback port that answers each POST with the given status.
        /// </summary>
        private static HttpListener StartCollector(int status, BlockingCollection<JObject> received)
        {
            int port = Network.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Environment.SetEnvironmentVariable("GA4_COLLECT_BASE", $"http://127.0.0.1:{port}");
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    using (var reader = new StreamReader(context.Request.InputStream))
                        received.Add(JObject.Parse(reader.ReadToEnd()));
                    context.Response.StatusCode = status;
                    context.Response.Close();
                }
            });
            return listener;
        }

        private static JObject Next(BlockingCollection<JObject> received)
        {
            Assert.True(received.TryTake(out JObject body, TimeSpan.FromSeconds(20)), "no event reached the collector");
            return body;
        }

        [Fact]
        public void Tracing_PostsEachEventToTheCollector()
        {
            var received = new BlockingCollection<JObject>();
            var listener = StartCollector(204, received);
            try
            {
                GA4Service.Instance.SetTraceParameter("2.1", "PhoneManager_3.0", "machine-42");
                GA4Service.Tracing("Main Page", "Open", "contacts");
                var first = Next(received);
                GA4Service.Tracing("Backup", "Export", "sms");
                var second = Next(received);

                foreach (var (body, name, action, label) in new[] { (first, "Main_Page", "Open", "contacts"), (second, "Backup", "Export", "sms") })
                {
                    Assert.Equal("pra_Windwos", (string)body["client_id"]);
                    Assert.Equal("machine-42", (string)body["user_id"]);
                    var ev = Assert.Single((JArray)body["events"]);
                    Assert.Equal(name, (string)ev["name"]);
                    Assert.Equal(action, (string)ev["params"]["ea"]);
                    Assert.Equal(label, (string)ev["params"]["el"]);
                    Assert.Equal("PhoneManager_3.0", (string)ev["params"]["soft_productversion"]);
                    Assert.Equal("2.1", (string)ev["params"]["soft_trackversion"]);
                    Assert.Equal("1", (string)ev["params"]["engagement_time_msec"]);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Tracing_DoesNotThrowWhenCollectorRefusesOrIsAbsent()
        {
            var received = new BlockingCollection<JObject>();
            var listener = StartCollector(400, received);
            GA4Service.Tracing("Error", "Refused", "first");
            Assert.Equal("Refused", (string)Next(received)["events"][0]["params"]["ea"]);
            listener.Stop();

            Environment.SetEnvironmentVariable("GA4_COLLECT_BASE", $"http://127.0.0.1:{Network.FreePort()}");
            GA4Service.Tracing("Error", "Absent", "second");
            Thread.Sleep(500);
        }
    }
}
