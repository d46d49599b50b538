namespace AdCommLibrary.Model
{
    /// <summary>
    /// A call log entry as the companion app sends and takes it.
    /// </summary>
    public class CallModel
    {
        public string id { get; set; }
        public string number { get; set; }
        public string cachedname { get; set; }
        public string duration { get; set; }
        public string Date { get; set; }
        public string type { get; set; }
    }
}
