using System;

namespace AdCommLibrary.Enum
{
    /// <summary>
    /// 业务类别
    /// </summary>
    public enum CommunicateCategory
    {
        /// <summary>
        /// 音频
        /// </summary>
        AUDIO,
        /// <summary>
        /// 设备类
        /// </summary>
        DEVICE,
        /// <summary>
        /// 视频
        /// </summary>
        VIDEO,
        /// <summary>
        /// 图片
        /// </summary>
        IMAGE,
        /// <summary>
        /// 日历
        /// </summary>
        CALENDAR,
        /// <summary>
        /// 通话记录
        /// </summary>
        CALLLOG,
        /// <summary>
        /// 通讯录
        /// </summary>
        CONTACT,
        /// <summary>
        /// 短信
        /// </summary>
        SMS,
        /// <summary>
        /// 权限申请
        /// </summary>
        RequestPermission,
        /// <summary>
        /// 设置应用权限
        /// </summary>
        SETAPKPERMISSION,
        /// <summary>
        /// 文档
        /// </summary>
        DOUCMENT,
        /// <summary>
        /// 书签
        /// </summary>
        BOOKMARK,
        /// <summary>
        /// LINE
        /// </summary>
        LINE,
        /// <summary>
        /// WhatsApp
        /// </summary>
        WhatsApp,
        /// <summary>
        /// 应用
        /// </summary>
        APK,
        /// <summary>
        /// 日志
        /// </summary>
        LOG
    }
}
