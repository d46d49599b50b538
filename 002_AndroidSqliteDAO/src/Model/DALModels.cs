using System.Collections.Generic;
using AndroidSqliteDAO.Model.InfomationModel;

namespace AndroidSqliteDAO.Model
{
    public class SMSChatDALModel
    {
        [PropertyMapping("thread_id")]
        public long ThreadId { get; set; }
        [PropertyMapping("address,recipient_address")]
        public string Address { get; set; } = "";
        [PropertyMapping("date,timestamp,received_timestamp")]
        public long Date { get; set; }
        [PropertyMapping("read")]
        public long IsRead { get; set; }
        [PropertyMapping("type,msg_box,message_status")]
        public long MessageType { get; set; }
        [PropertyMapping("body,snippet,text")]
        public string SmsText { get; set; }
        [PropertyMapping("name")]
        public string ContactName { get; set; }
        [PropertyMapping("conversation_id")]
        public long ConversationId { get; set; }
        [PropertyMapping("recipient_ids")]
        public long CanonicalAddressId { get; set; }
        [PropertyMapping("mid")]
        public long PartMId { get; set; }
        [PropertyMapping("ct,content_type")]
        public string CT { get; set; }
        public List<string> AddressList { get; set; } = new List<string>();
        public List<SMSMessageDALModel> MessageList { get; set; } = new List<SMSMessageDALModel>();
    }

    public class SMSMessageDALModel
    {
        public string Address { get; set; }
        public long Date { get; set; }
        public long IsRead { get; set; }
        public long MessageType { get; set; }
        public string SmsText { get; set; }
        public long SmsType { get; set; }
    }

    public class GoogleMessages
    {
        [PropertyMapping("conversation_id")]
        public long ThreadId { get; set; }
        [PropertyMapping("received_timestamp")]
        public long Date { get; set; }
        [PropertyMapping("message_status")]
        public long MessageType { get; set; }
    }

    public class AddressDALModel
    {
        [PropertyMapping("msg_id")]
        public long MsgId { get; set; }
        [PropertyMapping("address")]
        public string Address { get; set; }
        [PropertyMapping("type")]
        public long MessageType { get; set; }
    }

    public class CalendarDALModel
    {
        [PropertyMapping("title")]
        public string Summary { get; set; }
        [PropertyMapping("description")]
        public string Description { get; set; }
        [PropertyMapping("calendar_id")]
        public long CalendarId { get; set; }
        [PropertyMapping("dtstart")]
        public long StartTime { get; set; }
        [PropertyMapping("dtend")]
        public long EndTime { get; set; }
        public Calendars CalendarType { get; set; }
    }

    public class Calendars
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string CalendarDisplayName { get; set; }
        public string AccountName { get; set; }
        public string AccountType { get; set; }
    }

    public class CallHistoryDALModel
    {
        [PropertyMapping("number")]
        public string Address { get; set; }
        [PropertyMapping("date")]
        public long Date { get; set; }
        [PropertyMapping("duration")]
        public long Duration { get; set; }
        [PropertyMapping("type")]
        public long Type { get; set; }
        [PropertyMapping("name")]
        public string Name { get; set; }
        public CallingFlags CallingType { get; set; }
    }

    public class ContactDALModel
    {
        [PropertyMapping("raw_contact_id")]
        public long RawContactId { get; set; }
        [PropertyMapping("mimetype_id")]
        public long MimetypeId { get; set; }
        [PropertyMapping("data1")]
        public string ContactValue { get; set; }
        [PropertyMapping("data2")]
        public string LastName { get; set; }
        [PropertyMapping("data3")]
        public string FirstName { get; set; }
        [PropertyMapping("data7")]
        public string City { get; set; }
        [PropertyMapping("data8")]
        public string Province { get; set; }
        [PropertyMapping("data9")]
        public string PostCode { get; set; }
        [PropertyMapping("data10")]
        public string Country { get; set; }
        /// <summary>data2 of the row: the family name on a name row.</summary>
        public string Data2 { get { return LastName; } }
        /// <summary>data3 of the row: the given name on a name row.</summary>
        public string Data3 { get { return FirstName; } }
        public string ContactName { get; set; }
        public string NickName { get; set; }
        public string Note { get; set; }
        public string Organization { get; set; }
        public string Identity { get; set; }
        public string Sip_address { get; set; }
        public List<ContactValueModel> PhoneNumber { get; set; } = new List<ContactValueModel>();
        public List<ContactValueModel> EmailAddress { get; set; } = new List<ContactValueModel>();
        public List<ContactValueModel> ImAddress { get; set; } = new List<ContactValueModel>();
        public List<ContactValueModel> WebSites { get; set; } = new List<ContactValueModel>();
        public List<ContactValueModel> RelationsDatas { get; set; } = new List<ContactValueModel>();
        public List<ContactValueModel> EventDatas { get; set; } = new List<ContactValueModel>();
        public List<ContactPostalAddress> Postal_address { get; set; } = new List<ContactPostalAddress>();
    }

    public class ContactValueModel
    {
        public string Value { get; set; }
        public string MineType { get; set; }
        public string Lable { get; set; }
    }

    public class ContactPostalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PotalCode { get; set; }
        public string Country { get; set; }
        public string MineType { get; set; }
    }

    public class ContactMimeTypeModel
    {
        public long Id { get; set; }
        public string Mimetype { get; set; }
    }

    public class WAChatDALModel
    {
        public int Id { get; set; }
        public string KeyRemoteJid { get; set; }
        public string Subject { get; set; }
        public long Creation { get; set; }
        public long SortTimestamp { get; set; }
        public long LastMessageTableId { get; set; }
        public string LastMsgText { get; set; }
        public bool IsDeleted { get; set; }
        public List<GroupMemberModel> GroupmemberlList { get; set; } = new List<GroupMemberModel>();
        public List<WAMessageModel> MsgModelList { get; set; } = new List<WAMessageModel>();
    }

    public class GroupMemberModel
    {
        public long Id { get; set; }
        public string Gjid { get; set; }
        public string MemberJid { get; set; }
        public long IsAdmin { get; set; }
    }

    public class WhatsAppContalDAL
    {
        public string Jid { get; set; }
        public string DisplayName { get; set; }
        public string Number { get; set; }
        public string Status { get; set; }
    }

    public class LineChatDALModel
    {
        public string ChatId { get; set; }
        public string OwnerMid { get; set; }
        public string LastMsgText { get; set; }
        public string LastCreatedTime { get; set; }
        public long Type { get; set; }
        public bool IsDeleted { get; set; }
        public string ContactNames { get; set; }
        public LineContactModel ContactMember { get; set; }
        public List<LineChatMemberModel> GroupmemberlList { get; set; } = new List<LineChatMemberModel>();
        public List<LineMessageModel> MsgModelList { get; set; } = new List<LineMessageModel>();
    }

    public class LineChatMemberModel
    {
        public string ChatId { get; set; }
        public string MId { get; set; }
        public LineContactModel ContactMember { get; set; }
    }

    public class LineContactModel
    {
        public string Name { get; set; }
        public string ServerName { get; set; }
        public string AddressbookName { get; set; }
        public string PicturePath { get; set; }
    }

    public class LineMessageModel
    {
        public long Id { get; set; }
        [PropertyMapping("chat_id")]
        public string ChatId { get; set; }
        [PropertyMapping("from_mid")]
        public string FromMid { get; set; }
        [PropertyMapping("content")]
        public string MsgText { get; set; }
        [PropertyMapping("created_time")]
        public string MsgDate { get; set; }
        [PropertyMapping("attachement_type")]
        public long MsgType { get; set; }
        public string AttachementLocalUri { get; set; }
        public int IsAttachementImage { get; set; }
        public string LocationName { get; set; }
        public string LocationAddress { get; set; }
        public bool IsDeleted { get; set; }
    }

    public enum EnumSmstype
    {
        Normal = 0,
        Mms = 1
    }

    /// <summary>
    /// The type of an MMS addr row: 137 the sender's address (FROM), 151 a recipient's (TO).
    /// </summary>
    public enum EnumSmsMessageType
    {
        Receive = 151,
        Send = 137
    }

    /// <summary>
    /// A message's direction, in the codes of an SMS's type: 1 received, 2 sent.
    /// </summary>
    public enum EnumSMSState
    {
        receive = 1,
        send = 2
    }

    /// <summary>
    /// The type column of Android's call log.
    /// </summary>
    public static class CallingHistoryType
    {
        public const long INCOMING_TYPE = 1;
        public const long OUTGOING_TYPE = 2;
        public const long MISSED_TYPE = 3;
        public const long VOICEMAIL_TYPE = 4;
        public const long REJECTED_TYPE = 5;
        public const long BLOCKED_TYPE = 6;
    }
}
