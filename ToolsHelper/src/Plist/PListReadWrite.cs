using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    public class PListReadWrite
    {
        /// <summary>
        /// Reads an XML, binary or ASCII plist: a dictionary comes back as Dictionary&lt;string, object&gt;,
        /// an array as List&lt;object&gt; (also inside dictionaries), and leaves as strings, numbers, booleans, dates or bytes.
        /// </summary>
        public static object readPlist(string path)
        {
            return ToObject(PropertyListParser.Parse(path));
        }

        private static object ToObject(NSObject value)
        {
            if (value is NSArray array)
            {
                return array.Select(ToObject).ToList();
            }
            if (value is NSDictionary dictionary)
            {
                return dictionary.ToDictionary(pair => pair.Key, pair => ToObject(pair.Value));
            }
            return value.ToObject();
        }
    }
}
