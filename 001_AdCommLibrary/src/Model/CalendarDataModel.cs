using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AdCommLibrary.Model
{
    /// <summary>
    /// The JSON contract for one calendar account with its events.
    /// </summary>
    [DataContract]
    public class CalendarDataModel
    {
        [DataMember(Name = "accountName")]
        public string accountName
        {
            get; set;
        }


        [DataMember(Name = "displayName")]
        public string displayName
        {
            get; set;
        }


        [DataMember(Name = "id")]
        public string id
        {
            get; set;
        }

        /// <summary>
        /// The account's events; Query fills it from the events whose calendarId is this id.
        /// </summary>
        [DataMember(Name = "calendarEventList")]
        public List<CalendarEventModel> calendarEventList
        {
            get; set;
        }
    }
}
