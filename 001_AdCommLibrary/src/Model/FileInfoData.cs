namespace AdCommLibrary.Model
{
    /// <summary>
    /// The packet that starts a file sent by the companion app: code "0008" and the file's length.
    /// </summary>
    public class FileInfoData
    {
        public string code { get; set; }
        public long fileLen { get; set; }
    }
}
