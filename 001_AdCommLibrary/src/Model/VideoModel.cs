namespace AdCommLibrary.Model
{
    /// <summary>
    /// A video of the device as the companion app sends it.
    /// </summary>
    public class VideoModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
        public long size { get; set; }
    }
}
