using System;
using System.IO;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace ToolsHelper.SysLog
{
    /// <summary>
    /// Writes the program's log through log4net to a file beside the program.
    /// </summary>
    public class LogMessager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LogMessager));
        private static bool isInit;
        private static readonly object lockInit = new object();

        /// <summary>
        /// Configures log4net to append to "log.txt" in the program's folder. Later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (lockInit)
            {
                if (isInit)
                {
                    return;
                }
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                var appender = new RollingFileAppender
                {
                    File = Path.Combine(Tool.CommonTools.GetStartupPath(), "log.txt"),
                    AppendToFile = true,
                    MaxSizeRollBackups = 5,
                    MaximumFileSize = "10MB",
                    Layout = layout,
                };
                appender.ActivateOptions();
                BasicConfigurator.Configure(LogManager.GetRepository(typeof(LogMessager).Assembly), appender);
                isInit = true;
            }
        }

        public static void WriteInfo(string message)
        {
            if (!isInit)
            {
                Init();
            }
            log.Info(message);
        }
    }
}
