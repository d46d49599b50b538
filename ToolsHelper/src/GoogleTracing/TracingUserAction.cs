using Core.Tracing.GA4;

namespace ToolsHelper.GoogleTracing
{
    public enum CategoryEnum
    {
        Error,
    }

    /// <summary>
    /// Sends user actions and errors to analytics through Core.Tracing.GA4.
    /// </summary>
    public class TracingUserAction
    {
        private static readonly TracingUserAction instence = new TracingUserAction();

        public static TracingUserAction getInstence()
        {
            return instence;
        }

        /// <summary>
        /// GA4Service.Tracing always posts in the background, so isSync changes nothing.
        /// </summary>
        public void SendMsToGoogleAnalysis(CategoryEnum category, string action, string label, bool isSync)
        {
            GA4Service.Tracing(category.ToString(), action, label);
        }
    }
}
