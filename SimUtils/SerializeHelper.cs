using Newtonsoft.Json;

namespace SimUtils
{
    /// <summary>
    /// JSON helpers on Json.NET. Parsed into a Hashtable, numbers come back as long/double, booleans
    /// as bool, and nested objects/arrays as JObject/JArray whose ToString() is their JSON.
    /// </summary>
    public static class SerializeHelper
    {
        // Date-like strings stay strings, so values and nested JSON come back as sent.
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static string ToJSON(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Returns default(T) for a null or empty text.
        /// </summary>
        public static T JsonToObject<T>(this string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json, ReadSettings);
        }
    }
}
