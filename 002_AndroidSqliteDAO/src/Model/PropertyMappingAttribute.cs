using System;

namespace AndroidSqliteDAO.Model
{
    /// <summary>
    /// Ties a model property to the table column names it is filled from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyMappingAttribute : Attribute
    {
        public PropertyMappingAttribute()
        {
        }

        public PropertyMappingAttribute(string matchName)
        {
            MatchName = matchName;
        }

        public string MatchName { get; set; }
    }
}
