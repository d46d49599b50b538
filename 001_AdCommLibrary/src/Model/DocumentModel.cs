namespace AdCommLibrary.Model
{
    /// <summary>
    /// A file or folder of the device's storage as the companion app sends it.
    /// </summary>
    public class DocumentModel
    {
        public string fileName { get; set; }
        public string filePath { get; set; }
        public string parentName { get; set; }
        public bool isFile { get; set; }
        public long fileSize { get; set; }
    }
}
