/*
 * Wraps the bundled 7-Zip command-line tool to unpack archives, including archives nested inside
 * other archives, and to pack a directory. Both public methods first end any running 7z processes,
 * then build 7z arguments and call RunProcess. RunProcess gets 7z.exe and 7z.dll from embedded
 * resources, runs the tool and waits for its exit code. getInstence hands out one shared instance.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DriverInstaller.Utilities
{
    public class Com7zHelpers
    {
        /// <summary>
        /// Archive type switches for the format argument of CompressDirectory.
        /// </summary>
        public const string Format_7Z = "-t7z";
        public const string Format_GZIP = "-tgzip";
        public const string Format_ZIP = "-tzip";
        public const string Format_BZIP2 = "-tbzip2 ";
        public const string Format_TAR = "-ttar";
        public const string Format_ISO = "-tiso";
        public const string Format_UDF = "-tudf";

        private static Com7zHelpers _instence;


        private Com7zHelpers()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
                return _instence;
            }
            else
            {
                return _instence;
            }

        }



        #region 解压

        /// <summary>
        /// time is the number of nested layers. With time 2 and "a.tar.gz", pass one unpacks into
        /// %TEMP%\a.tar, the next path becomes %TEMP%\a.tar\a.tar, and pass two unpacks that into
        /// tagDirPath. Each inner archive must be named like its container minus the last
        /// extension.
        /// </summary>
        public  bool DeCompress(string filePath, string tagDirPath, int time)
        {
            bool result = false;
            var tempFolder = Path.Combine(System.IO.Path.GetTempPath(), Path.GetFileNameWithoutExtension(filePath));
            // Ends running 7z processes before the temp folder is reused; the folder is then wiped
            // so leftovers from earlier runs are not unpacked.
            CommonTools.KillProc("7z");
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
            Directory.CreateDirectory(tempFolder);
            // With time 1 the only pass goes straight to tagDirPath; with time 0 or less no pass
            // runs and false is returned.
            for (int i = 0; i < time; i++)
            {
                if (i != (time - 1))
                {
                    // x extracts while keeping folder paths, -o sets the output folder, and -r
                    // recurses.
                    var arg = string.Format(" x  \"{0}\" -o\"{1}\" -r", filePath, tempFolder);
                    var extracted = RunProcess(arg);
                    if (!extracted)
                    {
                        result = false;
                        break;
                    }
                    filePath = Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(filePath));
                    Thread.Sleep(200);
                }
                else
                {
                    var arg = string.Format(" x  \"{0}\" -o\"{1}\" -r", filePath, tagDirPath);
                    var extracted = RunProcess(arg);
                    if (!extracted)
                    {
                        result = false;
                        break;
                    }
                    DirectoryInfo targetDir = new DirectoryInfo(tagDirPath);
                    // A zero exit code is not enough: the target must hold at least one file or
                    // folder afterwards, and files that were already there also count.
                    if ((targetDir.GetFiles().Length + targetDir.GetDirectories().Length) == 0)
                        result = false;
                    else
                        result = true;
                    Thread.Sleep(100);
                }
            }
            // The temp folder is removed after both a successful and a failed extraction.
            Directory.Delete(tempFolder, true);

            return result;
        }
        #endregion

        #region 压缩

        public bool CompressDirectory(string strInDirectoryPath, string strOutFilePath, string format)
        {
            bool res = false;
            CommonTools.KillProc("7z");
            // a adds the directory to an archive of the given format; the old output file is
            // deleted first so nothing is appended to it.
            var arg = string.Format(" a {0} \"{1}\" \"{2}\" -r", format, strOutFilePath, strInDirectoryPath);
            CommonTools.DeleteResource(strOutFilePath);
            if (!RunProcess(arg))
            {
                // A non-zero exit still counts as success when the archive file exists, for
                // example after a run that finished with warnings.
                if (File.Exists(strOutFilePath))
                {
                    res = true;
                }
                else
                {
                    res = false;
                }

            }
            else
            {
                res = true;
            }

            return res;
        }
        #endregion


        #region util

        private bool RunProcess(string arguments)
        {
            var result = false;
            // Both files come from embedded resources under the DriverInstaller.LibResource
            // prefix, placed in the lib cache path; if either is missing, no process starts.
            var dllpath = CommonTools.LoadResource(CommonTools.GetLibResourceCachePath(), string.Format("{0}.{1}", "DriverInstaller.LibResource", "7z.dll"), "7z.dll");
            var exepath = CommonTools.LoadResource(CommonTools.GetLibResourceCachePath(), string.Format("{0}.{1}", "DriverInstaller.LibResource", "7z.exe"), "7z.exe");
            if (!File.Exists(dllpath) || !File.Exists(exepath))
            {
                return result;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exepath;
            startInfo.Arguments = arguments;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            try
            {
                Process process = Process.Start(startInfo);
                // Error output is read asynchronously while standard output is drained to the end,
                // so neither pipe can fill and block 7z; both outputs are discarded.
                process.BeginErrorReadLine();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Only exit code 0 counts as success; a failed start or any exception gives false.
                result = process.ExitCode == 0;
                process.Close();
            }
            catch
            {
                result = false;
            }

            return result;
        }
        #endregion
    }

}
