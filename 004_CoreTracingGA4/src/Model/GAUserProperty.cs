/*
 * Holds country and city values, each wrapped in an object with one value string.
 */
namespace Core.Tracing.GA4.Model
{
    internal class GAUserProperty
    {
        public GVUserPropertyValue country;
        public GVUserPropertyValue city;
    }

    internal class GVUserPropertyValue
    {
        public string value;
    }
}
