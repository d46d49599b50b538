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
        /// Has no DataMember attribute, so DataContract serialization skips this list and it stays
        /// null after deserialization.
        /// </summary>
        public List<CalendarEventModel> calendarEventList
        {
            get; set;
        }
    }
}
