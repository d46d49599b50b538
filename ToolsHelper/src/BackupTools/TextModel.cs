/*
 * Holds a block of text and a flag telling whether it is ASCII or another encoding; both are plain
 * properties with no checks or conversions.
 */
namespace ToolsHelper.BackupTools
{
    public class TextModel
    {
        private string _textContent;
        /// <summary>
        /// 文本内容
        /// </summary>
        public string TextContent
        {
            get { return _textContent; }
            set { _textContent = value; }
        }

        private bool _isASCII;
        /// <summary>
        /// 编码格式：true-ASCII,false-非ASCII(Unicode)
        /// </summary>
        public bool IsASCII
        {
            get { return _isASCII; }
            set { _isASCII = value; }
        }
    }
}
