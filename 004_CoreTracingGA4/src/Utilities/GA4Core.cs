/*
 * Serializes a GA model to JSON and posts it to the collector endpoint. The JSON library is loaded
 * from an embedded resource when the singleton is first created, and it is called through
 * reflection. CommitGA is the entry point: SerializeObject produces the body and CommitToGA4 sends
 * it. Any exception escaping either step is dropped there. Successful responses are read to the
 * end and discarded, and failures while sending are written as trace warnings.
 */
namespace Core.Tracing.GA4.Utilities
{
    using Core.Tracing.GA4.Model;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;

    internal class GA4Core
    {
        private static GA4Core _instance;
        private Assembly _json;

        /// <summary>
        /// The constructor loads the JSON assembly, so a missing resource makes this getter throw.
        /// </summary>
        internal static GA4Core Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GA4Core();
                }

                return _instance;
            }
        }

        /// <summary>
        /// The environment variable GA4_COLLECT_BASE, when set (e.g. "http://127.0.0.1:8765"),
        /// replaces the collector's base address.
        /// </summary>
        private string url => $"{Environment.GetEnvironmentVariable("GA4_COLLECT_BASE") ?? "https://www.google-analytics.com"}/mp/collect?measurement_id={GA4Service._measurementId}&api_secret={GA4Service._appKey}";

        private GA4Core()
        {
            var assembly = Assembly.GetExecutingAssembly();
            {
                // The resource name is the assembly's name plus
                // ".Resources.Dll.Newtonsoft.Json.dll". Loading it from bytes means no separate
                // DLL file is needed beside the program.
                var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources.Dll." + @"Newtonsoft.Json.dll");
                byte[] b;
                using (var binary = new BinaryReader(stream))
                {
                    b = binary.ReadBytes((int)stream.Length);
                }

                _json = Assembly.Load(b);
            }
        }

        /// <summary>
        /// Swallows every exception, so tracing failures never surface. A null or empty body means
        /// nothing is sent.
        /// </summary>
        internal void CommitGA(GA model)
        {
            try
            {
                var postData = SerializeObject(model);
                CommitToGA4(postData);
            }
            catch (Exception)
            {
            }
        }

        private string SerializeObject(object obj)
        {
            if (_json == null)
            {
                return string.Empty;
            }

            var jsonConvertType = _json.GetType("Newtonsoft.Json.JsonConvert");
            // Looks up the static JsonConvert.SerializeObject(object) overload. The target passed
            // to Invoke is ignored for a static method.
            var serializeObject = jsonConvertType.GetMethod("SerializeObject", new Type[] { typeof(Object) });
            var serialized = serializeObject.Invoke(_json, new[] { obj });
            return serialized?.ToString();
        }

        private void CommitToGA4(string postData)
        {
            if (string.IsNullOrEmpty(postData))
            {
                return;
            }

            // The request is created outside the inner try, so a bad URL, e.g. a malformed
            // GA4_COLLECT_BASE, throws to CommitGA's catch and is not traced.
            HttpWebRequest request = WebRequest.Create(this.url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json";

            try
            {
                byte[] data = null;
                if (!string.IsNullOrEmpty(postData))
                {
                    data = Encoding.UTF8.GetBytes(postData);
                }

                if (data != null && data.Length > 0)
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // HttpWebRequest throws WebException for error status codes, so those land in the
                // catch and are traced as warnings. The body is read only for the listed success
                // codes.
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                string characterSet = response.CharacterSet;
                Encoding responseEncoding = Encoding.UTF8;

                // The body is decoded with the response's charset when one is given, otherwise as
                // UTF-8.
                if (!string.IsNullOrEmpty(characterSet))
                    responseEncoding = Encoding.GetEncoding(characterSet);

                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.NoContent || response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.PartialContent)
                {
                    using (Stream stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream, responseEncoding))
                    {
                        reader.ReadToEnd();
                    }
                }

                if (response != null)
                {
                    response.Close();
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning(string.Format("Commit GA4 Warning:{0}", e));
            }
        }
    }
}
