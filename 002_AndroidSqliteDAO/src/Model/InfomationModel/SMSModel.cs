/*
 * Two code tables: CallingFlags for kinds of call-log entries and MessageTypeEnum for message
 * media types. Image, value 1, is the media_wa_type that makes the reader fetch thumbnails.
 */
namespace AndroidSqliteDAO.Model.InfomationModel
{
    /// <summary>
    /// 电话类型
    /// </summary>
    public enum CallingFlags
    {
        Unkonw=0,
        MissedCall= 1,//未接来电
        IncomingCall= 2,//打来
        OutgoingCall= 3,//打出
        CanceledCall= 4,        
        VoiceCall= 5,
        CallBlock = 6//来电拒接
    }

    /// <summary>
    /// 消息类型 (WhatsApp)
    /// </summary>
    public enum MessageTypeEnum
    {
        Text = 0,
        Image = 1,
        Recording = 2,
        Video = 3,
        Contact = 4,
        ShareLocation = 5,
        Document=9,
        FaceTimeCall=8,
        Gif=13,
        Unkown=14

    }
}
