using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    public class PListReadWrite
    {
        /// <summary>
        /// Reads an XML, binary or ASCII plist: a dictionary comes back as Dictionary&lt;string, object&gt;,
        /// an array as object[], and leaves as strings, numbers, booleans, dates or bytes.
        /// </summary>
        public static object readPlist(string path)
        {
            return PropertyListParser.Parse(path).ToObject();
        }
    }
}
