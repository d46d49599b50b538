namespace AdCommLibrary.Model
{
    /// <summary>
    /// A photo of the device: its image and its thumbnail, either of which may be missing.
    /// </summary>
    public class PhotoModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string imageurl { get; set; }
        public long imagesize { get; set; }
        public string thmbid { get; set; }
        public string thmburl { get; set; }
        public long thmbsize { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public long time { get; set; }
        public bool isDelete { get; set; }
        public bool existimage { get; set; }
        public bool existThmb { get; set; }
        public bool IsAppPhoto { get; set; }
    }

    /// <summary>
    /// A thumbnail row as the companion app sends it.
    /// </summary>
    public class PhotoThmb
    {
        public string id { get; set; }
        public string imageId { get; set; }
        public string url { get; set; }
        public long size { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>
    /// An image row as the companion app sends it.
    /// </summary>
    public class PhotoImages
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public long size { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public long dateAdded { get; set; }
        public long dateModified { get; set; }
        public bool isDelete { get; set; }
    }
}
