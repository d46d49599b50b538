using System;

namespace AdCommLibrary.Enum
{
    /// <summary>
    /// 操作动作
    /// </summary>
    public enum EnumOperate
    {
        /// <summary>
        /// 导入
        /// </summary>
        IMPORT,
        /// <summary>
        /// 导出
        /// </summary>
        EXPORT,
        /// <summary>
        /// 查询
        /// </summary>
        QUERY,
        /// <summary>
        /// 查询并删除
        /// </summary>
        QUERY_DELETE,
        /// <summary>
        /// 删除
        /// </summary>
        DELETE,
        /// <summary>
        /// 同步
        /// </summary>
        SYNC,
        /// <summary>
        /// 略缩图
        /// </summary>
        THUMBNAIL,
        /// <summary>
        /// 手机存储空间
        /// </summary>
        STORAGE,
        /// <summary>
        /// 获取手机硬件信息
        /// </summary>
        SHAKEHAND,
        /// <summary>
        /// 设置短信为默认应用
        /// </summary>
        SETSMSAPP,
        /// <summary>
        /// 检查短信应用默认状态
        /// </summary>
        CHECKSMSDEFAPP,

        /// <summary>
        /// 导出短信附件
        /// </summary>
        ATTACHMENT,

        /// <summary>
        /// root状态
        /// </summary>
        ROOTSTATE,
        /// <summary>
        /// 导出原始文件数据
        /// </summary>
        ExportFileBytes,
        /// <summary>
        /// 切换
        /// </summary>
        SWITCH
    }
}
