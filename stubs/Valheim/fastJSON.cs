// Stand-in for fastJSON (not served on NuGet): the calls the plugin makes, handed on to System.Text.Json.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace fastJSON
{
    public sealed class JSONParameters
    {
        public bool UseExtensions = true;
        public bool SerializeNullValues = true;
        public bool DateTimeMilliseconds;
        public bool UseUTCDateTime = true;
        public bool UseOptimizedDatasetSchema = true;
        public bool UseValuesOfEnums;
        public bool UseFastGuid = true;
    }

    public static class JSON
    {
        public static JSONParameters Parameters = new();

        public static string ToJSON(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options());

        public static T ToObject<T>(string json) => JsonSerializer.Deserialize<T>(json, Options());

        // Names as declared, read case-insensitively.
        private static JsonSerializerOptions Options()
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                IncludeFields = true,
                DefaultIgnoreCondition = Parameters.SerializeNullValues ? JsonIgnoreCondition.Never : JsonIgnoreCondition.WhenWritingNull
            };
            if (!Parameters.UseValuesOfEnums) options.Converters.Add(new JsonStringEnumConverter());
            return options;
        }
    }
}
