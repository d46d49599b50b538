namespace AdCommLibrary.Model
{
    /// <summary>
    /// A calendar event as the companion app sends and takes it.
    /// </summary>
    public class CalendarEventModel
    {
        public string id { get; set; }
        public string calendarId { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public long dtstart { get; set; }
        public long dtend { get; set; }
    }
}
