/*
 * Data contracts for the JSON body posted to the collector: GA holds the client and user IDs plus
 * an event list, and each GAEvent carries a name and one GAEventParmeter. Newtonsoft.Json honors
 * DataContract, so only DataMember members are written, under the names given.
 */
namespace Core.Tracing.GA4.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GA
    {
        [DataMember(Name = "client_id")]
        public string WebClientID { get; set; }

        [DataMember(Name = "user_id")]
        public string UserID { get; set; }

        /// <summary>
        /// Initialized to an empty list so Tracing can add its single event without a null check.
        /// </summary>
        [DataMember(Name = "events")]
        public List<GAEvent> Events { get; set; } = new List<GAEvent>();
    }

    [DataContract]
    internal class GAEvent
    {
        [DataMember(Name = "name")]
        public string EventCategory { get; set; }

        [DataMember(Name = "params")]
        public GAEventParmeter Parmeter { get; set; }
    }

    [DataContract]
    internal class GAEventParmeter
    {
        [DataMember(Name = "ea")]
        public string eventAction;

        /// <summary>
        /// Fields with initializers serialize as "1" or "" when never assigned, not as null.
        /// </summary>
        [DataMember(Name = "engagement_time_msec")]
        public string engagement_time_msec = "1";

        [DataMember(Name = "el")]
        public string eventLable;

        [DataMember(Name = "lang")]
        public string language;

        [DataMember(Name = "soft_productversion")]
        public string productVersion;

        [DataMember(Name = "soft_os_version")]
        public string system;

        [DataMember(Name = "soft_trackversion")]
        public string traceVersion;

        [DataMember(Name = "root_status")]
        public string rootStatus = "";

        [DataMember(Name = "free_trial_period")]
        public string freeTrialPeriod = "";

        [DataMember(Name = "device_brand")]
        public string deviceBrand = "";

        [DataMember(Name = "device_model")]
        public string deviceModel = "";

        [DataMember(Name = "device_version")]
        public string deviceVersion = "";

        [DataMember(Name = "sourceview")]
        public string sourceView = "";
    }
}
