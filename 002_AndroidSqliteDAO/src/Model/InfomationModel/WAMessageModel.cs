/*
 * Holds one chat message row. The live pass fills it by reading columns directly, while recovered
 * records are filled by reflection that matches column names against the PropertyMapping names
 * here. ToString turns the numeric media type into display text.
 */
namespace AndroidSqliteDAO.Model.InfomationModel
{
    /// <summary>
    /// ThumbnailImg and IsDeleted have no PropertyMapping, so the reflection pass never fills them;
    /// the DAL sets them directly.
    /// </summary>
    public class WAMessageModel
    {
        /// <summary>
        /// 设置或者获取 Id
        /// </summary>
        [PropertyMapping("_id")]
        public int Id { get; set; }

        /// <summary>
        /// 设置或者获取 所属WA联系人
        /// </summary>
        [PropertyMapping("key_remote_jid")]
        public string KeyRemoteJid { get; set; }

        /// <summary>
        /// 设置或者获取 是否我发送的
        /// </summary>
        [PropertyMapping("key_from_me")]
        public int IsFromMe { get; set; }

        /// <summary>
        /// 设置或者获取 信息接收WhatsAppID
        /// </summary>
        [PropertyMapping("key_id")]
        public string KeyId { get; set; }

        /// <summary>
        /// 设置或者获取 消息内容
        /// </summary>
        [PropertyMapping("data")]
        public string MsgText { get; set; }

        /// <summary>
        /// 设置或者获取 消息时间
        /// </summary>
        [PropertyMapping("timestamp")]
        public long MsgDate { get; set; }

        /// <summary>
        /// 设置或者获取 媒体源文件路径
        /// </summary>
        [PropertyMapping("media_url")]
        public string MediaURL { get; set; }

        /// <summary>
        /// 设置或者获取 
        /// </summary>
        [PropertyMapping("media_mime_type")]
        public string MediaMIME { get; set; }

        /// <summary>
        /// 设置或者获取 消息类型
        /// </summary>
        [PropertyMapping("media_wa_type")]
        public int MsgType { get; set; }

        /// <summary>
        /// 设置或者获取 消息发送者（手机号）
        /// </summary>
        [PropertyMapping("remote_resource")]
        public string RemoteResource { get; set; }

        /// <summary>
        /// 设置或者获取 
        /// </summary>
        [PropertyMapping("media_name")]
        public string MediaName { get; set; }

        /// <summary>
        /// 设置或者获取 多媒体大小
        /// </summary>
        [PropertyMapping("media_size")]
        public long MediaSize { get; set; }

        /// <summary>
        /// 设置或者获取 
        /// </summary>
        [PropertyMapping("media_caption")]
        public string MediaCaption { get; set; }

        /// <summary>
        /// 设置或者获取 媒体hash值
        /// </summary>
        [PropertyMapping("media_hash")]
        public string MediaHash { get; set; }

        /// <summary>
        /// 设置或者获取 
        /// </summary>
        [PropertyMapping("thumb_image")]
        public string ThumbImage { get; set; }

        /// <summary>
        /// 设置或者获取 缩略图
        /// </summary>
        public byte[] ThumbnailImg { get; set; }

        /// <summary>
        /// 重载ToString方法
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Any MsgType without a case, such as 8 or 9, yields an empty string.
            string strMsg ="";
            switch (MsgType)
            {
                case 0:
                    // Type 0 returns MsgText unchanged, which is null if the text was never set.
                    strMsg = MsgText;
                    break;
                case 1:
                    // For example, MsgType 1 with the text "sunset" gives "Photo\nsunset".
                    strMsg = "Photo\n"+MsgText;
                    break;
                case 2:
                    strMsg = "Recording\n" + MsgText;
                    break;
                case 3:
                    strMsg = "Video\n" + MsgText;
                    break;
                case 4:
                    // The contact case drops MsgText entirely.
                    strMsg = "Contact";
                    break;
                case 5:
                    strMsg = "ShareLocation\n" + MsgText;
                    break;
                // 12 has no MessageTypeEnum member; only this switch handles it.
                case 12:
                    strMsg = "邀请你加入群组\n" + MsgText;
                    break;
                case 13:
                    strMsg = "GIf\n" + MsgText;
                    break;
            }

            return strMsg;
        }

        [PropertyMapping("recipient_count")]
        public byte[] RecipientCount { get; set; }

        /// <summary>
        /// 消息删除标志
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
