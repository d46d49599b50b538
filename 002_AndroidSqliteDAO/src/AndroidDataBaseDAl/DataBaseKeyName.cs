/*
 * File names of the Android databases that the readers look for in a backup folder, grouped by
 * kind of data. WhatsAppDBDAL joins the message-store name and the contact-store name onto the
 * backup path. Journal names sit beside the SMS and bugle database names.
 */
namespace AndroidSqliteDAO.AndroidDataBaseDAl
{
    /// <summary>
    /// 数据库关键字段名称
    /// </summary>
    public static class DataBaseKeyName
    {
        //信息
        public const string MESSAGE_KEY_NAME = "mmssms.db";
        public const string MESSAGE_KEY_JOURNAL_NAME = "mmssms.db-journal";
        public const string MESSAGE_Google_KEY_NAME = "bugle_db";
        public const string MESSAGE_Google_KEY_JOURNAL_NAME = "bugle_db-journal";
        //联系人
        public const string CONTACT_KEY_NAME = "contacts2.db";
        //通话记录
        public const string CALL_Google_KEY_NAME = "calllog.db";
        //日程
        public const string CALENDAR_KEY_NAME = "calendar.db";
        //whatsapp
        public const string WHATSAPP_KEY_NAME = "msgstore.db";
        //line
        public const string LINE_KEY_NAME = "naver_line";
        //whatsapp联系人
        public const string WHATSAPPContact_KEY_NAME = "wa.db";
    }
}
