using System;

namespace ToolsHelper.Tool
{
    public class Tools
    {
        /// <summary>
        /// The Win32 error code held in the low 16 bits of the exception's HResult, e.g. 112 for a
        /// full disk (HResult 0x80070070).
        /// </summary>
        public static int GetWin32ErrorCode(Exception ex)
        {
            return ex.HResult & 0xFFFF;
        }

        /// <summary>
        /// The current time as milliseconds since 1970-01-01 UTC, the unit of the phone's dates.
        /// </summary>
        public static double GetCurrentUnixMilliseconds()
        {
            return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
