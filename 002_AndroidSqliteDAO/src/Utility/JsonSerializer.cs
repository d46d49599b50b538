using Newtonsoft.Json;

namespace AndroidSqliteDAO.Utility
{
    /// <summary>
    /// JSON text to objects.
    /// </summary>
    public static class JsonSerializer
    {
        public static T Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
