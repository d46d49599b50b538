using System.Collections.Generic;

namespace AdCommLibrary.Model
{
    /// <summary>
    /// A contact as the companion app sends and takes it.
    /// </summary>
    public class ContactModel
    {
        public string id { get; set; }
        public bool isImage { get; set; }
        public byte[] contactPhoto { get; set; }
        public StringValues displayname { get; set; }
        public StringValues note { get; set; }
        public StringValues structuredname { get; set; }
        public List<StringValues> websiteData { get; set; }
        public StringValues nickname { get; set; }
        public StringValues middleName { get; set; }
        public StringValues namePostfix { get; set; }
        public StringValues namePrefix { get; set; }
        public StringValues firstName { get; set; }
        public StringValues lastName { get; set; }
        public StringValues companyJob { get; set; }
        public StringValues companyName { get; set; }
    }

    /// <summary>
    /// One value of a contact field.
    /// </summary>
    public class StringValues
    {
        public string value { get; set; }
    }
}
