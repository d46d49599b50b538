using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ToolsHelper.MediaInfo
{
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu,
    }

    /// <summary>
    /// Reads media properties through the MediaInfo library (MediaInfo.dll on Windows,
    /// libmediainfo.so.0 on Linux), using its UTF-8 entry points.
    /// </summary>
    public class MediaTypeDll
    {
        private const string LibName = "MediaInfo";

        [DllImport(LibName)]
        private static extern IntPtr MediaInfoA_New();
        [DllImport(LibName)]
        private static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(LibName)]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);
        [DllImport(LibName)]
        private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(LibName)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport(LibName)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string option, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        static MediaTypeDll()
        {
            NativeLibrary.SetDllImportResolver(typeof(MediaTypeDll).Assembly, (name, assembly, path) =>
            {
                if (name == LibName && !OperatingSystem.IsWindows()
                    && NativeLibrary.TryLoad("libmediainfo.so.0", assembly, path, out IntPtr handle))
                {
                    return handle;
                }
                return IntPtr.Zero;
            });
        }

        private readonly IntPtr handle;

        public MediaTypeDll()
        {
            handle = MediaInfoA_New();
            MediaInfoA_Option(handle, "CharSet", "UTF-8");
        }

        ~MediaTypeDll()
        {
            MediaInfoA_Delete(handle);
        }

        /// <summary>
        /// 1 when the file was opened, 0 otherwise.
        /// </summary>
        public int Open(string fileName)
        {
            MediaInfoA_Close(handle);
            return (int)MediaInfoA_Open(handle, fileName);
        }

        public string Option(string option, string value = "")
        {
            return Marshal.PtrToStringUTF8(MediaInfoA_Option(handle, option, value));
        }

        /// <summary>
        /// The text of one field, e.g. Get(StreamKind.General, 0, "Duration") gives milliseconds.
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            // kindOfInfo 1 is the field's text, kindOfSearch 0 the field's name.
            return Marshal.PtrToStringUTF8(MediaInfoA_Get(handle, (IntPtr)streamKind, streamNumber, parameter, 1, IntPtr.Zero));
        }
    }
}
