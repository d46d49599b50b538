using System.Collections.Generic;

namespace AdCommLibrary.Model
{
    /// <summary>
    /// An SMS conversation with its messages, as the companion app sends and takes it.
    /// </summary>
    public class ThreadsEntity
    {
        public long contactId { get; set; }
        public string threadsname { get; set; }
        public byte[] headerImage { get; set; }
        public List<SmsEntity> smsList { get; set; }
    }

    /// <summary>
    /// One message of a conversation.
    /// </summary>
    public class SmsEntity
    {
        public string address { get; set; }
        public string body { get; set; }
        public long date { get; set; }
        public int type { get; set; }
    }
}
