using System.Text;

namespace AndroidSqliteDAO.Utility
{
    public static class CommonTool
    {
        /// <summary>
        /// The text without control characters other than tab, line feed and carriage return.
        /// </summary>
        public static string FilterTextContent(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsControl(c) || c == '\t' || c == '\n' || c == '\r')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
