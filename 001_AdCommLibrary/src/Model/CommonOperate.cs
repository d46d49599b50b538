using System.Collections.Generic;

namespace AdCommLibrary.Model
{
    /// <summary>
    /// A command to the companion app: category, action and parameters.
    /// </summary>
    public class CommonOperate
    {
        public string Category { get; set; }
        public string Action { get; set; }
        public Dictionary<string, string> Params { get; set; }
    }
}
