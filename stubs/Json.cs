// Stand-in for the host platform's JSON helpers: they hand on to Newtonsoft.Json.
namespace Matrix42.Common.Json
{
    using Newtonsoft.Json;

    /// <summary>
    /// JSON helpers on strings and objects.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Reads an object of type <typeparamref name="T"/> from JSON.
        /// </summary>
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Writes an object as JSON.
        /// </summary>
        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Fills <paramref name="target"/> from JSON and returns it.
        /// </summary>
        public static T MapFromJson<T>(this T target, string json)
        {
            JsonConvert.PopulateObject(json, target);
            return target;
        }
    }
}
